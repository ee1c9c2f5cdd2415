/*
 * Sends device-side data collector records and their media to the server, applies server-side
 * record changes and removals on the device, and fetches the files of media received from the
 * server. Each step runs its body through RunSyncStepAsync, which fills a SyncStatus, and each
 * loop asks ContinueAsync before every item so that cancellation or a stop ends the step early.
 * Sending and receiving records hold the static FullSyncSemaphore through AcquireFullSyncAsync and
 * release it in a finally block, so those sections never overlap. A record sent for the first time
 * swaps its client reference for the server's, renames its media folder to match, and hands its
 * pending media to the background uploader. Records received from the server are stored only when
 * the server revision is newer and the device has no changes of its own.
 */
using MitaNex.Mobile.API;
using MitaNex.Mobile.Enums;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Interfaces;
using MitaNex.Mobile.Mapping;
using MitaNex.Mobile.Models.Api;
using MitaNex.Mobile.Models.API.RequestModel;
using MitaNex.Mobile.Models.API.ResponseModel;
using DataCollectorSubmission = MitaNex.Mobile.Models.Database.DataCollectorSubmission;
using DataCollectorSubmissionField = MitaNex.Mobile.Models.Database.DataCollectorSubmissionField;
using SubmissionMedia = MitaNex.Mobile.Models.Database.Extensions.DataCollectorSubmissionMedia;

namespace MitaNex.Mobile.Sync
{
    public partial class SynchroniseService
    {
        /// <summary>
        /// Control types whose responses carry separately stored options; HasOptions fetches
        /// options for a response only when its field's type is one of these.
        /// </summary>
        private static readonly HashSet<int> OptionFieldTypes = new HashSet<int>
        {
            (int)DataCollectorControlType.Select,
            (int)DataCollectorControlType.MultipleSelect,
            (int)DataCollectorControlType.GlobalDataField,
            (int)DataCollectorControlType.SetValue
        };

        #region Records to the cloud

        /// <summary>
        /// Sends the records submitted on the device (new ones, and new revisions of records sent before). Their photos, sketches
        /// and videos are then sent in the background.
        /// </summary>
        private Task<SyncStatus> SyncDataCollectorSubmissionsToCloudAsync(CancellationToken cancellationToken, Func<AppType, int, bool, Task> recordUpdatedAction)
        {
            // The lambda fills `result`, the SyncStatus that RunSyncStepAsync returns for this
            // step.
            return RunSyncStepAsync(nameof(SyncDataCollectorSubmissionsToCloudAsync), "Data Collector Submissions To Cloud", cancellationToken, async result =>
            {
                // Collects the pending media of every record sent in this run, so they go to the
                // background uploader in one call after the semaphore is released.
                var media = new List<SubmissionMedia>();

                // Taken before the unsynced records are read and released in the finally below, so
                // the receiving steps cannot change records while they are being sent.
                await AcquireFullSyncAsync();
                try
                {
                    foreach (var submission in await Database.GetUnsyncedDataCollectorSubmissionsAsync())
                    {
                        // A false answer ends the loop; records not reached are not sent in this
                        // run.
                        if (!await ContinueAsync(result, cancellationToken))
                        {
                            break;
                        }

                        try
                        {
                            // Media are collected only after the send succeeds, so a refused
                            // record adds none.
                            media.AddRange(await SendSubmissionAsync(submission));
                            await NotifyRecordUpdatedAsync(recordUpdatedAction, AppType.DataCollector, submission.DataCollectorID, false);
                        }
                        catch (APIException apiException)
                        {
                            // e.g. a newer revision is on the server: the record stays waiting and the others go on
                            AppendToSyncLog($"Record {submission.DataCollectorSubmissionReferenceID} refused", apiException);
                            // Recorded on the step's result, while the loop goes on to the next
                            // record.
                            result.RecordException(apiException, false);
                        }
                    }
                }
                finally
                {
                    // Released in finally because WaitOne has no timeout: a semaphore left held by
                    // a database or non-API exception would block the next AcquireFullSyncAsync
                    // for good.
                    FullSyncSemaphore.Release();
                }

                // When no IBackgroundSyncService is registered, the ?. yields null and that null
                // is what gets added to result.
                if (media.Count > 0)
                {
                    result += DependencyService.Get<IBackgroundSyncService>()?.SyncDataCollectorSubmissionMediaToCloud(media, CanConnect);
                }

                // Removals asked for while the records were being sent
                result += await CompleteSyncQueueAsync(cancellationToken);
            });
        }

        /// <summary>
        /// Sends one record and takes on the server's reference, id and revision. Returns its media still to be sent.
        /// </summary>
        private async Task<List<SubmissionMedia>> SendSubmissionAsync(DataCollectorSubmission submission)
        {
            // Read before the send because ConfirmSyncPendingDataCollectorSubmissionAsync replaces
            // the stored reference with the server's, and the old one is still needed for the
            // folder rename and the log.
            var (fields, media, repeatedSections) = await Database.GetSubmissionFieldsAndMediaAsync(submission.DataCollectorSubmissionID);
            string clientReference = submission.DataCollectorSubmissionReferenceID;

            FormSubmissionModel sent;
            // A positive id means the server already has the record, so a new revision is sent
            // with Put; otherwise the record is posted as new.
            if (submission.DataCollectorSubmissionID > 0)
            {
                // Filled only when empty: the completed time, or else the corrected current time,
                // so the update request carries a modified time.
                submission.ClientModifiedTimeStamp ??= submission.ClientCompletedTimeStamp ?? DateTimeHelper.NowCorrected();
                sent = await API.Put<FormSubmissionUpdateRequestModel, FormSubmissionModel>(Mapper.ToAPIRequest_Update(submission, fields, repeatedSections));
            }
            else
            {
                sent = await API.Post<FormSubmissionInsertRequestModel, FormSubmissionModel>(Mapper.ToAPIRequest_New(submission, fields, repeatedSections));
            }

            // The folder is renamed to the server reference so that
            // UploadDataCollectorSubmissionMediaAsync, which reads files by record reference,
            // finds them after the swap.
            string serverReference = sent.FormSubmissionReferenceId.ToString();
            await Database.ConfirmSyncPendingDataCollectorSubmissionAsync(clientReference, serverReference, sent.FormSubmissionId);
            _storageService.RenameMediaFolder(ApplicationVariable.CurrentUserName, clientReference, serverReference);

            // Only media neither deleted nor uploaded are still to send; these in-memory items are
            // repointed to the server reference that the folder now uses.
            var toSend = media.Where(m => !m.IsDeleted && m.UploadedTimeStamp == null).ToList();
            foreach (var item in toSend)
            {
                item.DataCollectorSubmissionReferenceID = serverReference;
            }

            // Re-read by the server reference after the confirm; if nothing is found, no server
            // values are copied, but the media are still returned.
            var confirmed = await Database.GetDataCollectorSubmissionAsync(serverReference);
            if (confirmed != null)
            {
                confirmed.DataCollectorSubmissionID = sent.FormSubmissionId;
                // Falls back to the device's own reference when the server returns none; Author
                // likewise keeps the local value when the server's is null.
                confirmed.ClientReferenceId = sent.ClientReferenceId ?? clientReference;
                confirmed.RevisionNumber = sent.RevisionNumber;
                // UploadedTimeStamp is a DateTimeOffset, stored here as device-local time with the
                // device's current time zone beside it.
                confirmed.ClientUploadedTimeStamp = sent.UploadedTimeStamp.LocalDateTime;
                confirmed.ClientUploadedTimeZone = DateTimeHelper.GetCurrentTimeZone();
                confirmed.Author = sent.Author ?? confirmed.Author;
                // Yellow marks a record whose media are still pending; with no media to send, the
                // combined status is left as it was.
                if (toSend.Count > 0)
                {
                    confirmed.CombinedSubmissionAndMediaStatus = (int)Enums.SyncStatus.Yellow;
                }
                await Database.PersistDataCollectorSubmissionAsync(confirmed);
            }

            AppendToSyncLog($"Record {clientReference} sent as {sent.FormSubmissionId} revision {sent.RevisionNumber}, {toSend.Count} media to send");
            // Added by the caller to the list that later goes to the background uploader.
            return toSend;
        }

        /// <summary>
        /// Records removed from the device are removed from the server (records never sent only from the device).
        /// </summary>
        private Task<SyncStatus> SyncDataCollectorSubmissionRemovalsToCloudAsync(CancellationToken cancellationToken)
        {
            // Unlike the other record steps, this step does not take FullSyncSemaphore.
            return RunSyncStepAsync(nameof(SyncDataCollectorSubmissionRemovalsToCloudAsync), "Data Collector Submission Removals To Cloud", cancellationToken, async result =>
            {
                foreach (var removed in await Database.GetRemovedSubmissionsAsync())
                {
                    if (!await ContinueAsync(result, cancellationToken))
                    {
                        break;
                    }

                    // Only records the server gave an id to exist there; records never sent are
                    // just cleaned up locally.
                    if (removed.DataCollectorSubmissionID > 0)
                    {
                        try
                        {
                            // The delete request carries only the record id.
                            await API.Delete(new FormSubmissionModel { FormSubmissionId = removed.DataCollectorSubmissionID });
                        }
                        catch (APIException apiException)
                        {
                            // Already gone from the server, or not the user's to delete: it stays removed from the device
                            AppendToSyncLog($"Record {removed.DataCollectorSubmissionID} not removed from the server", apiException);
                        }
                    }

                    // Runs after a refused delete too, so that refusal is not retried; an
                    // exception other than APIException leaves the entry for the next run.
                    await Database.DeleteRemovedSubmissionIDAsync(removed.DataCollectorSubmissionID);
                }
            });
        }

        #endregion

        #region Media to the cloud

        /// <summary>
        /// Media of records sent earlier that are still waiting (e.g. an upload that failed), unless the background upload is at work.
        /// </summary>
        private Task<SyncStatus> SyncDataCollectorSubmissionMediaToCloudAsync(CancellationToken cancellationToken, Func<AppType, int, bool, Task> recordUpdatedAction)
        {
            // Handles media still waiting from earlier runs, such as uploads that failed.
            return RunSyncStepAsync(nameof(SyncDataCollectorSubmissionMediaToCloudAsync), "Data Collector Submission Media To Cloud", cancellationToken, async result =>
            {
                // Returns before reading anything, leaving all waiting media to the background
                // upload.
                if (IsBackgroundSyncRunning)
                {
                    AppendToSyncLog("Media are being sent in the background");
                    return;
                }

                // Materialised as a list because the tracker is given the whole list with each
                // item to report progress.
                var media = (await Database.GetUnsyncedDataCollectorSubmissionMediaAsync()).ToList();
                // May be null when no tracker is registered; the ?. below then skips progress.
                var tracker = DependencyService.Get<IMediaSyncProgressTracker>();
                foreach (var item in media)
                {
                    if (!await ContinueAsync(result, cancellationToken))
                    {
                        break;
                    }

                    try
                    {
                        // A positive result comes from the confirm call and triggers one
                        // record-updated notification for that data collector.
                        int dataCollectorId = await UploadDataCollectorSubmissionMediaAsync(item);
                        // Progress moves only after a successful upload; failed items do not
                        // advance it.
                        tracker?.UpdateProgress(media, item);
                        if (dataCollectorId > 0)
                        {
                            await NotifyRecordUpdatedAsync(recordUpdatedAction, AppType.DataCollector, dataCollectorId, false);
                        }
                    }
                    catch (APIException apiException)
                    {
                        // The media stays waiting and the others go on
                        AppendToSyncLog($"Media {item.FileName} of record {item.DataCollectorSubmissionReferenceID} refused", apiException);
                        // API refusals are recorded on the result, whereas a missing file below is
                        // only logged.
                        result.RecordException(apiException, false);
                    }
                    catch (IOException ioException)
                    {
                        // The local file is missing: the media stays waiting and the others go on
                        AppendToSyncLog($"Media {item.FileName} of record {item.DataCollectorSubmissionReferenceID} not sent", ioException);
                    }
                }
            });
        }

        /// <summary>
        /// Sends one photo, sketch or video of a record already on the server. Returns the record's data collector once none of
        /// its media is left to send (else 0).
        /// </summary>
        internal async Task<int> UploadDataCollectorSubmissionMediaAsync(SubmissionMedia media)
        {
            // Read from the folder keyed by user and record reference; after a first send that
            // reference is the server's.
            byte[] content = _storageService.GetMedia(ApplicationVariable.CurrentUserName, media.DataCollectorSubmissionReferenceID, media.FileName);
            // Null or empty content raises IOException, which the media step above catches and
            // logs.
            if (content == null || content.Length == 0)
            {
                throw new IOException($"The file {media.FileName} of record {media.DataCollectorSubmissionReferenceID} is missing");
            }

            // Defaults are filled before mapping; the suffix is the extension without its dot, so
            // "photo.jpg" gives "jpg", and a name with no extension gives an empty suffix.
            media.Suffix ??= Path.GetExtension(media.FileName).TrimStart('.');
            media.Latitude ??= 0;
            media.Longitude ??= 0;
            media.CreatedTimeStamp ??= DateTimeHelper.NowCorrected();

            // The upload is confirmed locally by UniqueKey with the server reference, the server's
            // upload time (or corrected UTC now) and the Url, and the confirm's result is
            // returned.
            var uploaded = await API.Post<FormMediaUploadRequestModel, FormMediaModel>(Mapper.ToAPIRequest(media, content));
            return await Database.ConfirmSyncPendingDataCollectorSubmissionMediaAsync(media.UniqueKey, uploaded.FormMediaReferenceId.ToString(),
                uploaded.UploadedTimeStamp ?? DateTimeHelper.UTCNowCorrected(), uploaded.Url);
        }

        /// <summary>
        /// The order and comments of media changed after they were sent.
        /// </summary>
        private Task<SyncStatus> SyncDataCollectorSubmissionMediaUpdatesToCloudAsync(CancellationToken cancellationToken, int? dataCollectorSubmissionId = null, Func<AppType, int, bool, Task> recordUpdatedAction = null)
        {
            // There is no try/catch here: a failed Put ends the loop and leaves that item and the
            // rest unconfirmed for a later run.
            return RunSyncStepAsync(nameof(SyncDataCollectorSubmissionMediaUpdatesToCloudAsync), "Data Collector Submission Media Updates To Cloud", cancellationToken, async result =>
            {
                foreach (var media in await Database.GetUnsyncedMediaUpdatesAsync(dataCollectorSubmissionId))
                {
                    if (!await ContinueAsync(result, cancellationToken))
                    {
                        break;
                    }

                    // The Put comes before the confirm, so a failed request never marks the update
                    // as synced.
                    await API.Put(Mapper.ToAPIRequest_Update(media));
                    int dataCollectorId = await Database.ConfirmSyncPendingDataCollectorSubmissionMediaUpdateAsync(media.UniqueKey);
                    if (dataCollectorId > 0)
                    {
                        await NotifyRecordUpdatedAsync(recordUpdatedAction, AppType.DataCollector, dataCollectorId, false);
                    }
                }
            });
        }

        #endregion

        #region Records from the cloud

        /// <summary>
        /// Records of the user's data collectors changed on the server since the last sync (by others, or on another device).
        /// </summary>
        private Task<SyncStatus> SyncDataCollectorSubmissionsFromCloudAsync(CancellationToken cancellationToken, Func<AppType, int, bool, Task> recordUpdatedAction)
        {
            return RunSyncStepAsync(nameof(SyncDataCollectorSubmissionsFromCloudAsync), "Data Collector Submissions From Cloud", cancellationToken, async result =>
            {
                // Worked out before the semaphore is taken; every data collector is queried from
                // this same point in time.
                DateTime? changedSince = await ChangedSinceAsync(cancellationToken);

                // Shared with sending records and with SyncFileFromSiteSubmissionAsync; released
                // in the finally below.
                await AcquireFullSyncAsync();
                try
                {
                    foreach (var existing in await Database.GetExistingDataCollectorIDsAsync())
                    {
                        var dataCollector = await Database.GetDataCollectorAsync(existing.DataCollectorID);
                        // Data collectors that are missing or whose reference is not a Guid are
                        // skipped, since the server query needs a Guid.
                        if (dataCollector == null || !Guid.TryParse(dataCollector.DataCollectorReferenceID, out var formReference))
                        {
                            continue;
                        }

                        // Fetches every page of the collector's records changed since
                        // changedSince.
                        var submissions = await API.GetAllPagesByReferenceAndFromDateAsync<FormSubmissionModel>(formReference, changedSince);
                        var fieldTypes = await FieldTypesAsync(dataCollector.DataCollectorReferenceID);
                        int changed = 0;

                        foreach (var submission in submissions)
                        {
                            // Return, not break, leaves the whole lambda: the semaphore is still
                            // released, but the queue completion after it is skipped, and records
                            // already counted for this data collector are neither logged nor
                            // notified.
                            if (!await ContinueAsync(result, cancellationToken))
                            {
                                return;
                            }

                            if (await DownloadSubmissionAsync(submission, fieldTypes))
                            {
                                changed++;
                            }
                        }

                        // Notified once per data collector, and only when at least one record was
                        // stored or marked deleted.
                        if (changed > 0)
                        {
                            AppendToSyncLog($"Data collector {dataCollector.Name}: {changed} records received");
                            await NotifyRecordUpdatedAsync(recordUpdatedAction, AppType.DataCollector, dataCollector.DataCollectorID, false);
                        }
                    }
                }
                finally
                {
                    FullSyncSemaphore.Release();
                }

                // Removals asked for while the records were being fetched
                result += await CompleteSyncQueueAsync(cancellationToken);
            });
        }

        /// <summary>
        /// A record published into a document folder ("file from site"), by its id or its one-to-many group's id.
        /// </summary>
        public async Task<(SyncStatus syncStatus, bool recordDeleted)> SyncFileFromSiteSubmissionAsync(int? formSubmissionId, int? oneToManySubmissionGroupId)
        {
            // Offline or with neither id, no request is made; a skipped status is built and
            // returned with recordDeleted false.
            if (!CanConnect || (!formSubmissionId.HasValue && !oneToManySubmissionGroupId.HasValue))
            {
                SyncStatus skipped = SyncStatus.StartSync(nameof(SyncFileFromSiteSubmissionAsync));
                skipped.SkipSync();
                skipped.CompleteSync(CanConnect);
                return (skipped, false);
            }

            bool recordDeleted = false;
            // The submission id takes precedence; the group id is used only when it is absent, and
            // then with isOneToMany set to true.
            int id = formSubmissionId ?? oneToManySubmissionGroupId.Value;
            SyncStatus result = await RunSyncStepAsync(nameof(SyncFileFromSiteSubmissionAsync), $"File From Site Record {id} From Cloud", CancellationToken.None, async status =>
            {
                var parameters = formSubmissionId.HasValue ? null : new Dictionary<string, string> { ["isOneToMany"] = "true" };

                FormSubmissionModel submission;
                try
                {
                    // Any API error marks the record deleted before the exception is rethrown to
                    // RunSyncStepAsync.
                    submission = await API.GetByIdAsync<FormSubmissionModel>(id, parameters);
                }
                catch (APIException)
                {
                    recordDeleted = true;
                    throw;
                }

                // A missing or deleted record flags the step as having errors and stores nothing.
                if (submission == null || submission.IsDeleted)
                {
                    recordDeleted = true;
                    status.HasErrors = true;
                    AppendToSyncLog($"Record {id} has been deleted");
                    return;
                }

                // With no local data collector the field-type map is empty, so HasOptions falls
                // back to each response's raw value.
                var dataCollector = await Database.GetDataCollectorAsync(submission.FormId);
                var fieldTypes = dataCollector == null ? new Dictionary<string, int>() : await FieldTypesAsync(dataCollector.DataCollectorReferenceID);

                // Only the store is done under the semaphore; the fetch above runs outside it.
                await AcquireFullSyncAsync();
                try
                {
                    await DownloadSubmissionAsync(submission, fieldTypes);
                }
                finally
                {
                    FullSyncSemaphore.Release();
                }
            });

            // recordDeleted is set inside the lambda and read once the step has finished.
            return (result, recordDeleted);
        }

        /// <summary>
        /// Stores a record from the server with its responses, repeated sections and media (their files are fetched later),
        /// unless the device has it at that revision or holds changes of its own to it. A record deleted on the server is marked so.
        /// </summary>
        private async Task<bool> DownloadSubmissionAsync(FormSubmissionModel submission, IReadOnlyDictionary<string, int> fieldTypes)
        {
            Guid reference = submission.FormSubmissionReferenceId;
            DataCollectorSubmission existing = await Database.GetDataCollectorSubmissionAsync(reference.ToString());

            if (submission.IsDeleted)
            {
                // Nothing changes when the device never had the record or has already marked it
                // for deletion; the false result keeps it out of the changed count.
                if (existing == null || existing.Status == (int)Enums.SyncStatus.MarkedForDeletion)
                {
                    return false;
                }

                await Database.MarkSubmissionDeleted(reference.ToString());
                return true;
            }

            // Skipped when the device holds the same or a later revision (device 3, server 3 is
            // skipped; server 4 is taken) or its record is not in the Submitted state, so local
            // changes are not overwritten; a record the device lacks goes on.
            if (existing != null && (existing.RevisionNumber >= submission.RevisionNumber || existing.Status != (int)SubmissionStatusType.Submitted))
            {
                return false;
            }

            var responses = await API.GetAllPagesByReferenceAsync<FormResponseModel>(reference);
            var fields = new List<DataCollectorSubmissionField>();
            foreach (var response in responses)
            {
                // Options cost one extra paged request per response, so they are fetched only for
                // responses that HasOptions selects.
                var options = HasOptions(response, fieldTypes)
                    ? await API.GetAllPagesByReferenceAsync<FormResponseOptionModel>(response.FormResponseReferenceId)
                    : new List<FormResponseOptionModel>();
                fields.Add(Mapper.ToDatabase(response, options, reference));
            }

            // Each media item is mapped with its matching response, or with an empty response when
            // none matches; only metadata is stored here, and the files come in the
            // media-from-cloud step.
            var media = (await API.GetAllPagesByReferenceAsync<FormMediaModel>(reference))
                .Select(m => Mapper.ToDatabase(m, responses.FirstOrDefault(r => r.FormResponseReferenceId == m.FormResponseReferenceId) ?? new FormResponseModel(), reference))
                .ToList();
            var repeatedSections = (await API.GetAllPagesByReferenceAsync<FormSubmissionRepeatedSectionModel>(reference))
                .Select(Mapper.ToDatabase)
                .ToList();

            // ClientReferenceId is set after mapping, and the record is stored together with its
            // sections, fields and media in one call.
            var record = Mapper.ToDatabase(submission);
            record.ClientReferenceId = submission.ClientReferenceId;
            await Database.PersistDataCollectorSubmissionFromSyncAsync(record, repeatedSections, fields, media);
            return true;
        }

        /// <summary>
        /// A field type known locally decides the answer; for an unknown field, options are fetched
        /// only when the raw value is non-empty, so an unknown field holding "A" gives true.
        /// </summary>
        private static bool HasOptions(FormResponseModel response, IReadOnlyDictionary<string, int> fieldTypes)
        {
            return fieldTypes.TryGetValue(response.FieldReferenceId.ToString(), out var fieldType)
                ? OptionFieldTypes.Contains(fieldType)
                : !string.IsNullOrEmpty(response.FieldValueRaw);
        }

        /// <summary>
        /// Fields are grouped by reference ignoring case, with the first field's type kept when a
        /// reference repeats; the map also ignores case, so the lower-case Guid strings HasOptions
        /// looks up match however the references are stored.
        /// </summary>
        private async Task<Dictionary<string, int>> FieldTypesAsync(string dataCollectorReferenceId)
        {
            return (await Database.GetDataCollectorFieldAsync(dataCollectorReferenceId, false))
                .GroupBy(f => f.DataCollectorFieldReferenceID, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First().FieldType, StringComparer.OrdinalIgnoreCase);
        }

        #endregion

        #region Media from the cloud

        /// <summary>
        /// The files of media of records received from the server.
        /// </summary>
        private Task<SyncStatus> SyncDataCollectorSubmissionMediaFromCloudAsync(CancellationToken cancellationToken)
        {
            return RunSyncStepAsync(nameof(SyncDataCollectorSubmissionMediaFromCloudAsync), "Data Collector Submission Media From Cloud", cancellationToken, async result =>
            {
                // Each media item listed here has metadata but no local file yet.
                foreach (var media in await Database.GetUnsyncedMediaAsync())
                {
                    if (!await ContinueAsync(result, cancellationToken))
                    {
                        break;
                    }

                    try
                    {
                        FileModel file = await API.GetMediaFileAsync(media.FormMediaReferenceId, media.DataCollectorSubmissionLocalReferenceID);
                        // Uses the stored suffix or else the extension of the server's file name;
                        // a null file name gives an empty suffix.
                        string suffix = media.Suffix ?? Path.GetExtension(file.FileName ?? string.Empty).TrimStart('.');
                        // The suffix's MIME type chooses between the asynchronous video save and
                        // SaveMedia; either way the returned file name is what gets recorded next.
                        string fileName = MimeTypeHelper.GetMimeType(suffix?.ToLower() ?? string.Empty).StartsWith("video")
                            ? await _storageService.SaveVideoMediaAsync(ApplicationVariable.CurrentUserName, media.DataCollectorSubmissionLocalReferenceID, media.FormMediaReferenceId, suffix, file.FileContent)
                            : _storageService.SaveMedia(ApplicationVariable.CurrentUserName, media.DataCollectorSubmissionLocalReferenceID, media.FormMediaReferenceId, suffix, file.FileContent);

                        // Recording the file name stores the local file name for this media; an
                        // exception other than APIException ends the step.
                        await Database.UpdateMediaFileNameAsync(media.DataCollectorSubmissionLocalReferenceID, media.FormMediaReferenceId, fileName);
                    }
                    catch (APIException apiException)
                    {
                        // Not on the server (any more): shown from its Url, or not at all
                        AppendToSyncLog($"Media {media.FormMediaReferenceId} not received", apiException);
                    }
                }
            });
        }

        #endregion

        /// <summary>
        /// WaitOne blocks its thread, so it runs on the thread pool and is awaited; it waits with
        /// no timeout, and every caller releases FullSyncSemaphore in a finally block.
        /// </summary>
        private static Task AcquireFullSyncAsync()
        {
            return Task.Run(() => FullSyncSemaphore.WaitOne());
        }
    }
}
