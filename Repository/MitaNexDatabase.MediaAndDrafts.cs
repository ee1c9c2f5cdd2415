/*
 * Reads and updates the local SQLite store for submitted data-collector entries, their media
 * files, draft entries and cascading global-data options. Every method follows one pattern: await
 * AcquireSemaphore with its own name, do the work, and call ReleaseSemaphore in finally so the
 * release still runs when the work throws. Multi-step changes run inside RunInTransactionAsync, so
 * a failure part way rolls back all of that method's writes. Exceptions are logged and swallowed,
 * and the caller gets a fallback value (0, false, null or an empty list) that looks the same as a
 * genuine "nothing found" result. Media confirmation and the submission status methods share two
 * integer columns, Status and CombinedSubmissionAndMediaStatus, which always take values from
 * Enum.SyncStatus.
 */
using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Interfaces;
using MitaNex.Mobile.Models.Database;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Enum = MitaNex.Mobile.Enums;

namespace MitaNex.Mobile.Repository
{
    public partial class MitaNexDatabase : IDatabase, IDisposable
    {
        #region data collector media upload
        /// <summary>
        /// Records a finished file upload for one media row and, once no sibling media is
        /// outstanding, marks the parent submission as fully synced. The return value is the
        /// parent's DataCollectorID only when that roll-up happened. It is 0 in every other case:
        /// the media key is not found, other media are still pending, the submission row is
        /// missing, or an error occurred.
        /// </summary>
        public async Task<int> ConfirmSyncPendingDataCollectorSubmissionMediaAsync(string uniqueKey, string formMediaReferenceId, DateTime uploadedTimeStamp, string url)
        {
            var methodName = "ConfirmSyncPendingDataCollectorSubmissionMediaAsync";
            await AcquireSemaphore(methodName);
            try
            {
                var dataCollectorID = 0;

                await database.RunInTransactionAsync(tran =>
                {
                    // Find looks up the row by primary key and returns null when it is absent, so
                    // an unknown key does nothing and the method returns 0.
                    var media = tran.Find<DataCollectorSubmissionMedia>(uniqueKey);
                    if (media != null)
                    {
                        // Both the file status and the metadata status are set to AllGood, so this
                        // row stops counting as outstanding in the sibling check below.
                        media.FormMediaReferenceId = formMediaReferenceId;
                        media.UploadedTimeStamp = uploadedTimeStamp;
                        media.Url = url;
                        media.SyncStatus = (int)Enum.SyncStatus.AllGood;
                        media.MetadataUpdateSyncStatus = (int)Enum.SyncStatus.AllGood;
                        tran.Update(media);

                        // The flag is true when no non-deleted media of the same submission is
                        // still Yellow on either status. The row updated above is already AllGood
                        // inside this transaction. Example: a submission has three media, this
                        // call confirms the second, and the third is still Yellow, so the count is
                        // 1, the flag is false, and 0 is returned.
                        var pending = tran.Table<DataCollectorSubmissionMedia>().Where(m => m.DataCollectorSubmissionLocalReferenceID == media.DataCollectorSubmissionLocalReferenceID
                            && (m.SyncStatus == (int)Enum.SyncStatus.Yellow || m.MetadataUpdateSyncStatus == (int)Enum.SyncStatus.Yellow) && !m.IsDeleted).Count() == 0;
                        if (pending)
                        {
                            // The submission is matched by its local reference ID, the same key
                            // the media rows carry, so this works before the submission has a
                            // server ID.
                            var subm = tran.Table<DataCollectorSubmission>().Where(s => s.DataCollectorSubmissionLocalReferenceID == media.DataCollectorSubmissionLocalReferenceID).FirstOrDefault();
                            if (subm != null)
                            {
                                dataCollectorID = subm.DataCollectorID;
                                // Only the combined status is raised. The submission's own Status
                                // column is left as it was.
                                subm.CombinedSubmissionAndMediaStatus = (int)Enum.SyncStatus.AllGood;
                                tran.Update(subm);
                            }
                        }
                    }
                });

                return dataCollectorID;
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
                return 0;
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        /// <summary>
        /// Handles the same roll-up as the upload confirmation, but only clears the metadata
        /// status. If this row's file SyncStatus is still Yellow, the row itself keeps the sibling
        /// count above zero, so the submission is not rolled up and 0 is returned.
        /// </summary>
        public async Task<int> ConfirmSyncPendingDataCollectorSubmissionMediaUpdateAsync(string uniqueKey)
        {
            var methodName = "ConfirmSyncPendingDataCollectorSubmissionMediaUpdateAsync";
            await AcquireSemaphore(methodName);
            try
            {
                var dataCollectorID = 0;

                await database.RunInTransactionAsync(tran =>
                {
                    var media = tran.Find<DataCollectorSubmissionMedia>(uniqueKey);
                    if (media != null)
                    {
                        media.MetadataUpdateSyncStatus = (int)Enum.SyncStatus.AllGood;
                        tran.Update(media);

                        var pending = tran.Table<DataCollectorSubmissionMedia>().Where(m => m.DataCollectorSubmissionLocalReferenceID == media.DataCollectorSubmissionLocalReferenceID
                            && (m.SyncStatus == (int)Enum.SyncStatus.Yellow || m.MetadataUpdateSyncStatus == (int)Enum.SyncStatus.Yellow) && !m.IsDeleted).Count() == 0;
                        if (pending)
                        {
                            var subm = tran.Table<DataCollectorSubmission>().Where(s => s.DataCollectorSubmissionLocalReferenceID == media.DataCollectorSubmissionLocalReferenceID).FirstOrDefault();
                            if (subm != null)
                            {
                                dataCollectorID = subm.DataCollectorID;
                                subm.CombinedSubmissionAndMediaStatus = (int)Enum.SyncStatus.AllGood;
                                tran.Update(subm);
                            }
                        }
                    }
                });

                return dataCollectorID;
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
                return 0;
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        /// <summary>
        /// Lists media rows that have a URL but no local file name, which is the set
        /// UpdateMediaFileNameAsync shrinks as it fills in FileName. The URL test treats both null
        /// and an empty string as absent.
        /// </summary>
        public async Task<List<DataCollectorSubmissionMedia>> GetUnsyncedMediaAsync()
        {
            var methodName = "GetUnsyncedMediaAsync";
            await AcquireSemaphore(methodName);
            try
            {
                return await database.Table<DataCollectorSubmissionMedia>().Where(m => m.FileName == null && m.Url != null && m.Url != "").ToListAsync();
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
            return new List<DataCollectorSubmissionMedia>();
        }

        /// <summary>
        /// Lists media whose file is synced (SyncStatus AllGood) but whose metadata change is still
        /// pending (Yellow), on submissions whose Status is AllGood. Each row is joined with its
        /// field and submission columns. The inner joins drop any media that has no matching field
        /// row or field-to-submission link. Results are newest client upload first.
        /// </summary>
        public async Task<List<Models.Database.Extensions.DataCollectorSubmissionMedia>> GetUnsyncedMediaUpdatesAsync(int? dataCollectorSubmissionId)
        {
            var methodName = "GetUnsyncedMediaUpdatesAsync";
            await AcquireSemaphore(methodName);
            try
            {
                // With a value, the same query is narrowed to one server-side
                // DataCollectorSubmissionID. With null, matching media from every submission are
                // returned.
                if (dataCollectorSubmissionId.HasValue)
                {
                    return await database.QueryAsync<Models.Database.Extensions.DataCollectorSubmissionMedia>(@"
                        SELECT m.*, f.DataCollectorFieldReferenceID, f.SectionInstanceID, s.DataCollectorSubmissionReferenceID, s.IsOneToManySubmission, s.DataCollectorSubmissionID
                        FROM DataCollectorSubmissionMedia m
                        INNER JOIN DataCollectorSubmissionField f ON m.DataCollectorSubmissionFieldReferenceID = f.DataCollectorSubmissionFieldReferenceID
                        INNER JOIN DataCollectorSubmission s ON s.DataCollectorSubmissionLocalReferenceID = f.DataCollectorSubmissionLocalReferenceID
                        WHERE m.IsDeleted = 0 AND s.DataCollectorSubmissionID = ? AND m.MetadataUpdateSyncStatus = ? AND m.SyncStatus = ? AND s.Status = ?
                        ORDER BY s.ClientUploadedTimeStamp DESC", dataCollectorSubmissionId.Value, (int)Enum.SyncStatus.Yellow, (int)Enum.SyncStatus.AllGood, (int)Enum.SyncStatus.AllGood);
                }

                return await database.QueryAsync<Models.Database.Extensions.DataCollectorSubmissionMedia>(@"
                        SELECT m.*, f.DataCollectorFieldReferenceID, f.SectionInstanceID, s.DataCollectorSubmissionReferenceID, s.IsOneToManySubmission, s.DataCollectorSubmissionID
                        FROM DataCollectorSubmissionMedia m
                        INNER JOIN DataCollectorSubmissionField f ON m.DataCollectorSubmissionFieldReferenceID = f.DataCollectorSubmissionFieldReferenceID
                        INNER JOIN DataCollectorSubmission s ON s.DataCollectorSubmissionLocalReferenceID = f.DataCollectorSubmissionLocalReferenceID
                        WHERE m.IsDeleted = 0 AND m.MetadataUpdateSyncStatus = ? AND m.SyncStatus = ? AND s.Status = ?
                        ORDER BY s.ClientUploadedTimeStamp DESC", (int)Enum.SyncStatus.Yellow, (int)Enum.SyncStatus.AllGood, (int)Enum.SyncStatus.AllGood);
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
            return new List<Models.Database.Extensions.DataCollectorSubmissionMedia>();
        }

        /// <summary>
        /// Stores the local file name for a media row whose primary key is built as
        /// "{formSubmissionReferenceID}_{mediaReferenceID}". For example, "S1" and "M7" give the
        /// key "S1_M7".
        /// </summary>
        public async Task UpdateMediaFileNameAsync(string formSubmissionReferenceID, string mediaReferenceID, string filename)
        {
            var methodName = "UpdateMediaFileNameAsync";
            await AcquireSemaphore(methodName);
            try
            {
                await database.RunInTransactionAsync(tran =>
                {
                    var id = $"{formSubmissionReferenceID}_{mediaReferenceID}";
                    // Get, unlike Find, throws when no row has that key. The exception is caught
                    // below and logged, so a missing row leaves the database unchanged.
                    var media = tran.Get<DataCollectorSubmissionMedia>(id);
                    media.FileName = filename;
                    tran.Update(media);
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
        #endregion

        #region submissions
        /// <summary>
        /// Flags a submission for deletion by its reference ID. Status and the combined status are
        /// both set, and no rows are removed. If no row matches, the update affects nothing and no
        /// error is raised.
        /// </summary>
        public async Task MarkSubmissionDeleted(string dataCollectorSubmissionReferenceID)
        {
            var methodName = "MarkSubmissionDeleted";
            await AcquireSemaphore(methodName);
            try
            {
                await database.ExecuteAsync("UPDATE DataCollectorSubmission SET Status = ?, CombinedSubmissionAndMediaStatus = ? WHERE DataCollectorSubmissionReferenceID = ?",
                    (int)Enum.SyncStatus.MarkedForDeletion, (int)Enum.SyncStatus.MarkedForDeletion, dataCollectorSubmissionReferenceID);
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
        /// Same deletion flag as the string overload, but matched on the integer
        /// DataCollectorSubmissionID column.
        /// </summary>
        public async Task MarkSubmissionDeleted(int dataCollectorSubmissionID)
        {
            var methodName = "MarkSubmissionDeleted";
            await AcquireSemaphore(methodName);
            try
            {
                await database.ExecuteAsync("UPDATE DataCollectorSubmission SET Status = ?, CombinedSubmissionAndMediaStatus = ? WHERE DataCollectorSubmissionID = ?",
                    (int)Enum.SyncStatus.MarkedForDeletion, (int)Enum.SyncStatus.MarkedForDeletion, dataCollectorSubmissionID);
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
        /// Puts a submission back to Yellow on both status columns. The media rows' own statuses
        /// are not touched.
        /// </summary>
        public async Task MarkSubmissionPendingSync(int dataCollectorSubmissionID)
        {
            var methodName = "MarkSubmissionPendingSync";
            await AcquireSemaphore(methodName);
            try
            {
                await database.ExecuteAsync("UPDATE DataCollectorSubmission SET Status = ?, CombinedSubmissionAndMediaStatus = ? WHERE DataCollectorSubmissionID = ?",
                    (int)Enum.SyncStatus.Yellow, (int)Enum.SyncStatus.Yellow, dataCollectorSubmissionID);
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
        /// Sets both status columns of the submission to NotComplete, matched by
        /// DataCollectorSubmissionID.
        /// </summary>
        public async Task MarkSubmissionNotComplete(int dataCollectorSubmissionID)
        {
            var methodName = "MarkSubmissionNotComplete";
            await AcquireSemaphore(methodName);
            try
            {
                await database.ExecuteAsync("UPDATE DataCollectorSubmission SET Status = ?, CombinedSubmissionAndMediaStatus = ? WHERE DataCollectorSubmissionID = ?",
                    (int)Enum.SyncStatus.NotComplete, (int)Enum.SyncStatus.NotComplete, dataCollectorSubmissionID);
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
        /// Copies revision and client-submitted time fields from an incoming submission onto the
        /// stored row with the same reference ID. It may then queue one assignment alert. Nothing
        /// happens when no stored row matches.
        /// </summary>
        public async Task UpdateSubmissionMetadata(DataCollectorSubmission submission)
        {
            var methodName = "UpdateSubmissionMetadata";
            await AcquireSemaphore(methodName);
            try
            {
                await database.RunInTransactionAsync(tran =>
                {
                    var existing = tran.Table<DataCollectorSubmission>().FirstOrDefault(s => s.DataCollectorSubmissionReferenceID == submission.DataCollectorSubmissionReferenceID);
                    if (existing != null)
                    {
                        // Only these three fields are copied. Every other column of the stored row
                        // keeps its local value.
                        existing.RevisionNumber = submission.RevisionNumber;
                        existing.ClientSubmittedTimeStamp = submission.ClientSubmittedTimeStamp;
                        existing.ClientSubmittedTimeZone = submission.ClientSubmittedTimeZone;
                        tran.Update(existing);

                        var newAlert = false;
                        // An alert is due when four things hold: the incoming AssignedByTimeStamp
                        // is set, it differs from the stored one (a stored null compares as
                        // default), it is later than AssignedToTimeStamp (a null AssignedTo
                        // compares as MinValue or default), and UploadStatus is not "FULL" in any
                        // letter case. Example: stored AssignedBy is null, incoming AssignedBy is
                        // 10:00, AssignedTo is 09:00 and UploadStatus is "partial", so an alert is
                        // due. UploadStatus must be non-null whenever the earlier tests pass.
                        // Otherwise ToUpper throws, and the whole transaction, including the field
                        // update above, rolls back.
                        if (submission.AssignedByTimeStamp != null
                            && submission.AssignedByTimeStamp.Value != (existing.AssignedByTimeStamp.HasValue ? existing.AssignedByTimeStamp.Value : default(DateTimeOffset))
                            && submission.AssignedByTimeStamp.Value > (submission.AssignedToTimeStamp.HasValue ? submission.AssignedToTimeStamp.Value : DateTimeOffset.MinValue)
                            && (submission.AssignedByTimeStamp.HasValue ? submission.AssignedByTimeStamp.Value : default(DateTimeOffset)) > (submission.AssignedToTimeStamp.HasValue ? submission.AssignedToTimeStamp.Value : default(DateTimeOffset))
                            && submission.UploadStatus.ToUpper() != "FULL")
                        {
                            newAlert = true;
                        }

                        if (newAlert)
                        {
                            // An unseen alert already queued for the same collector and submission
                            // suppresses a new one, so repeated syncs before the user sees the
                            // alert add no duplicates. Both IDs come from the incoming object, not
                            // the stored row.
                            var unseen = tran.Table<DataCollectorSubmissionAssignmentAlert>().Any(a => a.DataCollectorId == submission.DataCollectorID
                                && a.SubmissionId == submission.DataCollectorSubmissionID && !a.UserAlerted);

                            if (!unseen)
                            {
                                // The alert gets a fresh GUID key. AssignedByTimeStamp.Value is
                                // safe here because the first condition above required it to be
                                // non-null.
                                var alert = new DataCollectorSubmissionAssignmentAlert
                                {
                                    UniqueKey = Guid.NewGuid().ToString(),
                                    DataCollectorId = submission.DataCollectorID,
                                    ReceivedFrom = submission.AssignedByName,
                                    AssignedDateTime = submission.AssignedByTimeStamp.Value,
                                    UserAlerted = false,
                                    SubmissionId = submission.DataCollectorSubmissionID
                                };
                                tran.Insert(alert);
                            }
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

        /// <summary>
        /// Finds the submission by local reference ID and sets both status columns to Red,
        /// recording that it was edited after being submitted. An unknown ID does nothing.
        /// </summary>
        public async Task UpdateOrangeCloudToRed(string localReferenceId)
        {
            var methodName = "UpdateOrangeCloudToRed";
            await AcquireSemaphore(methodName);
            try
            {
                await database.RunInTransactionAsync(tran =>
                {
                    var existing = tran.Table<DataCollectorSubmission>().FirstOrDefault(s => s.DataCollectorSubmissionLocalReferenceID == localReferenceId);
                    if (existing != null)
                    {
                        existing.Status = (int)Enum.SyncStatus.Red;
                        existing.CombinedSubmissionAndMediaStatus = (int)Enum.SyncStatus.Red;
                        existing.HasEditAfterSubmit = true;
                        tran.Update(existing);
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
        #endregion

        /// <summary>
        /// Returns the non-null stored values of one submission's fields whose field definition has
        /// FieldType 16, matched through the field reference ID. Only SubmissionValue is selected,
        /// so the mapped field objects carry just that column before it is projected out. On error
        /// the result is an empty list.
        /// </summary>
        public async Task<List<string>> GetTimerFieldValuesForSubmission(string localReferenceId)
        {
            var methodName = "GetTimerFieldValuesForSubmission";
            await AcquireSemaphore(methodName);
            try
            {
                var query = @"SELECT sf.SubmissionValue
                        FROM DataCollectorSubmissionField sf
                        INNER JOIN DataCollectorField f ON sf.DataCollectorFieldReferenceID = f.DataCollectorFieldReferenceID
                        WHERE f.FieldType = 16 AND sf.SubmissionValue IS NOT NULL AND sf.DataCollectorSubmissionLocalReferenceID = ?";

                var fields = await database.QueryAsync<DataCollectorSubmissionField>(query, localReferenceId);
                var timers = fields.Select(f => f.SubmissionValue);
                return timers.ToList();
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
                return new List<string>();
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        /// <summary>
        /// Reports whether a file name is already used by any submitted or draft media row.
        /// </summary>
        public async Task<bool> HasMediaFilenameAsync(string filename, string parentFolder)
        {
            var methodName = "HasMediaFilenameAsync";
            // The result starts as true, so when the query throws, the caller is told the name is
            // in use.
            var hasMedia = true;
            await AcquireSemaphore(methodName);
            try
            {
                await database.RunInTransactionAsync(tran =>
                {
                    hasMedia = tran.Table<DataCollectorSubmissionMedia>().Where(m => m.FileName == filename).Count() > 0;
                    // The draft table is searched only when the submitted-media table has no
                    // match.
                    if (!hasMedia)
                        hasMedia = tran.Table<DraftDataCollectorSubmissionMedia>().Where(m => m.FileName == filename).Count() > 0;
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
            return hasMedia;
        }

        /// <summary>
        /// Finds the PdfUrl of the last option in a path of cascading options by chaining
        /// self-joins from the last reference ID back to the first. Example with [A, B, C]: C is
        /// aliased co2, B is co1 and A is co0. The joins are co2.ParentOptionId =
        /// co1.GlobalDataFieldCascadingOptionId and co1.ParentOptionId =
        /// co0.GlobalDataFieldCascadingOptionId. The WHERE clause requires co2, co1 and co0 to have
        /// reference IDs C, B and A. This returns co2.PdfUrl only if A is B's parent and B is C's
        /// parent.
        /// </summary>
        public async Task<string> GetCascadingGlobalDataOptionPdfUrlAsync(List<Guid> referenceIds)
        {
            var methodName = "GetCascadingGlobalDataOptionPdfUrlAsync";
            await AcquireSemaphore(methodName);
            try
            {
                // A null or empty list skips the query and the method returns null, which is also
                // the result when no chain matches.
                if (referenceIds?.Any() == true)
                {
                    var finalOptionIndex = referenceIds.Count - 1;

                    // The GUIDs are written into the SQL text in their default hyphenated string
                    // form and compared with the OptionReferenceId column as strings.
                    var whereClauses = @$"WHERE co{finalOptionIndex}.OptionReferenceId = '{referenceIds[finalOptionIndex]}'";

                    var joinClauses = @$"SELECT co{finalOptionIndex}.PdfUrl
                                FROM GlobalDataFieldCascadingOption AS co{finalOptionIndex}";
                    // The loop walks downward from the second-to-last index, so a single-item list
                    // adds no joins and just looks up that one option.
                    for (var i = finalOptionIndex - 1; i >= 0; i--)
                    {
                        // Enhance JOIN statements
                        joinClauses += @$"
                                JOIN GlobalDataFieldCascadingOption AS co{i}
	                            ON co{i + 1}.ParentOptionId = co{i}.GlobalDataFieldCascadingOptionId";

                        // Enhance WHERE clause
                        whereClauses += @$"
                                AND co{i}.OptionReferenceId = '{referenceIds[i]}'";
                    }

                    return (await database.QueryScalarsAsync<string>(joinClauses + " " + whereClauses)).FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }

            return null;
        }

        /// <summary>
        /// Writes the HasSubmittedEntryToday flag for one data collector. Nothing changes if no row
        /// has that ID.
        /// </summary>
        public async Task SetDataCollectorHasSubmittedEntryToday(int dataCollectorID, bool value)
        {
            var methodName = "SetDataCollectorHasSubmittedEntryToday";
            await AcquireSemaphore(methodName);
            try
            {
                await database.ExecuteAsync("UPDATE DataCollector SET HasSubmittedEntryToday = ? WHERE DataCollectorID = ?", value, dataCollectorID);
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
        /// Reads the same flag. A missing collector row, a null result or an error all give false.
        /// </summary>
        public async Task<bool> HasDataCollectorSubmittedEntryToday(int dataCollectorID)
        {
            var methodName = "HasDataCollectorSubmittedEntryToday";
            await AcquireSemaphore(methodName);
            try
            {
                var result = await database.Table<DataCollector>().Where(s => s.DataCollectorID == dataCollectorID).FirstOrDefaultAsync();
                return result?.HasSubmittedEntryToday ?? false;
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
            return false;
        }

        /// <summary>
        /// Is true when the draft table has at least one row of any kind.
        /// </summary>
        public async Task<bool> HasDraftSubmission()
        {
            var methodName = "HasDraftSubmission";
            await AcquireSemaphore(methodName);
            try
            {
                return (await database.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM DraftDataCollectorSubmission")) > 0;
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
            return false;
        }

        /// <summary>
        /// Counts drafts that carry the given static reference ID and reports whether there is at
        /// least one.
        /// </summary>
        public async Task<bool> HasDraftSubmissionByStaticReferenceIdAsync(Guid staticReferenceId)
        {
            var methodName = "HasDraftSubmissionByStaticReferenceIdAsync";
            await AcquireSemaphore(methodName);
            try
            {
                var count = await database.Table<DraftDataCollectorSubmission>().
                    CountAsync(d => d.FormSubmissionStaticReferenceId == staticReferenceId);

                return count > 0;
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
            return false;
        }

        /// <summary>
        /// Removes draft data inside one transaction, so either all of the listed tables are
        /// cleared or none are. A null or empty local reference ID deletes every draft row in all
        /// four draft tables. Any other value deletes only the rows of that draft.
        /// </summary>
        public async Task DeleteDraftSubmissionAsync(string dataCollectorSubmissionLocalReferenceID)
        {
            var methodName = "DeleteDraftSubmissionAsync";
            await AcquireSemaphore(methodName);
            try
            {
                await database.RunInTransactionAsync(tran =>
                {
                    if (string.IsNullOrEmpty(dataCollectorSubmissionLocalReferenceID))
                    {
                        // Child tables are cleared before the parent draft table, and both
                        // branches use the same order.
                        tran.DeleteAll<DraftDataCollectorSubmissionRepeatedSection>();
                        tran.DeleteAll<DraftDataCollectorSubmissionMedia>();
                        tran.DeleteAll<DraftDataCollectorSubmissionField>();
                        tran.DeleteAll<DraftDataCollectorSubmission>();
                    }
                    else
                    {
                        tran.Table<DraftDataCollectorSubmissionRepeatedSection>().Where(f => f.DataCollectorSubmissionLocalReferenceID == dataCollectorSubmissionLocalReferenceID).Delete();
                        tran.Table<DraftDataCollectorSubmissionMedia>().Where(f => f.DataCollectorSubmissionLocalReferenceID == dataCollectorSubmissionLocalReferenceID).Delete();
                        tran.Table<DraftDataCollectorSubmissionField>().Where(f => f.DataCollectorSubmissionLocalReferenceID == dataCollectorSubmissionLocalReferenceID).Delete();
                        tran.Table<DraftDataCollectorSubmission>().Where(f => f.DataCollectorSubmissionLocalReferenceID == dataCollectorSubmissionLocalReferenceID).Delete();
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

        /// <summary>
        /// Loads every draft and converts each row through the DataCollectorSubmission constructor
        /// that takes a draft, so callers handle drafts with the submitted-entry type. On error the
        /// result is an empty list.
        /// </summary>
        public async Task<List<DataCollectorSubmission>> GetDraftDataCollectorSubmissionAsync()
        {
            var methodName = "GetDraftDataCollectorSubmissionAsync";
            await AcquireSemaphore(methodName);
            try
            {
                return (await database.Table<DraftDataCollectorSubmission>().ToListAsync()).Select(s => new DataCollectorSubmission(s)).ToList();
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
            return new List<DataCollectorSubmission>();
        }

        /// <summary>
        /// Loads the repeated sections of one draft by local reference ID and converts each to the
        /// submitted section type. An unknown ID or an error gives an empty list.
        /// </summary>
        public async Task<List<DataCollectorSubmissionRepeatedSection>> GetDraftDataCollectorSubmissionRepeatedSectionsAsync(string dataCollectorSubmissionLocalReferenceID)
        {
            var methodName = "GetDraftDataCollectorSubmissionRepeatedSectionsAsync";
            await AcquireSemaphore(methodName);
            try
            {
                return (await database.Table<DraftDataCollectorSubmissionRepeatedSection>().Where(f => f.DataCollectorSubmissionLocalReferenceID == dataCollectorSubmissionLocalReferenceID).ToListAsync()).Select(s => new DataCollectorSubmissionRepeatedSection(s)).ToList();
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
            return new List<DataCollectorSubmissionRepeatedSection>();
        }
    }
}
