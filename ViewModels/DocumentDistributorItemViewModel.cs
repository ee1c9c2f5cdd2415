using MitaNex.Mobile.Enums;
using MitaNex.Mobile.Interfaces;
using MitaNex.Mobile.Mapping;
using MitaNex.Mobile.Models;
using MitaNex.Mobile.Models.Database;
using MitaNex.Mobile.Models.Domain;
using System.Diagnostics.CodeAnalysis;
using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Models.Database.Extensions;
using MitaNex.Mobile.Resources.Translations;

namespace MitaNex.Mobile.ViewModels
{
    /// <summary>
    /// One type serves four roles, depending on the constructor used: top level (no arguments), an
    /// app's folders and documents (appId), one folder's documents (parent), and unread or
    /// favourite documents (appType).
    /// </summary>
    public class DocumentDistributorItemViewModel : BaseViewModel
    {
        public int AppId { get; private set; }
        public string FolderReferenceID { get; private set; }
        public string FolderName { get; private set; }
        public IDictionary<int, string> FilingFromSiteDataCollectors { get; private set; }

        public bool FolderAcceptsFilingFromSite
        {
            get
            {
                // A null collection counts as no filing from site.
                return FilingFromSiteDataCollectors?.Any() ?? false;
            }
        }

        [SuppressMessage("Usage", "MA0016:Prefer return collection abstraction instead of implementation", Justification = "Need to be able to modify collection in derived classes")]
        public RangeObservableCollection<DocumentDistributorItem> Items { get; private set; }

        public Command LoadItemsCommand { get; private set; }
        public Command ViewDocumentDetailCommand { get; private set; }

        public DocumentDistributorItemViewModel SubFolderModel { get; private set; }

        public bool IsSubFolder { get; }

        public AppType AppType { get; private set; }

        public bool IsUnreadDocumentApp => AppType == AppType.UnreadDocument;

        #region ctors

        //Top level ViewModel contains all different apps
        public DocumentDistributorItemViewModel()
        {
            Items = [];
            ViewDocumentDetailCommand = new Command<DocumentDistributorItem?>(async (DocumentDistributorItem? item) => await ViewDocumentDetail(item));
        }

        public DocumentDistributorItemViewModel(int appId) : this() // ViewModel contains folders and documents for App
        {
            LoadItemsCommand = new Command(async () => await ExecuteGetFoldersAndDocumentsCommand());
            AppId = appId;
        }

        /// <summary>
        /// The child registers itself as the parent's SubFolderModel, so the parent's Refresh
        /// cascades to it. Only the most recently built child is kept.
        /// </summary>
        public DocumentDistributorItemViewModel(DocumentDistributorItemViewModel parent, string folderReferenceID, string folderName) : this() // ViewModel contains documents for folder
        {
            LoadItemsCommand = new Command(async () => await ExecuteGetDocumentsInFolderCommand());
            FolderReferenceID = folderReferenceID;
            FolderName = folderName;
            AppId = parent.AppId;
            Title = parent.Title;
            parent.SubFolderModel = this;
            IsSubFolder = true;
        }

        public async Task InitialiseViewModel()
        {
             // The lookup is by FolderName, not FolderReferenceID.
             FilingFromSiteDataCollectors = await UserDatabase.GetFileFromSiteDataCollectorsForFolderAsync(FolderName);
        }

        public DocumentDistributorItemViewModel(AppType appType) : this() //For unread and favourite
        {
            // Any appType other than UnreadDocument gets the favourites title. LoadItemsCommand is
            // set only for the two known types.
            Title = appType == AppType.UnreadDocument ? AppResources.UnreadDocuments : AppResources.FavouriteDocuments;

            if (appType == AppType.UnreadDocument)
            {
                LoadItemsCommand = new Command(async () => await ExecuteGetUnreadDocumentsCommand());
            }
            else if (appType == AppType.FavouriteDocument)
            {
                LoadItemsCommand = new Command(async () => await ExecuteGetFavouriteDocumentsCommand());
            }
            AppType = appType;
        }

        #endregion
        public async Task ClearAllUnRead()
        {
            await UserDatabase.SetClearUnreadDateTime();
            // This is not awaited, so the method returns before the unread list has refreshed.
            RootViewModel?.RefreshUnreadDocumentsInListAsync();
        }

        public override void Refresh()
        {
            base.Refresh();
            // The subfolder reloads before this model reloads its own items.
            SubFolderModel?.Refresh();

            LoadItemsCommand.Execute(null);
        }

        private async Task ViewDocumentDetail(Models.DocumentDistributorItem? source)
        {
            // Items that are not documents, such as folders, are ignored.
            if (source is Models.Domain.DocumentDistributorDocument)
            {
                DocumentViewModel viewModel = new(source.Reference);
                var dataLoaded = await viewModel.ReadPropertiesFromDBAsync();
                if (dataLoaded)
                {
                    var detailPage = new Views.DocumentPropertiesPage { BindingContext = viewModel };
                    // Phones push onto the main page's stack. Other idioms push onto the Detail
                    // page of the FlyoutPage main page.
                    if (DeviceInfo.Idiom == DeviceIdiom.Phone)
                    {
                        await Application.Current.MainPage.Navigation.PushAsync(detailPage);
                    }
                    else
                    {
                        await (Application.Current.MainPage as FlyoutPage).Detail.Navigation.PushAsync(detailPage);
                    }
                }
                else
                {
                    await ToastService.ShowShortToastAsync(AppResources.DocumentPropertiesNotAvailable);
                }
            }
        }

        private async Task ExecuteGetFoldersAndDocumentsCommand()
        {
            try
            {
                Title = await UserDatabase.GetAppNameAsync(AppType.DocumentDistributor, AppId);  // So Title is updated when changed in HH Sync

                var items = new List<DocumentDistributorItem>();
                var (folders, documents) = await UserDatabase.GetFolderAndDocumentsForAppAsync(AppId);

                // Only root folders are walked here. Each one is followed by its own documents and
                // then by its direct subfolders, which carry only a document count and not their
                // documents. For example, root A with 2 documents and subfolder B with 3 gives
                // [A(2), doc, doc, B(3)].
                foreach (var folder in folders.Where(f => string.IsNullOrEmpty(f.ParentFolderReferenceID)))
                {
                    // This query is deferred, so Count() and AddRange each run it again, and each
                    // run maps every matching document anew.
                    var docsInFolder = documents.Where(d => d.DocumentDistributorFolderReferenceId == folder.DocumentDistributorFolderReferenceId)
                        .Select(d => Mapper.ToDomain(d, true));

                    items.Add(
                        Mapper.ToDomain(folder,
                            docsInFolder.Count()));

                    if (string.IsNullOrEmpty(folder.ParentFolderReferenceID))
                    {
                        items.AddRange(docsInFolder);
                    }

                    foreach (var subFolder in folders.Where(f => f.ParentFolderReferenceID == folder.DocumentDistributorFolderReferenceId))
                    {
                        var numberofDocs = documents.Where(d => d.DocumentDistributorFolderReferenceId == subFolder.DocumentDistributorFolderReferenceId).Count();
                        items.Add(Mapper.ToDomain(subFolder, numberofDocs));
                    }
                }
                Items.MergeRange(items);
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
            }
        }

        private async Task ExecuteGetDocumentsInFolderCommand()
        {
            try
            {
                var doc = await UserDatabase.GetDocumentsInFolder(FolderReferenceID);
                Items.MergeRange(doc.Select(d => Mapper.ToDomain(d, false)));
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
            }
        }

        private async Task ExecuteGetUnreadDocumentsCommand()
        {
            try
            {
                var doc = await UserDatabase.GetUnreadDocumentsAsync();
                Items.MergeRange(doc.Select(d => Mapper.ToDomain(d, false)));
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
            }
        }

        private async Task ExecuteGetFavouriteDocumentsCommand()
        {
            try
            {
                var doc = await UserDatabase.GetFavouriteDocumentsAsync();
                // Favourites are sorted by name, while unread documents keep the order the
                // database returns.
                Items.MergeRange(doc.OrderBy(o => o.Name).Select(d => Mapper.ToDomain(d, false)));
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
            }
        }

        public async Task SearchAsync(string searchText)
        {
            try
            {
                // Text that is empty or only whitespace clears the list without a query. Non-blank
                // text is passed to the search untrimmed.
                if (!string.IsNullOrEmpty(searchText?.Trim()))
                {
                    var doc = await UserDatabase.SearchDocumentsAsync(searchText);
                    var sortedDoc = doc.OrderBy(o => o.Name).Select(d => Mapper.ToDomain(d, false));

                    // Items is replaced only when the count differs or some current item is
                    // missing from the new result. Otherwise the list is left untouched.
                    if (doc.Count != Items.Count)
                    {
                        Items.SetRange(sortedDoc);
                        return;
                    }
                    if (Items.Except(sortedDoc).Any())
                    {
                        Items.SetRange(sortedDoc);
                        return;
                    }
                }
                else
                {
                    Items.Clear();
                }
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
            }
        }

        public async Task<int> GetNumberOfUnreadAlerts()
        {
            return await UserDatabase.GetAlertCountAsync();
        }

        public async Task<string> GetDataCollectorName(int dataCollectorId)
        {
            // An empty name is returned when the record is missing or the lookup throws.
            string dataCollectorName = string.Empty;
            try
            {
                var dataCollectorRecord = await UserDatabase.GetDataCollectorAsync(dataCollectorId);
                if (dataCollectorRecord is not null)
                {
                    dataCollectorName = dataCollectorRecord.Name;
                }
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
            }
            return dataCollectorName;
        }

        public async Task<(bool Downloaded, string ToastText)> DownloadFileFromSiteSubmissionAsync(int? fileFromSiteFormSubmissionId, int? fileFromSiteOneToManyGroupId)
        {
            if (SyncService.CanConnect)
            {
                if (fileFromSiteFormSubmissionId.HasValue ||
                    fileFromSiteOneToManyGroupId.HasValue)
                {
                    LocalDiagnostics.LogEvent($"Syncing File From Site Submission - ForsmSubmissionId: {fileFromSiteFormSubmissionId} OneToManyGroupId: {fileFromSiteOneToManyGroupId}");
                    var syncTask = SyncService.SyncFileFromSiteSubmissionAsync(fileFromSiteFormSubmissionId, fileFromSiteOneToManyGroupId);
                    // The continuation runs only after syncTask has finished, so GetResult returns
                    // at once here and rethrows any sync exception to the awaiting caller.
                    // ToastText is always one of the two failure texts, chosen by recordDeleted.
                    return await syncTask.ContinueWith(t => (!syncTask.GetAwaiter().GetResult().syncStatus.HasErrors, syncTask.GetAwaiter().GetResult().recordDeleted ? AppResources.DownloadFailed_RecordDeleted : AppResources.DownloadFailed_Message));
                }
            }
            else
            {
                return (false, AppResources.UnableToDownLoad_NoConnection);
            }

            // This is reached only when both ids are null and a connection exists. Nothing is
            // synced and the call reports success with no toast text.
            return (true, "");
        }

        internal async Task AddNewDocument(string originalFileName, string fullPathOfSelectedFile, string documentDistributorFolderReferenceId)
        {
            //Set Document Distributor ref id here.
            string documentDistributorReferenceId = await UserDatabase.GetDocumentDistributorReferenceIdAsync(AppId);

            // This GUID names the stored file and also forms UniqueKey as "<distributor
            // reference>_<GUID>".
            string newDocReference = Guid.NewGuid().ToString();
            // The whole file is read into memory in one synchronous call.
            var fileName = DependencyService.Get<IStorageService>().SaveDocument(ApplicationVariable.CurrentUserName, AppId, newDocReference, File.ReadAllBytes(fullPathOfSelectedFile));

            var originalName = originalFileName;

            // Suffix is fixed to "pdf" whatever the selected file is. Validity runs one year from
            // today. RequiresUpload marks the document for upload.
            var documentDistributorDocument = new Models.Database.DocumentDistributorDocument
            {
                UniqueKey = documentDistributorReferenceId + "_" + newDocReference,
                DocumentReferenceID = newDocReference,
                DocumentDistributorReferenceId = documentDistributorReferenceId,
                DocumentDistributorFolderReferenceId = documentDistributorFolderReferenceId,
                Author = ApplicationVariable.CurrentUserName,
                Name = originalName,
                FileName = fileName,
                Suffix = "pdf",
                Version = "1",
                ValidFrom = DateTime.Now.Date,
                ValidTo = DateTime.Now.AddYears(1).Date,
                Created = DateTime.Now,
                DocumentInstallDate = DateTime.Now,
                RequiresUpload = true
            };
            await UserDatabase.PersistDocument(documentDistributorDocument);
            // The full folder and document list of the app is reloaded so the new document
            // appears. This also refreshes Title.
            await ExecuteGetFoldersAndDocumentsCommand();
        }
    }
}
