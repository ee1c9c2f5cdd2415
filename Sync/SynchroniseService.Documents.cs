/*
 * Keeps document libraries (document distributors) and their folders, documents and keywords in
 * line with the server. It also saves document and tooltip files to storage and exchanges read
 * receipts, favourites and app assignments. The library list is fetched whole, so libraries no
 * longer listed are deleted; for a library already stored, only details and items changed since
 * ChangedSinceAsync are fetched. Document files are downloaded apart from their details, and
 * _documentsDownloading holds the references being downloaded so that one file is not fetched
 * twice at once. The data collector assignment step ends by closing the sync window.
 */
using System.Collections.Concurrent;
using MitaNex.Mobile.API;
using MitaNex.Mobile.Enums;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Mapping;
using MitaNex.Mobile.Models.API.RequestModel;
using MitaNex.Mobile.Models.API.ResponseModel;
using DocumentDistributor = MitaNex.Mobile.Models.Database.DocumentDistributor;
using DocumentDistributorDocumentKeyword = MitaNex.Mobile.Models.Database.DocumentDistributorDocumentKeyword;

namespace MitaNex.Mobile.Sync
{
    public partial class SynchroniseService
    {
        /// <summary>
        /// The length of a GUID written with hyphens (32 hex digits and 4 hyphens). A tooltip file
        /// name begins with the document reference in this form.
        /// </summary>
        private const int REFERENCE_LENGTH = 36;

        /// <summary>
        /// Only the keys matter. TryAdd is atomic, so of two calls for the same reference only the
        /// first goes on to download.
        /// </summary>
        private readonly ConcurrentDictionary<string, bool> _documentsDownloading = new ConcurrentDictionary<string, bool>();

        #region Document distributors

        /// <summary>
        /// Deletes stored libraries the server no longer lists, then downloads each new library
        /// whole or applies the changes of a known one, and reports each library that changed.
        /// </summary>
        private Task<SyncStatus> SyncDocumentDistributorAppsFromCloudAsync(CancellationToken cancellationToken, Func<AppType, int, bool, Task> recordUpdatedAction)
        {
            return RunSyncStepAsync(nameof(SyncDocumentDistributorAppsFromCloudAsync), "Document Distributor Apps From Cloud", cancellationToken, async result =>
            {
                DateTime? changedSince = await ChangedSinceAsync(cancellationToken);

                // The whole list: a library no longer in it has been taken from the user
                List<DocumentDistributorModel> distributors = await API.GetAllPagesByFromDateTimeAsync<DocumentDistributorModel>(null);

                // Libraries are matched by numeric id. Unlike forms, a missing library is deleted
                // outright and reported with the removed flag set.
                foreach (var existing in await Database.GetExistingDocumentDistributorIDsAsync())
                {
                    if (!distributors.Any(d => d.DocumentDistributorId == existing.DocumentDistributorID))
                    {
                        await Database.DeleteDocumentDistributorByIDAsync(existing.DocumentDistributorID);
                        await NotifyRecordUpdatedAsync(recordUpdatedAction, AppType.DocumentDistributor, existing.DocumentDistributorID, true);
                    }
                }

                foreach (var distributor in distributors)
                {
                    if (!await ContinueAsync(result, cancellationToken))
                    {
                        break;
                    }

                    // Whether a library is known is decided by its reference. A known one only
                    // gets changes since changedSince, while an unknown one is fetched whole.
                    bool changed = await Database.HasDocumentDistributor(distributor.DocumentDistributorReferenceId.ToString())
                        ? await SyncDocumentDistributorChangesAsync(distributor, changedSince)
                        : await DownloadDocumentDistributorAsync(distributor);

                    // Only libraries where something was stored are reported.
                    if (changed)
                    {
                        await NotifyRecordUpdatedAsync(recordUpdatedAction, AppType.DocumentDistributor, distributor.DocumentDistributorId, false);
                    }
                }
            });
        }

        /// <summary>
        /// A library new to the device, or a new version of one: its folders and documents (their files are fetched later).
        /// </summary>
        private async Task<bool> DownloadDocumentDistributorAsync(DocumentDistributorModel distributor)
        {
            Guid reference = distributor.DocumentDistributorReferenceId;
            // Folders and documents are fetched by numeric id, but mapped under the library's
            // reference.
            var folders = await API.GetAllPagesByIDAsync<DocumentDistributorFolderModel>(distributor.DocumentDistributorId);
            var documents = await API.GetAllPagesByIDAsync<ValidDateRangeDocumentModel>(distributor.DocumentDistributorId);

            await Database.PersistDocumentDistributor(
                Mapper.ToDatabase(distributor),
                folders.Select(f => Mapper.ToDatabase(f, reference)).ToList(),
                documents.Select(d => Mapper.ToDatabase(d, reference)).ToList(),
                documents.SelectMany(KeywordsOf).ToList());

            AppendToSyncLog($"Document distributor {distributor.Name} version {distributor.Version}: {folders.Count} folders, {documents.Count} documents");
            // Always true, since a whole library has just been stored.
            return true;
        }

        /// <summary>
        /// The details, folders and documents of a library already on the device that changed since the last sync. A document
        /// keeps its downloaded file unless its version changed.
        /// </summary>
        private async Task<bool> SyncDocumentDistributorChangesAsync(DocumentDistributorModel distributor, DateTime? changedSince)
        {
            Guid reference = distributor.DocumentDistributorReferenceId;
            // Details are handled first, and their result is kept apart from the folder and
            // document counts for the return value.
            bool detailsChanged = await UpdateDocumentDistributorDetailsAsync(distributor);
            var folders = await API.GetAllPagesByReferenceAndFromDateAsync<DocumentDistributorFolderModel>(reference, changedSince);
            var documents = await API.GetAllPagesByReferenceAndFromDateAsync<ValidDateRangeDocumentModel>(reference, changedSince);

            foreach (var folder in folders)
            {
                // Each changed folder replaces the stored row of the same key or is added.
                await Database.InsertOrReplaceAsync(Mapper.ToDatabase(folder, reference));
            }

            foreach (var document in documents)
            {
                var record = Mapper.ToDatabase(document, reference);
                // The stored copy is looked up by reference to decide what to keep from it.
                var existing = await Database.GetDocumentPropertiesAsync(record.DocumentReferenceID);
                if (existing != null && existing.Version == record.Version)
                {
                    // At the same version the downloaded file name and dates are carried over, so
                    // the server record does not overwrite them. At a new version they stay as
                    // mapped from the server.
                    record.FileName = existing.FileName;
                    record.Created = existing.Created;
                    record.DocumentInstallDate = existing.DocumentInstallDate;
                }

                await Database.PersistDocument(record);
                foreach (var keyword in KeywordsOf(document))
                {
                    // Keywords are written one by one, each replacing a stored row of the same
                    // key.
                    await Database.InsertOrReplaceAsync(keyword);
                }
            }

            if (folders.Count > 0 || documents.Count > 0)
            {
                AppendToSyncLog($"Document distributor {distributor.Name}: {folders.Count} folders, {documents.Count} documents changed");
            }
            // True when the details, any folder or any document changed; this drives the notice in
            // the caller.
            return detailsChanged || folders.Count > 0 || documents.Count > 0;
        }

        private async Task<bool> UpdateDocumentDistributorDetailsAsync(DocumentDistributorModel distributor)
        {
            DocumentDistributor stored = null;
            // The stored library is read by its reference string inside a transaction and handed
            // out through the captured variable.
            await Database.ExecuteTransaction(connection => stored = connection.Find<DocumentDistributor>(distributor.DocumentDistributorReferenceId.ToString()));

            var latest = Mapper.ToDatabase(distributor);
            // Nothing is written when no row is stored or when name, version and both auto-read
            // settings all match.
            if (stored == null || (stored.Name == latest.Name && stored.Version == latest.Version
                && stored.AutoReadFirstInstall == latest.AutoReadFirstInstall && stored.AutoReadFirstInstallDate == latest.AutoReadFirstInstallDate))
            {
                return false;
            }

            // The version install date is kept while the version stays the same. A new version
            // takes the date from the mapping.
            if (stored.Version == latest.Version)
            {
                latest.VersionInstallDate = stored.VersionInstallDate;
            }
            await Database.InsertOrReplaceAsync(latest);
            return true;
        }

        private static IEnumerable<DocumentDistributorDocumentKeyword> KeywordsOf(ValidDateRangeDocumentModel document)
        {
            // Empty both when the document has no keywords and when the mapping returns null.
            return document.Keywords == null
                ? Enumerable.Empty<DocumentDistributorDocumentKeyword>()
                : Mapper.ToDatabase_Keywords(document) ?? Enumerable.Empty<DocumentDistributorDocumentKeyword>();
        }

        #endregion

        #region Document files

        /// <summary>
        /// Offers the download of the documents whose details arrived but whose files did not.
        /// </summary>
        private Task<SyncStatus> SyncPendingDocumentCountFromCloudAsync(CancellationToken cancellationToken, Action<int> confirmDocDownload)
        {
            return RunSyncStepAsync(nameof(SyncPendingDocumentCountFromCloudAsync), "Pending Document Count", cancellationToken, async result =>
            {
                // Only counts the documents; no file is fetched here.
                int count = (await Database.GetUnsyncedDocumentsAsync()).Count;
                AppendToSyncLog($"{count} documents to download");

                if (count > 0)
                {
                    // The callback hears of pending downloads only when there is at least one, and
                    // nothing happens if no callback was given.
                    confirmDocDownload?.Invoke(count);
                }
            });
        }

        private Task<SyncStatus> SyncDocumentDistributorDocumentFromCloudAsync(string documentReferenceId, string documentDistributorReferenceId, int appId, CancellationToken cancellationToken)
        {
            return RunSyncStepAsync(nameof(SyncDocumentDistributorDocumentFromCloudAsync), $"Document {documentReferenceId} From Cloud", cancellationToken, async result =>
            {
                // A stopped sync, or a reference already being downloaded, ends this step at once
                // without error.
                if (!await ContinueAsync(result, cancellationToken) || !_documentsDownloading.TryAdd(documentReferenceId, true))
                {
                    return;
                }

                try
                {
                    FileModel file = await API.GetDocumentFileAsync(documentReferenceId, documentDistributorReferenceId, AppType.DocumentDistributor);
                    // A missing or empty file is an error for this step, not a zero-byte document.
                    if (file?.FileContent == null || file.FileContent.Length == 0)
                    {
                        throw new APIException($"The server sent no file for document {documentReferenceId}");
                    }

                    // Stored under the current user name, app id and reference. The returned file
                    // name is what is recorded, and that marks the document as downloaded.
                    string fileName = _storageService.SaveDocument(ApplicationVariable.CurrentUserName, appId, documentReferenceId, file.FileContent);
                    await Database.UpdateDocumentFileNameAsync(documentReferenceId, documentDistributorReferenceId, fileName);
                }
                finally
                {
                    // Removed whether the download worked or threw, so a failed document can be
                    // tried again later.
                    _documentsDownloading.TryRemove(documentReferenceId, out _);
                }
            });
        }

        /// <summary>
        /// While documents are being downloaded, fetches at once the files of documents whose details have just arrived (a
        /// document opened on demand) and that no download has taken up yet.
        /// </summary>
        private Task<SyncStatus> FirstDocumentSyncPhaseAsync(CancellationToken cancellationToken)
        {
            return RunSyncStepAsync(nameof(FirstDocumentSyncPhaseAsync), "Waiting Documents From Cloud", cancellationToken, async result =>
            {
                foreach (var document in await Database.GetUnsyncedDocumentsAsync())
                {
                    if (!await ContinueAsync(result, cancellationToken))
                    {
                        break;
                    }

                    // Documents already being downloaded by another call are skipped rather than
                    // waited for.
                    if (!_documentsDownloading.ContainsKey(document.DocumentReferenceID))
                    {
                        // Downloads run one after another, and each document's status is added
                        // into this step's status.
                        result += await SyncDocumentDistributorDocumentFromCloudAsync(document.DocumentReferenceID, document.DocumentDistributorReferenceId, document.AppID, cancellationToken);
                    }
                }
            });
        }

        /// <summary>
        /// A tooltip document of a data collector (appReferenceId: its reference) or of an alert (its id), named by its reference.
        /// </summary>
        private Task<SyncStatus> SyncDocumentFromPathAsync(CancellationToken cancellationToken, string documentReferenceId, string appReferenceId, bool fromDataCollector)
        {
            return RunSyncStepAsync(nameof(SyncDocumentFromPathAsync), $"Tooltip Document {documentReferenceId} From Cloud", cancellationToken, async result =>
            {
                // A stopped sync skips the download without error.
                if (await ContinueAsync(result, cancellationToken))
                {
                    await DownloadTooltipDocumentAsync(documentReferenceId, appReferenceId, fromDataCollector);
                }
            });
        }

        private async Task DownloadTooltipDocumentAsync(string documentReferenceId, string appReferenceId, bool fromDataCollector)
        {
            // The flag picks the app type the server is asked for: a data collector, or otherwise
            // an alert.
            FileModel file = await API.GetDocumentFileAsync(documentReferenceId, appReferenceId, fromDataCollector ? AppType.DataCollector : AppType.Alert);
            if (file?.FileContent == null || file.FileContent.Length == 0)
            {
                throw new APIException($"The server sent no file for tooltip document {documentReferenceId}");
            }

            // Saved under the user and the document reference. The confirmation is made by the
            // returned file name.
            string fileName = _storageService.SaveTooltipDocument(ApplicationVariable.CurrentUserName, documentReferenceId, file.FileContent);
            await Database.ConfirmToolTipDocumentDownloadAsync(fileName);
        }

        /// <summary>
        /// Fetches the tooltip documents of a data collector (or, with no id, of the alerts) so they open without a connection.
        /// One that cannot be fetched now is left to be fetched when opened.
        /// </summary>
        private async Task DownloadTooltipDocumentsAsync(int? dataCollectorId, CancellationToken cancellationToken)
        {
            // A null id selects the alerts' tooltips, as the summary says.
            foreach (var tooltip in await Database.GetUnsyncedTooltipDocumentsAsync(dataCollectorId))
            {
                // Checks the token directly, as there is no SyncStatus here to pass to
                // ContinueAsync.
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                // A name shorter than 36 characters cannot hold a reference, so it is skipped.
                if (tooltip.DocumentFilename == null || tooltip.DocumentFilename.Length < REFERENCE_LENGTH)
                {
                    continue;
                }

                try
                {
                    // The first 36 characters are used as the reference. For example, a
                    // 40-character name gives its first 36 and drops the rest.
                    await DownloadTooltipDocumentAsync(tooltip.DocumentFilename.Substring(0, REFERENCE_LENGTH), tooltip.AppReferenceId, tooltip.AppType == nameof(AppType.DataCollector));
                }
                catch (UnauthorizedAccessException)
                {
                    // An access error stops the whole loop and reaches the caller. Any other
                    // failure is logged and the loop moves on to the next tooltip.
                    throw;
                }
                catch (Exception e)
                {
                    AppendToSyncLog($"Tooltip document {tooltip.DocumentFilename} left for later", e);
                }
            }
        }

        #endregion

        #region Document read receipts and favourites

        private Task<SyncStatus> SyncDocumentReadReceiptsFromCloudAsync(CancellationToken cancellationToken)
        {
            return RunSyncStepAsync(nameof(SyncDocumentReadReceiptsFromCloudAsync), "Document Read Receipts From Cloud", cancellationToken, async result =>
            {
                // The whole list: the receipts on the device that are not waiting to be sent are replaced by it
                var readReceipts = await API.GetAllPagesByFromDateTimeAsync<DocumentReadModel>(null);
                await Database.PersistDocumentReadReceiptsAsync(readReceipts.Select(Mapper.ToDatabase).ToList());
            });
        }

        private Task<SyncStatus> SyncDocumentReadReceiptsToCloudAsync(CancellationToken cancellationToken, Func<AppType, int, bool, Task> recordUpdatedAction = null)
        {
            return RunSyncStepAsync(nameof(SyncDocumentReadReceiptsToCloudAsync), "Document Read Receipts To Cloud", cancellationToken, async result =>
            {
                int sent = 0;
                // Each receipt is confirmed only after its post returns, so one not yet confirmed
                // is sent again on the next run.
                foreach (var readReceipt in await Database.GetPendingDocumentReadReceiptsAsync())
                {
                    if (!await ContinueAsync(result, cancellationToken))
                    {
                        break;
                    }

                    await API.Post(Mapper.ToAPIRequest_Read(readReceipt));
                    await Database.ConfirmSyncPendingDocumentReadReceiptsAsync(readReceipt.DocumentReferenceId);
                    sent++;
                }

                if (sent > 0)
                {
                    // One notice for all sent receipts, with -1 as the id.
                    await NotifyRecordUpdatedAsync(recordUpdatedAction, AppType.UnreadDocument, -1, false);
                }
            });
        }

        private Task<SyncStatus> SyncDocumentFavouritesToCloudAsync(CancellationToken cancellationToken)
        {
            return RunSyncStepAsync(nameof(SyncDocumentFavouritesToCloudAsync), "Document Favourites To Cloud", cancellationToken, async result =>
            {
                foreach (var favourite in await Database.GetPendingDocumentFavouritesAsync())
                {
                    if (!await ContinueAsync(result, cancellationToken))
                    {
                        break;
                    }

                    DocumentFavouriteRequestModel request = Mapper.ToAPIRequest(favourite);
                    // A removed favourite is deleted on the server, and any other is posted.
                    if (favourite.IsDeleted)
                    {
                        try
                        {
                            await API.Delete(request);
                        }
                        catch (APIException apiException)
                        {
                            // Not a favourite on the server either
                            AppendToSyncLog($"Favourite {favourite.DocumentReferenceId} already removed", apiException);
                        }
                    }
                    else
                    {
                        await API.Post(request);
                    }

                    // Confirmed after either path, including a swallowed refusal, so a refused
                    // delete is not tried again. Any other exception skips this, and the favourite
                    // stays pending.
                    await Database.ConfirmSyncPendingDocumentFavouritesAsync(favourite.DocumentReferenceId);
                }
            });
        }

        private Task<SyncStatus> SyncDocumentFavouritesFromCloudAsync(CancellationToken cancellationToken, Func<AppType, int, bool, Task> recordUpdatedAction)
        {
            return RunSyncStepAsync(nameof(SyncDocumentFavouritesFromCloudAsync), "Document Favourites From Cloud", cancellationToken, async result =>
            {
                // The whole list: the favourites on the device that are not waiting to be sent are replaced by it
                var favourites = await API.GetAllPagesByFromDateTimeAsync<DocumentFavouriteModel>(null);
                await Database.PersistFavouritesAsync(favourites.Select(Mapper.ToDatabase).ToList());
                // The screens are told every time this step runs, even when nothing changed.
                await NotifyRecordUpdatedAsync(recordUpdatedAction, AppType.FavouriteDocument, -1, false);
            });
        }

        #endregion

        #region Assignments

        private Task<SyncStatus> SyncDocumentDistributorAssignmentsToCloudAsync(CancellationToken cancellationToken)
        {
            return RunSyncStepAsync(nameof(SyncDocumentDistributorAssignmentsToCloudAsync), "Document Distributor Assignments To Cloud", cancellationToken, async result =>
            {
                foreach (var assignment in await Database.GetPendingDocumentDistributorAssignmentsAsync())
                {
                    if (!await ContinueAsync(result, cancellationToken))
                    {
                        break;
                    }

                    DocumentDistributorAssignmentRequestModel request = Mapper.ToAPIRequest(assignment);
                    // A removed assignment is deleted on the server, and any other is posted.
                    await SendAssignmentAsync(result, () => assignment.RemoveAssignment ? API.Delete(request) : API.Post(request));
                    // Runs even when the server refused the assignment, since SendAssignmentAsync
                    // swallows that refusal, so a refused assignment is dropped from the queue.
                    await Database.ConfirmSyncPendingDocumentDistributorAssignmentsAsync(assignment.UniqueKey);
                }
            });
        }

        private Task<SyncStatus> SyncDataCollectorAssignmentsToCloudAsync(CancellationToken cancellationToken)
        {
            return RunSyncStepAsync(nameof(SyncDataCollectorAssignmentsToCloudAsync), "Data Collector Assignments To Cloud", cancellationToken, async result =>
            {
                foreach (var assignment in await Database.GetPendingDataCollectorAssignmentsAsync())
                {
                    if (!await ContinueAsync(result, cancellationToken))
                    {
                        break;
                    }

                    DataCollectorAssignmentRequestModel request = Mapper.ToAPIRequest(assignment);
                    // Data collector assignments are only ever posted.
                    await SendAssignmentAsync(result, () => API.Post(request));
                    await Database.ConfirmSyncPendingDataCollectorAssignmentsAsync(assignment.UniqueKey);
                }

                // The last step of every full sync
                await CloseSyncWindowAsync(cancellationToken);
            });
        }

        /// <summary>
        /// An assignment the server refuses (e.g. the user may not assign apps) is not sent again: the user is told why.
        /// </summary>
        private async Task SendAssignmentAsync(SyncStatus result, Func<Task> send)
        {
            // Only APIException is caught. Any other failure reaches the caller before the
            // confirmation, so that assignment stays pending.
            try
            {
                await send();
            }
            catch (APIException apiException)
            {
                AppendToSyncLog("Assignment refused", apiException);
                // The server's message becomes the warning the user sees in the sync result.
                result.RecordWarning(apiException.Message);
            }
        }

        #endregion
    }
}
