using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Interfaces;
using MitaNex.Mobile.Models.Api;
using MitaNex.Mobile.Models.Database;
using MitaNex.Mobile.Models.Database.Extensions;
using SQLite;
using DataCollectorSubmissionField = MitaNex.Mobile.Models.Database.DataCollectorSubmissionField;
using DataCollectorSubmissionMedia = MitaNex.Mobile.Models.Database.DataCollectorSubmissionMedia;

namespace MitaNex.Mobile.Repository
{
    public partial class MitaNexDatabase : IDatabase, IDisposable
    {
        #region Data Collectors

        /// <summary>
        /// Forward a pending Data Collector submission to another user using a local reference ID
        /// </summary>
        /// <param name="dataCollectorSubmissionLocalReferenceId">Data Collector submission to forward</param>
        /// <param name="assignedToUserId">User to assign and forward this submission to</param>
        /// <param name="updateAssignedToOnly">Indicates whether draft should be updated with a new person assigned</param>
        public async Task ForwardDataCollectorSubmissionAsync(string dataCollectorSubmissionLocalReferenceId, int assignedToUserId, bool updateAssignedToOnly = false)
        {
            var methodName = nameof(ForwardDataCollectorSubmissionAsync);
            // Every method takes the shared semaphore and releases it in finally, so a thrown
            // exception never leaves it held.
            await AcquireSemaphore(methodName);
            try
            {
                // The user name is fetched before the transaction starts. An unknown user is
                // stored as an empty name.
                var assignedToUserName = await GetUserName(assignedToUserId) ?? "";
                await database.RunInTransactionAsync(tran =>
                {
                    var submission = tran.Table<DataCollectorSubmission>().FirstOrDefault(s => s.DataCollectorSubmissionLocalReferenceID == dataCollectorSubmissionLocalReferenceId);
                    if (submission != null)
                    {
                        //Forward row in DataCollectorSubmission and associated DataCollectorSubmissionField rows to new user
                        submission.AssignedTo = assignedToUserId;
                        submission.AssignedToName = assignedToUserName;
                        submission.AssignedToTimeStamp = DateTimeHelper.NowCorrected();
                        // Only a positive user ID counts as M2M; zero or a negative ID clears it.
                        submission.IsM2M = assignedToUserId > 0;

                        // With updateAssignedToOnly set, Status and the combined status keep their
                        // current values.
                        if (!updateAssignedToOnly)
                        {
                            submission.Status = (int)SubmissionStatusType.Pending;
                            submission.CombinedSubmissionAndMediaStatus = submission.Status;
                        }
                        // This must run before HasEditAfterSubmit is cleared on the next line,
                        // otherwise the draft flag would always be copied as false.
                        submission.IsServerSideDraftAfterSubmission = submission.HasEditAfterSubmit;
                        submission.HasEditAfterSubmit = false;

                        //DataCollectorSubmission
                        tran.Update(submission);

                        //Update submission reference ID to allow sync as a new submission
                        tran.Execute(@"UPDATE DataCollectorSubmission SET 
                        DataCollectorSubmissionReferenceID = ?
                        WHERE DataCollectorSubmissionLocalReferenceID = ?",
                        Guid.NewGuid().ToString(),
                        submission.DataCollectorSubmissionLocalReferenceID);

                        //DataCollectorSubmissionField
                        //Allow for the sync to pick up previous values in the sync process for the locked field.
                        tran.Execute(@"UPDATE DataCollectorSubmissionField SET 
                        PopulatedForLock = 1
                        WHERE DataCollectorSubmissionLocalReferenceID = ?",
                        submission.DataCollectorSubmissionLocalReferenceID);

                        //Update media rows and reset to be uploaded
                        var media = tran.Table<DataCollectorSubmissionMedia>().Where(m => m.DataCollectorSubmissionLocalReferenceID == submission.DataCollectorSubmissionLocalReferenceID && m.SyncStatus == (int)SyncStatusType.Synced);
                        // Only media already marked Synced is reset to Pending. Media still
                        // pending or failed keeps its status.
                        foreach (var m in media)
                        {
                            m.SyncStatus = (int)SyncStatusType.Pending;
                            tran.Update(m);
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed. The transaction rolls back, and the caller
                // gets no error.
                Logging.LogException(ex);
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        public async Task PersistDataCollectorSubmissionFromSyncAsync(DataCollectorSubmission submission,
            IEnumerable<DataCollectorSubmissionRepeatedSection> submissionRepeatedSections,
            IEnumerable<DataCollectorSubmissionField> submissionResponses,
            IEnumerable<DataCollectorSubmissionMedia> submissionResponseMedia)
        {
            var methodName = nameof(PersistDataCollectorSubmissionFromSyncAsync);
            await AcquireSemaphore(methodName);
            try
            {
                await database.RunInTransactionAsync(tran =>
                {
                    // A missing local reference ID falls back to the server reference ID, or to a
                    // new GUID when that is null too.
                    if (string.IsNullOrEmpty(submission.DataCollectorSubmissionLocalReferenceID))
                    {
                        submission.DataCollectorSubmissionLocalReferenceID = submission.DataCollectorSubmissionReferenceID ?? Guid.NewGuid().ToString();
                    }

                    if (submission.DataCollectorSubmissionID == 0)
                    {
                        // The new ID is read through the same transaction, so the MIN lookup sees
                        // any rows already written inside it. The ID must be set before the
                        // existing-row query below, which keys on it.
                        submission.DataCollectorSubmissionID = GetNewDataCollectorSubmissionID(tran);
                    }

                    bool userAlerted = false;
                    // Only two columns are selected, so the other properties of each returned row
                    // keep their defaults. The full stored row is read again below before any
                    // other field is used.
                    var existingSubs = tran.Query<DataCollectorSubmission>("SELECT DataCollectorSubmissionLocalReferenceID, AssignedByTimeStamp FROM DataCollectorSubmission WHERE DataCollectorSubmissionID = ?", submission.DataCollectorSubmissionID);
                    // Every stored row with this submission ID is removed along with its repeated
                    // sections, fields and media.
                    foreach (var sub in existingSubs)
                    {
                        //remove the submission data
                        tran.Table<DataCollectorSubmissionRepeatedSection>().Where(f => f.DataCollectorSubmissionLocalReferenceID == sub.DataCollectorSubmissionLocalReferenceID).Delete();
                        tran.Table<DataCollectorSubmissionField>().Where(f => f.DataCollectorSubmissionLocalReferenceID == sub.DataCollectorSubmissionLocalReferenceID).Delete();
                        tran.Table<DataCollectorSubmissionMedia>().Where(m => m.DataCollectorSubmissionLocalReferenceID == sub.DataCollectorSubmissionLocalReferenceID).Delete();

                        //we want to call it out if it is re-assigned to the same user (deleted and created again)
                        //check too if the submission was recently edited on the server and is a draft, on the server it calls it a partial upload, that will mark that it has been edited after submit
                        //so don't bother the user as they don't need to be concerned about edited after submission partially uploaded submissions
                        //if the assigned to name is the same as the assigned by name it is doubtful 
                        var st2 = tran.Table<DataCollectorSubmission>().FirstOrDefault(s => s.DataCollectorSubmissionLocalReferenceID == sub.DataCollectorSubmissionLocalReferenceID);
                        // st2 is the full stored row, which is needed because sub only carries the
                        // local reference ID and AssignedByTimeStamp.
                        if (st2 != null)
                        {
                            //for any timestamps coming from the local phone/table dtabase we want them to be in UTC time, they will be if we change using a value that came from sync
                            var atsLocalExisting = DateTimeHelper.FromLocalTimeToUTC(st2.AssignedToTimeStamp, st2.AssignedToTimeZone);
                            // The incoming submission's assigned-by time is converted here, not
                            // the stored row's, so the later comparison weighs the stored submit
                            // time against the new assignment.
                            var abtsLocalExisting = DateTimeHelper.FromLocalTimeToUTC(submission.AssignedByTimeStamp, submission.AssignedByTimeZone);//should be UTC
                            var cstsLocalExisting = DateTimeHelper.FromLocalTimeToUTC(st2.ClientSubmittedTimeStamp, st2.ClientSubmittedTimeZone);
                            //there is an existing submission completed, and the new assignment seems to be a resubmission (the previous has been deleted in the app)
                            if (!st2.IsOneToManySubmission && st2.IsDeletedInApp)
                            {
                                userAlerted = true;
                            }
                            // Alert only when the incoming assigned-by time differs from the
                            // stored one and is later than the incoming assigned-to time. A
                            // missing stored value compares as default and a missing assigned-to
                            // time as MinValue.
                            if (submission.AssignedByTimeStamp != null
                                && (DateTimeOffset)submission.AssignedByTimeStamp.Value != ((DateTimeOffset?)sub.AssignedByTimeStamp ?? default)
                                && (DateTimeOffset)submission.AssignedByTimeStamp.Value > ((DateTimeOffset?)submission.AssignedToTimeStamp ?? DateTimeOffset.MinValue))
                            {
                                // This overwrites the value set by the deleted-in-app check above.
                                // Example: assigned by 10:00, assigned to 09:00, UploadStatus
                                // "partial" gives an alert; UploadStatus "full" in any case gives
                                // none.
                                userAlerted = ((DateTimeOffset?)submission.AssignedByTimeStamp ?? default) > ((DateTimeOffset?)submission.AssignedToTimeStamp ?? default)
                                    && (submission.UploadStatus ?? "").ToUpper() != "FULL";

                                //check again if the submission was edited after submitting, don't notify when they will have seen a notice already
                                //also peek at the result if they have already done the mobile sync after submission, if they sync the AFTER the submission and reassigned or server side edit there wont be any existing record (the previouos was deleted)
                                if (cstsLocalExisting != null && st2.IsServerSideDraftAfterSubmission != true)
                                {
                                    // A submit after both the assignment and the assigned-by time
                                    // means the user already acted on it. Example: submitted
                                    // 11:00, assigned 09:00, assigned by 10:00 gives no alert.
                                    if (cstsLocalExisting.Value > (atsLocalExisting ?? DateTime.MinValue) && cstsLocalExisting.Value > (abtsLocalExisting ?? DateTime.MinValue))
                                    {
                                        userAlerted = false;
                                    }
                                }
                            }
                        }
                        // The stored row is deleted only after st2 has been read, because the
                        // checks above depend on it.
                        tran.Table<DataCollectorSubmission>().Where(s => s.DataCollectorSubmissionLocalReferenceID == sub.DataCollectorSubmissionLocalReferenceID).Delete();

                        //if no alert is needed, mark the existing alerts for this submission as already seen
                        if (!userAlerted)
                        {
                            // userAlerted is not reset between existing rows, so a true from an
                            // earlier row carries into later ones unless it is set false again.
                            var existingAlerts = tran.Table<DataCollectorSubmissionAssignmentAlert>().Where(s => s.DataCollectorId == submission.DataCollectorID && s.SubmissionId == submission.DataCollectorSubmissionID).ToList();
                            foreach (var alert in existingAlerts)
                            {
                                alert.UserAlerted = true;
                                tran.Update(alert);
                            }
                        }
                    }
                    // With no stored row for this ID, the children under the incoming local
                    // reference ID are cleared, and the alert is decided from the incoming
                    // timestamps alone.
                    if (existingSubs.Count == 0)
                    {
                        //there is no local existing submission, accounting for editing an existing submission, delete the local stored submission
                        tran.Table<DataCollectorSubmissionRepeatedSection>().Where(f => f.DataCollectorSubmissionLocalReferenceID == submission.DataCollectorSubmissionLocalReferenceID).Delete();
                        tran.Table<DataCollectorSubmissionField>().Where(f => f.DataCollectorSubmissionLocalReferenceID == submission.DataCollectorSubmissionLocalReferenceID).Delete();
                        tran.Table<DataCollectorSubmissionMedia>().Where(m => m.DataCollectorSubmissionLocalReferenceID == submission.DataCollectorSubmissionLocalReferenceID).Delete();

                        var atsLocal = DateTimeHelper.FromLocalTimeToUTC(submission.AssignedToTimeStamp, submission.AssignedToTimeZone);
                        var abtsLocal = DateTimeHelper.FromLocalTimeToUTC(submission.AssignedByTimeStamp, submission.AssignedByTimeZone);
                        var cstsLocal = DateTimeHelper.FromLocalTimeToUTC(submission.ClientSubmittedTimeStamp, submission.ClientSubmittedTimeZone);
                        // HasEditAfterSubmit is nullable. Only when it is null does UploadStatus
                        // decide, case-insensitively, so null with "Partial" gives no alert. An
                        // explicit false moves on to the timestamp checks.
                        if (submission.HasEditAfterSubmit ?? (submission.UploadStatus ?? "").ToLower().Equals("partial"))
                        {
                            userAlerted = false;
                        }
                        else if (cstsLocal != null)
                        {
                            // Submitted after both assignment times means no alert. Otherwise an
                            // assigned-to time later than the assigned-by time means the
                            // assignment is already the user's own, so no alert. Anything else
                            // raises one.
                            if (cstsLocal.Value > (atsLocal ?? DateTime.MinValue) && cstsLocal.Value > (abtsLocal ?? DateTime.MinValue))
                            {
                                userAlerted = false;
                            }
                            else if ((atsLocal ?? DateTime.MinValue) > (abtsLocal ?? DateTime.MinValue))
                            {
                                userAlerted = false;
                            }
                            else
                            {
                                userAlerted = true;
                            }
                        }
                        else if (cstsLocal == null && abtsLocal != null)
                        {
                            userAlerted = true;
                        }
                    }

                    // Insert, not replace. Any existing row for this ID and its children were
                    // deleted above, so the full downloaded set is written fresh.
                    tran.Insert(submission);
                    // The true argument wraps each batch in a transaction; here it nests inside
                    // the outer one.
                    tran.InsertAll(submissionRepeatedSections, true);
                    tran.InsertAll(submissionResponses, true);
                    tran.InsertAll(submissionResponseMedia, true);
                    //it has been downloaded again? ie the local submission can removed above and the new one downloaded, or it was deleted on web, or the user re-assigned the task empty
                    //the app has been reloaded since, clear the submission as if the user acknowledged it already, if the same user has it allocated to them again again so do so, so the user doesnt need to do it AGAIN
                    //we do this separately in the sync because it is pretty much impossible to add a real time listener for this with MM as it stands at the time of writing
                    if (userAlerted)
                    {
                        var alert = new DataCollectorSubmissionAssignmentAlert();
                        // Each alert gets a new key, so repeated downloads can add more than one
                        // unseen alert for the same submission.
                        alert.UniqueKey = Guid.NewGuid().ToString();
                        alert.DataCollectorId = submission.DataCollectorID;
                        alert.ReceivedFrom = submission.AssignedByName;
                        // With no assigned-by time, the current corrected time is used instead.
                        alert.AssignedDateTime = submission.AssignedByTimeStamp ?? DateTimeHelper.NowCorrected();
                        alert.UserAlerted = false;
                        alert.SubmissionId = submission.DataCollectorSubmissionID;
                        tran.Insert(alert);
                    }
                });
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        public async Task DeleteResponsesForRepeatedSectionsAsync(Guid[] sectionInstanceIds, string dataCollectorLocalReferenceId)
        {
            var methodName = nameof(DeleteResponsesForRepeatedSectionsAsync);
            await AcquireSemaphore(methodName);
            try
            {
                await database.RunInTransactionAsync(tran =>
                {
                    // Guids are compared in their default ToString form, so a stored
                    // SectionInstanceID only matches if it uses the same text format.
                    foreach (var sectionInstanceId in sectionInstanceIds.Select(s => s.ToString()))
                    {
                        //Remove media and responses if it exists
                        var responsesToDelete = tran.Table<DataCollectorSubmissionField>().Where(f => f.SectionInstanceID == sectionInstanceId && f.DataCollectorSubmissionLocalReferenceID == dataCollectorLocalReferenceId).ToList();
                        // Media is deleted first, by each field's reference ID. Once the fields
                        // are gone their reference IDs can no longer be looked up.
                        foreach (var responseToDelete in responsesToDelete)
                        {
                            tran.Table<DataCollectorSubmissionMedia>().Delete(m => m.DataCollectorSubmissionFieldReferenceID == responseToDelete.DataCollectorSubmissionFieldReferenceID);
                        }
                        tran.Table<DataCollectorSubmissionField>().Delete(f => f.SectionInstanceID == sectionInstanceId && f.DataCollectorSubmissionLocalReferenceID == dataCollectorLocalReferenceId);

                        //Set one-to-many section orphaned instance as orphaned
                        var existingSection = tran.Table<DataCollectorSubmissionRepeatedSection>().FirstOrDefault(r => r.DataCollectorSubmissionSectionInstanceID == sectionInstanceId && r.DataCollectorSubmissionLocalReferenceID == dataCollectorLocalReferenceId);
                        // The section row is kept and flagged as orphaned rather than deleted. An
                        // empty ID array changes nothing.
                        if (existingSection != null)
                        {
                            existingSection.IsOrphanedOneToManySection = true;
                            tran.Update(existingSection);
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        public async Task AddResponsesToSubmissionAsync(IEnumerable<DataCollectorSubmissionField> responses, IEnumerable<DataCollectorSubmissionMedia> responseMedia)
        {
            var methodName = nameof(AddResponsesToSubmissionAsync);
            await AcquireSemaphore(methodName);
            try
            {
                await database.RunInTransactionAsync(tran =>
                {
                    // Deleting each row by its primary key and then inserting acts as an upsert. A
                    // key with no existing row makes the delete a no-op.
                    foreach (var r in responses)
                        tran.Delete<DataCollectorSubmissionField>(r.UniqueKey);
                    tran.InsertAll(responses, true);
                    foreach (var r in responseMedia)
                        tran.Delete<DataCollectorSubmissionMedia>(r.UniqueKey);
                    tran.InsertAll(responseMedia, true);
                });
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        public async Task UpdateChildSubmissionsAfterParentSubmittedAsync(Guid parentSubmissionStaticReferenceId)
        {
            var methodName = nameof(UpdateChildSubmissionsAfterParentSubmittedAsync);
            await AcquireSemaphore(methodName);
            try
            {
                // In SQLite, LIKE ignores ASCII letter case, and a Guid string holds no wildcard
                // characters, so this acts as a case-insensitive equality.
                await database.ExecuteAsync(@$"UPDATE DataCollectorSubmission                
                SET IsParentAppSubmitted = 1
                WHERE LinkedAppParentSubmissionStaticReferenceId LIKE ?",
                parentSubmissionStaticReferenceId);
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        public async Task UpdateDataCollectorSubmissionAsync(string dataCollectorSubmissionLocalReferenceID, IEnumerable<DataCollectorSubmissionRepeatedSection> repeatedSections, IEnumerable<DataCollectorSubmissionField> fields, IEnumerable<DataCollectorSubmissionMedia> media)
        {
            var methodName = nameof(UpdateDataCollectorSubmissionAsync);
            await AcquireSemaphore(methodName);
            try
            {
                await database.RunInTransactionAsync(tran =>
                {
                    // Each child table is cleared for the submission before its new rows are
                    // inserted, all in one transaction. Empty collections therefore leave the
                    // submission with no children of that kind, and a failure keeps the old rows.
                    tran.Table<DataCollectorSubmissionRepeatedSection>().Delete(f => f.DataCollectorSubmissionLocalReferenceID == dataCollectorSubmissionLocalReferenceID);
                    tran.InsertAll(repeatedSections, true);

                    //fields
                    tran.Table<DataCollectorSubmissionField>().Delete(f => f.DataCollectorSubmissionLocalReferenceID == dataCollectorSubmissionLocalReferenceID);
                    tran.InsertAll(fields, true);

                    //media
                    tran.Table<DataCollectorSubmissionMedia>().Delete(f => f.DataCollectorSubmissionLocalReferenceID == dataCollectorSubmissionLocalReferenceID);
                    tran.InsertAll(media, true);
                });
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        /// <summary>
        /// Get the next unused negative ID for a new Data Collector submission
        /// </summary>
        /// <returns>Next DataCollectorSubmissionID</returns>
        static int GetNewDataCollectorSubmissionID(SQLiteConnection tran)
        {
            int newID;
            // Local-only submissions use negative IDs counting down. Example: existing IDs -1 and
            // -4 give -5. With no negative rows, MIN returns one row whose NULL maps to 0, so the
            // result is 0 - 1 = -1. Gaps are never reused.
            var possibleSubmissionIds = tran.Query<DataCollectorSubmission>("SELECT MIN(DataCollectorSubmissionID) AS DataCollectorSubmissionID FROM DataCollectorSubmission WHERE DataCollectorSubmissionID<0");
            newID = -1;
            if (possibleSubmissionIds is not null && possibleSubmissionIds.Any())
            {
                newID = possibleSubmissionIds.First().DataCollectorSubmissionID - 1;
            }
            return newID;
        }

        public async Task<IEnumerable<DataCollectorSubmission>> GetUnsyncedDataCollectorSubmissionsAsync()
        {
            var methodName = nameof(GetUnsyncedDataCollectorSubmissionsAsync);
            await AcquireSemaphore(methodName);
            try
            {
                //dont return anything if it cant be edited anymore, this is caught in the next sync function and set to a syncstatus of synced
                return await database.QueryAsync<DataCollectorSubmission>(
                @"SELECT s.*
                FROM DataCollectorSubmission s
                INNER JOIN DataCollector d ON s.DataCollectorID = d.DataCollectorID
                WHERE s.Status = ?
                AND (s.IsLinkedAppChild = 0 OR s.IsParentAppSubmitted = 1)
                ORDER BY s.ClientCreatedTimeStamp",
                (int)SubmissionStatusType.Pending
                );
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
                return new List<DataCollectorSubmission>();
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        public async Task<DataCollectorSubmission> GetUnsyncedDataCollectorSubmissionAsync(int dataCollectorSubmissionID)
        {
            var methodName = nameof(GetUnsyncedDataCollectorSubmissionAsync);
            await AcquireSemaphore(methodName);
            try
            {
                //dont return anything if it cant be edited anymore, this is caught in the next sync function and set to a syncstatus of synced
                return (await database.QueryAsync<DataCollectorSubmission>(
                @"SELECT s.*
                FROM DataCollectorSubmission s
                INNER JOIN DataCollector d ON s.DataCollectorID = d.DataCollectorID
                WHERE s.Status = ?
                AND s.DataCollectorSubmissionID = ?
                ORDER BY s.ClientCreatedTimeStamp",
                (int)SubmissionStatusType.Pending, dataCollectorSubmissionID)).FirstOrDefault();
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
                return null;
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        public async Task<(IEnumerable<Models.Database.Extensions.DataCollectorSubmissionField>, IEnumerable<Models.Database.Extensions.DataCollectorSubmissionMedia>, IEnumerable<DataCollectorSubmissionRepeatedSection>)> GetSubmissionFieldsAndMediaAsync(int dataCollectorSubmissionId)
        {
            var methodName = nameof(GetSubmissionFieldsAndMediaAsync);
            await AcquireSemaphore(methodName);
            try
            {
                IEnumerable<Models.Database.Extensions.DataCollectorSubmissionField> fieldsResult = null;
                IEnumerable<Models.Database.Extensions.DataCollectorSubmissionMedia> mediaResult = null;
                IEnumerable<DataCollectorSubmissionRepeatedSection> repeatedSections = null;
                // All three reads run in one transaction, so fields, media and sections come from
                // the same state of the database.
                await database.RunInTransactionAsync(tran =>
                {
                    // NumberOfMedia and FirstMediaFileName count only non-deleted media.
                    // DeletedMedia joins the form media IDs of deleted media with ';', for example
                    // "a;b", and is NULL when there are none.
                    fieldsResult = tran.Query<Models.Database.Extensions.DataCollectorSubmissionField>(@"
                SELECT f.*,
                    (SELECT dcf.FieldType FROM DataCollectorField dcf WHERE dcf.DataCollectorFieldReferenceID = f.DataCollectorFieldReferenceID LIMIT 1) AS FieldType,
                    (SELECT COUNT(*) FROM DataCollectorSubmissionMedia m WHERE m.DataCollectorSubmissionFieldReferenceID = f.DataCollectorSubmissionFieldReferenceID AND m.IsDeleted = 0) AS NumberOfMedia,
                    (SELECT m.FileName FROM DataCollectorSubmissionMedia m WHERE m.DataCollectorSubmissionFieldReferenceID = f.DataCollectorSubmissionFieldReferenceID AND m.IsDeleted = 0 ORDER BY m.SortOrder, m.CreatedTimeStamp LIMIT 1) AS FirstMediaFileName,
                    (SELECT GROUP_CONCAT(m.FormMediaReferenceId, ';') FROM DataCollectorSubmissionMedia m WHERE m.DataCollectorSubmissionFieldReferenceID = f.DataCollectorSubmissionFieldReferenceID AND m.IsDeleted = 1 AND IFNULL(m.FormMediaReferenceId, '') <> '') AS DeletedMedia
                FROM DataCollectorSubmissionField f 
                INNER JOIN DataCollectorSubmission s ON s.DataCollectorSubmissionLocalReferenceID = f.DataCollectorSubmissionLocalReferenceID
                WHERE s.DataCollectorSubmissionID = ? AND s.Status = ?", dataCollectorSubmissionId, (int)SubmissionStatusType.Pending);
                    // Unlike the field counts, this media list has no IsDeleted filter, so deleted
                    // media rows are returned too.
                    mediaResult = tran.Query<Models.Database.Extensions.DataCollectorSubmissionMedia>(@"
                SELECT m.*, f.DataCollectorFieldReferenceID, f.SectionInstanceID, s.DataCollectorSubmissionReferenceID, f.IsOneToManySectionResponse, s.DataCollectorSubmissionID
                FROM DataCollectorSubmissionMedia m
                INNER JOIN DataCollectorSubmissionField f ON m.DataCollectorSubmissionFieldReferenceID = f.DataCollectorSubmissionFieldReferenceID
                INNER JOIN DataCollectorSubmission s ON s.DataCollectorSubmissionLocalReferenceID = f.DataCollectorSubmissionLocalReferenceID
                WHERE s.DataCollectorSubmissionID = ? AND s.Status = ?
                ORDER BY m.UploadedTimeStamp DESC", dataCollectorSubmissionId, (int)SubmissionStatusType.Pending);
                    repeatedSections = tran.Query<DataCollectorSubmissionRepeatedSection>(@"
                SELECT r.*
                FROM DataCollectorSubmissionRepeatedSection r
                INNER JOIN DataCollectorSubmission s ON s.DataCollectorSubmissionLocalReferenceID = r.DataCollectorSubmissionLocalReferenceID
                WHERE s.DataCollectorSubmissionID = ? AND s.Status = ?
                ORDER BY r.SectionDataCollectorImageID, r.RepeatIndex", dataCollectorSubmissionId, (int)SubmissionStatusType.Pending);
                });
                return (fieldsResult, mediaResult, repeatedSections);
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
                return (new List<Models.Database.Extensions.DataCollectorSubmissionField>(), new List<Models.Database.Extensions.DataCollectorSubmissionMedia>(), new List<DataCollectorSubmissionRepeatedSection>());
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        public async Task<IEnumerable<Models.Database.Extensions.DataCollectorSubmissionMedia>> GetUnsyncedDataCollectorSubmissionMediaAsync()
        {
            var methodName = nameof(GetUnsyncedDataCollectorSubmissionMediaAsync);
            await AcquireSemaphore(methodName);
            try
            {
                //Delete marked items not yet uploaded (or is bad) ex. Camera crash, timeout
                await database.Table<DataCollectorSubmissionMedia>().DeleteAsync(m => m.IsDeleted == true && (m.UploadedTimeStamp == null || m.Url == ""));

                // Only non-deleted pending media of submissions already in Submitted status is
                // returned, newest client upload first.
                return await database.QueryAsync<Models.Database.Extensions.DataCollectorSubmissionMedia>(@"
                SELECT m.*, f.DataCollectorFieldReferenceID, f.SectionInstanceID, s.DataCollectorSubmissionReferenceID, s.IsOneToManySubmission, s.DataCollectorSubmissionID
                FROM DataCollectorSubmissionMedia m
                INNER JOIN DataCollectorSubmissionField f ON m.DataCollectorSubmissionFieldReferenceID = f.DataCollectorSubmissionFieldReferenceID
                INNER JOIN DataCollectorSubmission s ON s.DataCollectorSubmissionLocalReferenceID = f.DataCollectorSubmissionLocalReferenceID
                WHERE m.IsDeleted = 0 AND m.SyncStatus = ? AND s.Status = ?
                ORDER BY s.ClientUploadedTimeStamp DESC", (int)SyncStatusType.Pending, (int)SubmissionStatusType.Submitted);
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
                return new List<Models.Database.Extensions.DataCollectorSubmissionMedia>();
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        public async Task<int> ConfirmSyncPendingDataCollectorSubmissionAsync(string clientDataCollectorSubmissionReferenceID, string serverDataCollectorSubmissionReferenceID, int dataCollectorSubmissionId)
        {
            var methodName = nameof(ConfirmSyncPendingDataCollectorSubmissionAsync);
            await AcquireSemaphore(methodName);
            try
            {
                var combinedSyncStatus = 0;
                //Responses were submitted successfully in API as a full upload, hence set the availability of download to false immediately
                await database.RunInTransactionAsync(tran =>
                {
                    //Update submission, fields, media referencing the old client-side reference ID with new server-side-generated reference ID
                    tran.Execute(
                        @"UPDATE DataCollectorSubmission SET 
                        DataCollectorSubmissionReferenceID = ?,
                        SyncStatus = ?
                        WHERE DataCollectorSubmissionReferenceID = ?",
                        serverDataCollectorSubmissionReferenceID,
                        (int)SyncStatusType.Synced,
                        clientDataCollectorSubmissionReferenceID);

                    tran.Execute(
                        @"UPDATE DataCollectorSubmissionField SET 
                        DataCollectorSubmissionReferenceID = ?,
                        SyncStatus = ?
                        WHERE DataCollectorSubmissionReferenceID = ?",
                        serverDataCollectorSubmissionReferenceID,
                        (int)SyncStatusType.Synced,
                        clientDataCollectorSubmissionReferenceID);

                    // Media has no submission reference column, so it is matched through its
                    // fields, which by now carry the server reference ID.
                    tran.Execute(
                        @"UPDATE DataCollectorSubmissionMedia SET 
                        SyncStatus = ?
                        WHERE DataCollectorSubmissionFieldReferenceID IN 
                        (SELECT DataCollectorSubmissionFieldReferenceID FROM DataCollectorSubmissionField WHERE DataCollectorSubmissionReferenceID = ?)",
                        (int)SyncStatusType.Synced,
                        serverDataCollectorSubmissionReferenceID);

                    //Flag that the submission itself is fully synced now
                    tran.Execute(
                        @"UPDATE DataCollectorSubmission SET 
                        SyncStatus = ? WHERE DataCollectorSubmissionReferenceID = ?",
                        (int)SyncStatusType.Synced,
                        serverDataCollectorSubmissionReferenceID);

                    //Combined status is Synced if Submission, Fields and Media are fully Synced, else still Pending
                    var unsyncedCount = tran.ExecuteScalar<int>(
                        @"SELECT COUNT(*) FROM DataCollectorSubmissionField
                        WHERE DataCollectorSubmissionReferenceID = ? AND SyncStatus <> ?",
                        serverDataCollectorSubmissionReferenceID,
                        (int)SyncStatusType.Synced);

                    var syncStatus = (unsyncedCount == 0 ? SyncStatusType.Synced : SyncStatusType.Pending);

                    //Update submission SyncStatus and set Combined
                    //Combined status will be returned to UI (relevant flag for Race conditions with local SyncStatus of 1)
                    var combined = syncStatus == SyncStatusType.Synced ? (int)SubmissionStatusType.Submitted : (int)SubmissionStatusType.Pending;
                    tran.Execute(
                        @"UPDATE DataCollectorSubmission SET 
                        SyncStatus=?,CombinedSubmissionAndMediaStatus=?,Status=?
                        WHERE DataCollectorSubmissionReferenceID=?",
                        (int)syncStatus,
                        combined,
                        combined,
                        serverDataCollectorSubmissionReferenceID);

                    //Return to container
                    combinedSyncStatus = combined;
                });
                return combinedSyncStatus;
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
                // When the transaction fails, nothing is committed and 0 is returned in place of a
                // combined status.
                return 0;
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        #endregion
    }
}
