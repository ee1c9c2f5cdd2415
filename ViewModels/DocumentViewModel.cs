using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Enums;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Interfaces;
using MitaNex.Mobile.Mapping;
using MitaNex.Mobile.Models.Database;
using MitaNex.Mobile.Models.Database.Extensions;
using MitaNex.Mobile.Models.Domain;
using MitaNex.Mobile.Resources.Translations;
using MitaNex.Mobile.Sync;
using MitaNex.Mobile.Views;
using System.Diagnostics.CodeAnalysis;

namespace MitaNex.Mobile.ViewModels
{
    /// <summary>
    /// Wraps one distributed document for display and download. The reference-only constructor
    /// leaves Document null, so members that read Document need the other constructor.
    /// </summary>
    public class DocumentViewModel : BaseViewModel
    {
        public Models.Domain.DocumentDistributorDocument Document { get; set; }

        public int AppID { get; set; }

        public string DocumentReferenceID { get; set; }

        [SuppressMessage("Usage", "SonarCloud:S3604", Justification = "This property can be set by constructor or from DB")]
        public string DocumentName { get; set; }

        [SuppressMessage("Usage", "SonarCloud:S3604", Justification = "This property can be set by constructor or from DB")]
        public string Author { get; set; }

        [SuppressMessage("Usage", "SonarCloud:S3604", Justification = "This property can be set by constructor or from DB")]
        public string Version { get; set; }

        [SuppressMessage("Usage", "SonarCloud:S3604", Justification = "This property can be set by constructor or from DB")]
        public DateTime ValidFrom { get; set; }

        [SuppressMessage("Usage", "SonarCloud:S3604", Justification = "This property can be set by constructor or from DB")]
        public DateTime ValidTo { get; set; }

        [SuppressMessage("Usage", "SonarCloud:S3604", Justification = "This property can be set by constructor or from DB")]
        public string AppName { get; set; }

        [SuppressMessage("Usage", "SonarCloud:S3604", Justification = "This property can be set by constructor or from DB")]
        public string FolderName { get; set; }

        /// <summary>
        /// Reads storage on every get, so the text follows the latest download. "F" is the full
        /// date and time pattern of the current culture; no timestamp gives the not-downloaded
        /// text.
        /// </summary>
        public string DownloadDateTimeText
        {
            get
            {
                var downloadDateTime = DependencyService.Get<IStorageService>().GetDocumentDownloadTimestamp(ApplicationVariable.CurrentUserName, AppID, DocumentReferenceID);

                return downloadDateTime.HasValue ? downloadDateTime.Value.ToString("F") : AppResources.NotDownloaded;
            }
        }

        /// <summary>
        /// True only when a data collector id is set, a form submission id or a one-to-many group
        /// id is also set, and the file is not grouped.
        /// </summary>
        public bool ShowFileFromSiteDownload
        {
            get
            {
                if (Document.FileFromSiteDataCollectorId.HasValue)
                {
                    if (Document.FileFromSiteFormSubmissionId.HasValue || Document.FileFromSiteOneToManySubmissionGroupId.HasValue)
                    {
                        return !Document.FileFromSiteIsGrouped;
                    }
                }
                return false;
            }
        }

        public DocumentViewModel(Models.Domain.DocumentDistributorDocument document)
        {
            Document = document;
            DocumentReferenceID = document.Reference;
        }

        public DocumentViewModel(string documentReferenceID)
        {
            DocumentReferenceID = documentReferenceID;
        }

        /// <summary>
        /// Copies stored properties by reference. Returns false and leaves every property untouched
        /// when no record exists.
        /// </summary>
        public async Task<bool> ReadPropertiesFromDBAsync()
        {
            var document = await UserDatabase.GetDocumentPropertiesAsync(DocumentReferenceID);

            if (document is not null)
            {
                DocumentName = document.Name;
                Author = document.Author;
                Version = document.Version;
                ValidFrom = document.ValidFrom;
                ValidTo = document.ValidTo;
                AppName = document.AppName;
                FolderName = document.FolderName;
                AppID = document.AppID;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true with no sync when a file name is recorded and the file is stored locally.
        /// Returns false when offline. Otherwise the result is true only if the sync status has no
        /// errors.
        /// </summary>
        public async Task<bool> EnsureDownloadAsync(Func<Task>? downloadRequiredConfirmation = null)
        {
            var documentRecord = await UserDatabase.GetDocumentPropertiesAsync(Document.Reference);
            if (string.IsNullOrEmpty(documentRecord?.FileName) || !StorageService.HasDocument(ApplicationVariable.CurrentUserName, Document.AppID, Document.Reference))
            {
                if (SyncService.CanConnect)
                {
                    LocalDiagnostics.LogEvent("Syncing Document on demand Ref: " + Document.Reference);

                    // The sync starts before the confirmation is awaited, so the download runs
                    // while the user reads the prompt.
                    var syncTask = SyncService.SyncDocumentAsync(Document.Reference, Document.AppReference, Document.AppID);

                    if (downloadRequiredConfirmation is not null)
                    {
                        await downloadRequiredConfirmation();
                    }

                    // The continuation runs only after the sync task completes, so GetResult does
                    // not block; a faulted sync rethrows here.
                    return await syncTask.ContinueWith(t => !syncTask.GetAwaiter().GetResult().HasErrors);
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        public string GetDocumentPath()
        {
            return StorageService.GetDocumentPath(ApplicationVariable.CurrentUserName, Document.AppID, Document.Reference);
        }

        public async Task ConfirmReadAsync()
        {
            // The local record and the list refresh come first. The server sync is started but not
            // awaited.
            Document.ReadDateTime = DateTimeHelper.NowCorrected();
            await UserDatabase.SetDocumentReadAsync(Document.Reference, Document.ReadDateTime.Value);
            if (RootViewModel is not null) await RootViewModel.RefreshUnreadDocumentsInListAsync();
            SyncService.SyncDocumentReadConfirmationAsync();
        }

        public async Task InverseFavouriteAsync()
        {
            // The in-memory flag is flipped first, and the new value is what gets persisted.
            Document.IsFavourite = !Document.IsFavourite;
            await UserDatabase.SetFavouriteStatusAsync(Document.Reference, Document.IsFavourite);
            if (RootViewModel is not null) await RootViewModel.RefreshFavouritesInListAsync();
            SyncService.SyncDocumentFavouriteAsync();
        }

        /// <summary>
        /// Returns an empty string when there is no data collector id, no record, or the lookup
        /// throws; exceptions are logged.
        /// </summary>
        public async Task<string> GetDataCollectorName()
        {
            string dataCollectorName = string.Empty;
            if (Document.FileFromSiteDataCollectorId.HasValue)
            {
                try
                {
                    var dataCollectorRecord = await UserDatabase.GetDataCollectorAsync(Document.FileFromSiteDataCollectorId.Value);
                    if (dataCollectorRecord is not null)
                    {
                        dataCollectorName = dataCollectorRecord.Name;
                    }
                }

                catch (Exception ex)
                {
                    Logging.LogException(ex);
                }
            }
            return dataCollectorName;
        }

        /// <summary>
        /// Returns (true, "") when neither submission id is set, because there is nothing to
        /// download. The text is always a failure message, either record-deleted or generic, so
        /// read it only when Downloaded is false.
        /// </summary>
        public async Task<(bool Downloaded, string ToastText)> DownloadFileFromSiteSubmissionAsync()
        {
            if (Document.FileFromSiteFormSubmissionId.HasValue ||
                Document.FileFromSiteOneToManySubmissionGroupId.HasValue)
            {
                if (SyncService.CanConnect)
                {
                    LocalDiagnostics.LogEvent($"Syncing File From Site Submissio - FormSubmissionId: {Document.FileFromSiteFormSubmissionId} OneToManyGroupId: {Document.FileFromSiteOneToManySubmissionGroupId}");
                    var syncTask = SyncService.SyncFileFromSiteSubmissionAsync(Document.FileFromSiteFormSubmissionId, Document.FileFromSiteOneToManySubmissionGroupId);
                    return await syncTask.ContinueWith(t => (!syncTask.GetAwaiter().GetResult().syncStatus.HasErrors, syncTask.GetAwaiter().GetResult().recordDeleted ? AppResources.DownloadFailed_RecordDeleted : AppResources.DownloadFailed_Message));
                }
                return (false, AppResources.UnableToDownLoad_NoConnection);
            }
            return (true, "");
        }
    }
}
