/*
 * Stored form submissions, their media and their branching rules are read and maintained in the
 * local SQLite store through the sqlite-net async connection held in `database`. Every method
 * first awaits `AcquireSemaphore` with its own name and calls `ReleaseSemaphore` in a `finally`
 * block, so the pair always brackets the database work even when a query throws. Every method also
 * catches any exception, logs it, and returns an empty list, null or zero instead of rethrowing,
 * so callers cannot tell a failure from an empty result. Deleting a submission happens in two
 * steps: hide and remove only set `IsDeletedInApp`, and `DeleteOldSubmissionAsync` later deletes
 * the hidden rows together with their media, field and repeated-section rows.
 */
using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Enums;
using MitaNex.Mobile.Interfaces;
using MitaNex.Mobile.Models.Database;
using MitaNex.Mobile.Models.Domain.Forms;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
using SQLite;
using System.Linq.Expressions;

namespace MitaNex.Mobile.Repository
{
    /// <summary>
    /// Database operations
    /// </summary>
    public partial class MitaNexDatabase : IDatabase, IDisposable
    {
        /// <summary>
        /// Loads every stored branching rule for one data collector and turns each row into a typed
        /// rule object; rows come back in table order, not sorted by `SortOrder`.
        /// </summary>
        public async Task<List<IBranchingRule>> GetDataCollectorBranchingRulesAsync(string dataCollectorReferenceID)
        {
            string methodName = nameof(GetDataCollectorBranchingRulesAsync);
            // Acquired before the `try`, so if acquiring throws, the `finally` release does not
            // run for this call.
            await AcquireSemaphore(methodName);

            try
            {
                var results = await database.Table<DataCollectorBranchingRule>()
                                  .Where(r => r.DataCollectorReferenceID == dataCollectorReferenceID)
                                  .ToListAsync();

                // The mapping runs in memory after `ToListAsync`, so the result has one element
                // per matching row, in the same order.
                return results.Select(r =>
                {
                    IBranchingRule rule = null;
                    // The first non-empty reference column picks the rule type, checked in the
                    // order sections, fields, options, published-in; a row with several filled
                    // columns becomes only the first matching type. Every rule copies the stored
                    // integer `OperatorType` straight into `RuleOperator` with no range check.
                    // Each list is built with a plain comma split and no trimming, so "a,b" gives
                    // ["a","b"] while "a, b" gives ["a"," b"].
                    if (!string.IsNullOrEmpty(r.SectionReferenceIDs))
                    {
                        // A row with `SectionReferenceIDs` "s1,s2" becomes a `SectionRule` whose
                        // `Sections` is ["s1","s2"].
                        rule = new SectionRule
                        {
                            FieldReferenceId = r.DataCollectorFieldReferenceID,
                            FieldValue = r.FieldValue,
                            Operator = (RuleOperator)r.OperatorType,
                            Sections = r.SectionReferenceIDs.Split(','),
                            SortOrder = r.SortOrder
                        };
                    }
                    else if (!string.IsNullOrEmpty(r.FieldReferenceIDs))
                    {
                        rule = new QuestionRule
                        {
                            FieldReferenceId = r.DataCollectorFieldReferenceID,
                            FieldValue = r.FieldValue,
                            Operator = (RuleOperator)r.OperatorType,
                            Fields = r.FieldReferenceIDs.Split(','),
                            SortOrder = r.SortOrder
                        };
                    }
                    else if (!string.IsNullOrEmpty(r.OptionReferenceIDs))
                    {
                        rule = new SetValueRule
                        {
                            FieldReferenceId = r.DataCollectorFieldReferenceID,
                            FieldValue = r.FieldValue,
                            Operator = (RuleOperator)r.OperatorType,
                            Options = r.OptionReferenceIDs.Split(','),
                            SortOrder = r.SortOrder
                        };
                    }
                    else if (!string.IsNullOrEmpty(r.PublishedInReferenceIDs))
                    {
                        rule = new PublishedInRule
                        {
                            FieldReferenceId = r.DataCollectorFieldReferenceID,
                            FieldValue = r.FieldValue,
                            Operator = (RuleOperator)r.OperatorType,
                            Fields = r.PublishedInReferenceIDs.Split(','),
                            SortOrder = r.SortOrder
                        };
                    }
                    // When all four reference columns are null or empty, `rule` stays null, so the
                    // returned list can contain null entries that callers must skip.
                    return rule;
                }).ToList();
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
                // A failed query looks the same as a data collector with no rules.
                return new List<IBranchingRule>();
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        /// <summary>
        /// Returns one lightweight row per distinct (DataCollectorID, DataCollectorSubmissionID)
        /// pair among submissions not hidden in the app.
        /// </summary>
        public async Task<List<DataCollectorSubmission>> GetExistingSubmissionIDsAsync()
        {
            string methodName = nameof(GetExistingSubmissionIDsAsync);
            await AcquireSemaphore(methodName);

            try
            {
                // The raw query selects only these two columns, so every other property of the
                // returned objects keeps its default value. Rows that share both IDs across
                // several revisions collapse to a single row because of DISTINCT.
                var existingDataCollectorSubmissions = await database.QueryAsync<DataCollectorSubmission>("SELECT DISTINCT DataCollectorID, DataCollectorSubmissionID " +
                               "FROM DataCollectorSubmission " +
                               "WHERE IsDeletedInApp = 0");
                return existingDataCollectorSubmissions;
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

        /// <summary>
        /// Lists the submissions of one data collector that the app should show, with the local
        /// reference ID filled in for each one.
        /// </summary>
        public async Task<List<DataCollectorSubmission>> GetDataCollectorSubmissionsForAppAsync(int dataCollectorId)
        {
            string methodName = nameof(GetDataCollectorSubmissionsForAppAsync);
            await AcquireSemaphore(methodName);

            try
            {
                await database.Table<DataCollectorSubmission>()
                    .Where(s => s.DataCollectorID == dataCollectorId && !s.IsDeletedInApp && (
                                !s.IsLinkedAppChild || s.IsParentAppSubmitted || s.Status == DataCollectorSubmissionStatus.Completed))
                    .OrderByDescending(s => s.Status)
                    .ThenByDescending(s => s.ClientModifiedTimeStamp).ToListAsync();

                // Hidden rows are excluded, and a linked-app child is shown only once its parent
                // is submitted or it is itself completed. Results are sorted by the numeric
                // `Status` value, highest first, and by newest `ClientModifiedTimeStamp` within
                // each status.
                var submissions = await database.Table<DataCollectorSubmission>()
                    .Where(s => s.DataCollectorID == dataCollectorId && !s.IsDeletedInApp && (
                                !s.IsLinkedAppChild || s.IsParentAppSubmitted || s.Status == DataCollectorSubmissionStatus.Completed))
                    .OrderByDescending(s => s.Status)
                    .ThenByDescending(s => s.ClientModifiedTimeStamp).ToListAsync();

                // Do not let the app crash if there are submissions created offline.
                // Update null DataCollectorSubmissionLocalReferenceID to uuid
                foreach (var item in submissions)
                {
                    // The fallback only changes the objects in memory; the stored row keeps its
                    // null local reference ID until the object is saved somewhere else. For
                    // example, a row with a null local ID and reference ID "abc" is returned with
                    // a local ID of "abc".
                    item.DataCollectorSubmissionLocalReferenceID = item.DataCollectorSubmissionLocalReferenceID ?? item.DataCollectorSubmissionReferenceID;
                }

                return submissions;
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

        /// <summary>
        /// Returns the visible submissions that still have an assignment alert the user has not
        /// seen; the alert rows themselves are left unchanged, so the same submissions come back
        /// until something marks them alerted.
        /// </summary>
        public async Task<List<DataCollectorSubmission>> GetNewlyReceivedDataCollectorSubmissionAsync()
        {
            string methodName = nameof(GetNewlyReceivedDataCollectorSubmissionAsync);
            await AcquireSemaphore(methodName);

            try
            {
                // Every alert with `UserAlerted` false is loaded, whatever its submission.
                var userAlertsList = await database.Table<DataCollectorSubmissionAssignmentAlert>()
                    .Where(a => a.UserAlerted == false).ToListAsync();
                // The IDs stay a lazy projection of the already loaded alert list and are used
                // below as an IN-style filter; with no pending alerts the filter matches nothing
                // and an empty list is returned.
                var submissionIDs = userAlertsList.Select(a => a.SubmissionId);

                var draftSubmission = await database.Table<DataCollectorSubmission>()
                .Where(s => !s.IsDeletedInApp && (
                            !s.IsLinkedAppChild || s.IsParentAppSubmitted || s.Status == DataCollectorSubmissionStatus.Completed) && submissionIDs.Contains(s.DataCollectorSubmissionID))
                .OrderByDescending(s => s.Status)
                .ThenByDescending(s => s.ClientCompletedTimeStamp).ToListAsync();


                // Uses the same visibility rule as the per-collector listing, but orders within
                // each status by `ClientCompletedTimeStamp` rather than the modified timestamp.
                var submissions = await database.Table<DataCollectorSubmission>()
                    .Where(s => !s.IsDeletedInApp && (
                                !s.IsLinkedAppChild || s.IsParentAppSubmitted || s.Status == DataCollectorSubmissionStatus.Completed) && submissionIDs.Contains(s.DataCollectorSubmissionID))
                    .OrderByDescending(s => s.Status)
                    .ThenByDescending(s => s.ClientCompletedTimeStamp).ToListAsync();

                return submissions;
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

        /// <summary>
        /// Looks up one submission by an ID that may be either its server reference ID or its local
        /// reference ID.
        /// </summary>
        public async Task<DataCollectorSubmission> GetDataCollectorSubmissionAsync(string dataCollectorSubmissionReferenceID)
        {
            string methodName = nameof(GetDataCollectorSubmissionAsync);
            await AcquireSemaphore(methodName);

            try
            {
                // Both columns are compared with the same argument, and `FirstOrDefaultAsync` has
                // no ordering, so if one row matches by server ID and another by local ID, the
                // query does not decide which one is returned.
                var submission = await database.Table<DataCollectorSubmission>().Where(s => s.DataCollectorSubmissionReferenceID == dataCollectorSubmissionReferenceID || s.DataCollectorSubmissionLocalReferenceID == dataCollectorSubmissionReferenceID).FirstOrDefaultAsync();
                if (submission != null)
                {
                    // Same in-memory fallback as in the listing, so callers can always read a
                    // non-null local ID from a found submission when its server reference ID is
                    // set.
                    submission.DataCollectorSubmissionLocalReferenceID = submission.DataCollectorSubmissionLocalReferenceID ?? submission.DataCollectorSubmissionReferenceID;
                }
                return submission;
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
                // Null means either "not found" or "query failed"; the two are logged differently
                // but look the same to the caller.
                return null;
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        /// <summary>
        /// Maps a form's static reference GUID to the reference ID of the first submission that
        /// carries it.
        /// </summary>
        public async Task<string> GetDataCollectorSubmissionReferenceIdByStaticReferenceAsync(Guid? staticReferenceId)
        {
            string methodName = nameof(GetDataCollectorSubmissionReferenceIdByStaticReferenceAsync);
            await AcquireSemaphore(methodName);

            try
            {
                var submission = await database.Table<DataCollectorSubmission>()
                    .Where(s => s.FormSubmissionStaticReferenceId == staticReferenceId)
                    .FirstOrDefaultAsync();

                // The null-conditional returns null when no submission matches; the result is not
                // ordered, so with several matches any one of them may be picked.
                return submission?.DataCollectorSubmissionReferenceID.ToString();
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

        /// <summary>
        /// Counts the draft child submissions still open under a linked-app parent, identified by
        /// the parent's static reference.
        /// </summary>
        public async Task<int> CountIncompleteChildSubmissionsByStaticReferenceIdAsync(Guid? staticReferenceId)
        {
            string methodName = nameof(CountIncompleteChildSubmissionsByStaticReferenceIdAsync);
            await AcquireSemaphore(methodName);

            try
            {
                // A null or empty GUID returns 0 without querying, so rows whose parent reference
                // is empty are never counted.
                if (staticReferenceId.HasValue && staticReferenceId.Value != Guid.Empty)
                {
                    // Only non-hidden children in `Draft` status are counted; completed or copied
                    // children do not add to the total.
                    return await database.Table<DataCollectorSubmission>()
                        .Where(s => !s.IsDeletedInApp
                            && s.LinkedAppParentSubmissionStaticReferenceId == staticReferenceId
                            && s.Status == DataCollectorSubmissionStatus.Draft)
                        .CountAsync();
                }
                return 0;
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
        /// Returns the media attached to one submission field, leaving out media already marked
        /// deleted.
        /// </summary>
        public async Task<List<DataCollectorSubmissionMedia>> GetDataCollectorSubmissionMediaAsync(string dataCollectorSubmissionFieldReferenceID)
        {
            string methodName = nameof(GetDataCollectorSubmissionMediaAsync);
            await AcquireSemaphore(methodName);

            try
            {
                return await database.Table<DataCollectorSubmissionMedia>()
                    .Where(s => s.DataCollectorSubmissionFieldReferenceID == dataCollectorSubmissionFieldReferenceID && !s.IsDeleted)
                    .ToListAsync();
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
                return new List<DataCollectorSubmissionMedia>();
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        /// <summary>
        /// Finds one media row by its unique key; unlike the per-field lookup, this also returns
        /// rows marked deleted.
        /// </summary>
        public async Task<DataCollectorSubmissionMedia> GetDataCollectorSubmissionMediaByUniqueKeyAsync(string dataCollectorSubmissionMediaUniqueKey)
        {
            string methodName = nameof(GetDataCollectorSubmissionMediaByUniqueKeyAsync);
            await AcquireSemaphore(methodName);

            try
            {
                return await database.Table<DataCollectorSubmissionMedia>()
                    .Where(s => s.UniqueKey == dataCollectorSubmissionMediaUniqueKey)
                    .FirstOrDefaultAsync();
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

        /// <summary>
        /// Returns all media rows linked to one submission's local reference ID, including rows
        /// marked deleted.
        /// </summary>
        public async Task<List<DataCollectorSubmissionMedia>> GetDataCollectorSubmissionMediaByLocalReferenceIdAsync(string dataCollectorSubmissionLocalReferenceID)
        {
            string methodName = nameof(GetDataCollectorSubmissionMediaByLocalReferenceIdAsync);
            await AcquireSemaphore(methodName);

            try
            {
                return await database.Table<DataCollectorSubmissionMedia>()
                    .Where(s => s.DataCollectorSubmissionLocalReferenceID == dataCollectorSubmissionLocalReferenceID)
                    .ToListAsync();
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
                return new List<DataCollectorSubmissionMedia>();
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        /// <summary>
        /// Counts media still waiting to sync for a completed submission, found by joining media to
        /// their field and the field to its submission.
        /// </summary>
        public async Task<int> CountUnsyncedMediaForPartialSubmissionAsync(string dataCollectorSubmissionLocalReferenceID)
        {
            string methodName = nameof(CountUnsyncedMediaForPartialSubmissionAsync);
            await AcquireSemaphore(methodName);

            try
            {
                // The three `?` placeholders are bound in order to the arguments of
                // `ExecuteScalarAsync`: the media `SyncStatus`, the submission `Status`, then the
                // local reference ID. Only media not marked deleted are counted, and because the
                // query returns a single COUNT row, the ORDER BY does not change the result.
                string sql = @"
                SELECT COUNT(*)
                FROM DataCollectorSubmissionMedia m
                INNER JOIN DataCollectorSubmissionField f ON m.DataCollectorSubmissionFieldReferenceID = f.DataCollectorSubmissionFieldReferenceID
                INNER JOIN DataCollectorSubmission s ON s.DataCollectorSubmissionLocalReferenceID = f.DataCollectorSubmissionLocalReferenceID
                WHERE m.IsDeleted = 0 AND m.SyncStatus = ? AND s.Status = ? AND s.DataCollectorSubmissionLocalReferenceID = ?
                ORDER BY s.ClientUploadedTimeStamp DESC";
                // The media sync status is compared with the literal 1, and a submission that is
                // not in `Completed` status always yields 0.
                return  await database.ExecuteScalarAsync<int>(sql, 1, DataCollectorSubmissionStatus.Completed, dataCollectorSubmissionLocalReferenceID);
                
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
        /// Resolves a media record by file name, checking the draft media table before the regular
        /// media table.
        /// </summary>
        public async Task<DataCollectorSubmissionMedia> GetDataCollectorSubmissionMediaByFilenameAsync(string filename)
        {
            string methodName = nameof(GetDataCollectorSubmissionMediaByFilenameAsync);
            await AcquireSemaphore(methodName);

            try
            {
                // A match in the draft table is returned as a `DataCollectorSubmissionMedia`, so
                // callers get the draft row even when the regular table also has that file name.
                var draftMatch = await database.Table<DraftDataCollectorSubmissionMedia>()
                    .FirstOrDefaultAsync(m => m.FileName == filename);

                // Only when no draft media has this file name does the lookup fall through to the
                // regular table; both lookups take the first match with no ordering.
                if (draftMatch != null)
                    return draftMatch;

                // Fallback to mapping table
                return await database.Table<DataCollectorSubmissionMedia>()
                    .FirstOrDefaultAsync(m => m.FileName == filename);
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

        /// <summary>
        /// Hides every stored revision with the given submission ID and marks it and its media as
        /// completed and synced, so nothing remains queued for upload. With `syncedOnly` false
        /// every revision is hidden; with it true only the revisions that pass the check below are
        /// hidden.
        /// </summary>
        public async Task HideSubmissionByIDAsync(int dataCollectorSubmissionID, bool syncedOnly)
        {
            string methodName = nameof(HideSubmissionByIDAsync);
            await AcquireSemaphore(methodName);

            try
            {
                // A synchronous transaction callback, so the submission updates and media updates
                // commit together or roll back together.
                await database.RunInTransactionAsync(tran =>
                {
                    var submissions = tran.Table<DataCollectorSubmission>()
                        .Where(s => s.DataCollectorSubmissionID == dataCollectorSubmissionID)
                        .ToList();

                    foreach (var submission in submissions)
                    {
                        if (syncedOnly)
                        {
                            // In `syncedOnly` mode a revision is hidden if it is completed and
                            // fully synced, or if it was assigned (`AssignedBy` above 0) and is
                            // still a draft or a copy. For example, an unassigned draft is
                            // skipped, and a completed revision whose combined status is not
                            // synced is skipped unless it was assigned, which also fails because
                            // its status is not draft or copied.
                            if (submission.Status != DataCollectorSubmissionStatus.Completed
                                || submission.CombinedSubmissionAndMediaStatus != (int)DbItemSyncStatus.Synced)
                            {
                                if (submission.AssignedBy <= 0
                                    || (submission.Status != DataCollectorSubmissionStatus.Draft
                                        && submission.Status != DataCollectorSubmissionStatus.Copied))
                                    continue;
                            }
                        }

                        // Forcing completed and synced keeps the hidden revision out of
                        // pending-upload work; `DeleteOldSubmissionAsync` later removes it because
                        // it is completed and its media are all synced or deleted.
                        submission.Status = DataCollectorSubmissionStatus.Completed;
                        submission.CombinedSubmissionAndMediaStatus = (int)DbItemSyncStatus.Synced;
                        submission.IsDeletedInApp = true;
                        tran.Update(submission);

                        // Media are matched by the revision's local reference ID, so each
                        // revision's own media are marked deleted and synced.
                        var mediaItems = tran.Table<DataCollectorSubmissionMedia>()
                            .Where(m => m.DataCollectorSubmissionLocalReferenceID == submission.DataCollectorSubmissionLocalReferenceID)
                            .ToList();

                        foreach (var media in mediaItems)
                        {
                            media.SyncStatus = (int)DbItemSyncStatus.Synced;
                            media.MetadataUpdateSyncStatus = (int)DbItemSyncStatus.Synced;
                            media.IsDeleted = true;
                            tran.Update(media);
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
        /// Hides every revision with the given submission ID and records the ID in the
        /// removed-submissions table, both in one transaction.
        /// </summary>
        public async Task RemoveSubmissionAsync(int dataCollectorSubmissionID)
        {
            string methodName = nameof(RemoveSubmissionAsync);
            await AcquireSemaphore(methodName);

            try
            {
                // Unlike `HideSubmissionByIDAsync`, status, sync state and media are left
                // unchanged here, so cleanup of these rows depends on their own status later on.
                await database.RunInTransactionAsync(tran => {
                    // Hide parent submission.
                    var submissions = tran.Table<DataCollectorSubmission>()
                        .Where(s => s.DataCollectorSubmissionID == dataCollectorSubmissionID)
                        .ToList();

                    foreach(var  submission in submissions)
                    {
                        submission.IsDeletedInApp = true;
                        tran.Update(submission);
                    }

                    //save submission Id as deleted on device if it's added by admin
                    var removedDataCollectorSubmission = new RemovedDataCollectorSubmission()
                    {
                        DataCollectorSubmissionID = dataCollectorSubmissionID
                    };
                    // Insert-or-replace keeps removing the same ID twice from failing, and a
                    // marker is written even when no submission row had that ID.
                    tran.InsertOrReplace(removedDataCollectorSubmission);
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
        /// Returns every recorded removed-submission ID; each one stays in the table until
        /// `DeleteRemovedSubmissionIDAsync` clears it.
        /// </summary>
        public async Task<List<RemovedDataCollectorSubmission>> GetRemovedSubmissionsAsync()
        {
            string methodName = nameof(GetRemovedSubmissionsAsync);
            await AcquireSemaphore(methodName);

            try
            {
                return await database.Table<RemovedDataCollectorSubmission>().ToListAsync();
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
                return new List<RemovedDataCollectorSubmission>();
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        public async Task DeleteRemovedSubmissionIDAsync(int dataCollectorSubmissionID)
        {
            string methodName = nameof(DeleteRemovedSubmissionIDAsync);
            await AcquireSemaphore(methodName);

            try
            {
                // Deletes by primary key using the submission ID; if no marker has that key,
                // nothing is deleted and no error is raised.
                await database.DeleteAsync<RemovedDataCollectorSubmission>(dataCollectorSubmissionID);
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
        /// Removes extra local copies of a submission that exists more than once under the same
        /// server ID, keeping one copy per ID along with its child rows.
        /// </summary>
        public async Task DeleteDuplicateSubmissionRecordsAsync()
        {
            string methodName = nameof(DeleteDuplicateSubmissionRecordsAsync);
            await AcquireSemaphore(methodName);

            try
            {
                // All duplicate groups are processed in one transaction, so a failure leaves every
                // group as it was.
                await database.RunInTransactionAsync(tran =>
                {
                    // duplicated records
                    var dataCollectorSubmissionLocalReferenceIDs = tran.Query<DataCollectorSubmission>(
                        @"SELECT DataCollectorSubmissionID
                                            FROM DataCollectorSubmission
                                            GROUP BY DataCollectorSubmissionID
                                            HAVING COUNT(*) > 1");

                    // The grouping query fills only `DataCollectorSubmissionID` on each returned
                    // object, and that is all the loop reads.
                    foreach (var item in dataCollectorSubmissionLocalReferenceIDs)
                    {
                        // records sorted by revision
                        var duplicatedRecordsList = tran.Query<DataCollectorSubmission>(@"SELECT DataCollectorSubmissionLocalReferenceID
                        FROM DataCollectorSubmission
                        WHERE DataCollectorSubmissionID = ?
                        ORDER BY RevisionNumber DESC, ClientSubmittedTimeStamp DESC", item.DataCollectorSubmissionID);


                        // Rows are sorted by highest `RevisionNumber`, then newest
                        // `ClientSubmittedTimeStamp`, so the first row is the one kept. For
                        // example, revisions 3, 2 and 2 under ID 42 keep revision 3 and delete
                        // both revision-2 rows.
                        var isFirst = true;
                        foreach (var record in duplicatedRecordsList)
                        {
                            // skip the first record as it is the latest revision
                            // there may be a new revision of the submission downloaded from server
                            // while old revision is being uploaded
                            if (isFirst)
                            {
                                isFirst = false;
                                continue;
                            }

                            // Child rows are deleted by the duplicate's local reference ID before
                            // the submission row, so no media, field or repeated-section rows are
                            // left pointing to a removed submission.
                            tran.Table<DataCollectorSubmissionMedia>()
                                .Where(m => m.DataCollectorSubmissionLocalReferenceID == record.DataCollectorSubmissionLocalReferenceID)
                                .Delete();

                            tran.Table<DataCollectorSubmissionField>()
                                .Where(f => f.DataCollectorSubmissionLocalReferenceID == record.DataCollectorSubmissionLocalReferenceID)
                                .Delete();

                            tran.Table<DataCollectorSubmissionRepeatedSection>()
                                .Where(f => f.DataCollectorSubmissionLocalReferenceID == record.DataCollectorSubmissionLocalReferenceID)
                                .Delete();

                            // Deleting by local reference ID removes every submission row sharing
                            // that local ID, including the kept row if it shares the same local
                            // ID.
                            tran.Table<DataCollectorSubmission>()
                                .Where(s => s.DataCollectorSubmissionLocalReferenceID == record.DataCollectorSubmissionLocalReferenceID)
                                .Delete();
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
        /// Deletes submissions already hidden in the app, along with their child rows, once their
        /// status shows there is nothing left to upload.
        /// </summary>
        public async Task DeleteOldSubmissionAsync()
        {
            string methodName = nameof(DeleteOldSubmissionAsync);
            await AcquireSemaphore(methodName);

            try
            {
                await database.RunInTransactionAsync(tran =>
                {
                    // Only rows with `IsDeletedInApp` set are considered; visible submissions are
                    // never touched here.
                    var deletedDataCollectorSubmissions = tran.Table<DataCollectorSubmission>()
                        .Where(s => s.IsDeletedInApp)
                        .ToList();

                    foreach (var submission in deletedDataCollectorSubmissions)
                    {
                        var isDeleted = false;
                        // A completed submission is deleted only when none of its media are still
                        // unsynced; media marked deleted do not count, so a hidden submission with
                        // one pending live media file stays until that file syncs.
                        if (submission.Status == DataCollectorSubmissionStatus.Completed)
                        {
                            // synced only (all medias have been sync)
                            isDeleted = tran.Table<DataCollectorSubmissionMedia>()
                                .Where(m => m.DataCollectorSubmissionLocalReferenceID == submission.DataCollectorSubmissionLocalReferenceID)
                                .Where(m => m.SyncStatus != (int)DbItemSyncStatus.Synced && !m.IsDeleted)
                                .Count() == 0;
                        }
                        else if (submission.Status == DataCollectorSubmissionStatus.Copied)
                        {
                            // copied submission.
                            isDeleted = true;
                        }

                        else if (submission.Status == DataCollectorSubmissionStatus.Draft && submission.IsDeletedInApp)
                        {
                            // in draft, the deleted records might exist in unsynced in DataCollectorSubmissionMedia table
                            isDeleted = true;
                        }

                        // Statuses other than completed, copied and draft leave `isDeleted` false,
                        // so those hidden rows are kept.
                        if (isDeleted)
                        {
                            // Media, field and repeated-section rows are removed before the
                            // submission row, using the same local reference ID, inside the shared
                            // transaction.
                            tran.Table<DataCollectorSubmissionMedia>()
                                .Where(m => m.DataCollectorSubmissionLocalReferenceID == submission.DataCollectorSubmissionLocalReferenceID)
                                .Delete();

                            tran.Table<DataCollectorSubmissionField>()
                                .Where(f => f.DataCollectorSubmissionLocalReferenceID == submission.DataCollectorSubmissionLocalReferenceID)
                                .Delete();

                            tran.Table<DataCollectorSubmissionRepeatedSection>()
                                .Where(f => f.DataCollectorSubmissionLocalReferenceID == submission.DataCollectorSubmissionLocalReferenceID)
                                .Delete();

                            // Removes every submission row with this local reference ID, not only
                            // the one found by the loop.
                            tran.Table<DataCollectorSubmission>()
                                .Where(s => s.DataCollectorSubmissionLocalReferenceID == submission.DataCollectorSubmissionLocalReferenceID)
                                .Delete();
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
    }
}
