/*
 * Hides, checks, copies and saves form submissions in the local SQLite database, as one part of
 * the MitaNexDatabase class. Each method wraps its database work in AcquireSemaphore and
 * ReleaseSemaphore, passing its own name to both, with the release in a finally block. Changes
 * that touch several tables run inside RunInTransactionAsync, so a submission's row, repeated
 * sections, field answers and media rows are written or removed together. Exceptions are logged
 * and not rethrown, and the caller gets a fallback result instead: false, MethodResult.Error, an
 * empty string, or a partly filled object. CopySubmission also copies media files through the
 * storage service, after its transaction has committed.
 */
using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Enums;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Interfaces;
using MitaNex.Mobile.Models.Database;
using MitaNex.Mobile.Models.Domain.Forms;
using Microsoft.Maui.Controls;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MitaNex.Mobile.Repository
{
    public partial class MitaNexDatabase
    {
        /// <inheritdoc />
        public async Task HideDataCollectorByIDAsync(int dataCollectorID)
        {
            // The same name goes to both AcquireSemaphore and ReleaseSemaphore, so the two calls
            // can be matched in the semaphore's own handling.
            const string methodName = nameof(HideDataCollectorByIDAsync);

            // The semaphore is taken before the try block, so the finally block only runs once it
            // is held.
            await AcquireSemaphore(methodName);

            try
            {
                // One transaction covers the draft deletions, the alert deletion and the hide
                // flag, so if any statement throws, none of them is kept.
                await database.RunInTransactionAsync((tran) =>
                {
                    // The query is lazy: Any runs it once to test for rows and the foreach below
                    // runs it again to read them.
                    var query = tran.Table<DataCollector>().Where(c => c.DataCollectorID == dataCollectorID);

                    if (query.Any())
                    {
                        foreach (var dataCollector in query)
                        {
                            // Only submissions in Draft status are removed; submissions in any
                            // other status stay in the database.
                            foreach (var submission in tran.Table<DataCollectorSubmission>().Where(s =>
                                s.DataCollectorID == dataCollectorID
                                && s.Status == (int)DataCollectorSubmissionStatus.Draft))
                            {
                                // Media and field rows are deleted before the submission row, and
                                // they are matched by the draft's local reference ID.
                                tran.Execute($"DELETE FROM {nameof(DataCollectorSubmissionMedia)} WHERE {nameof(DataCollectorSubmissionMedia.DataCollectorSubmissionLocalReferenceID)} = ?", submission.DataCollectorSubmissionLocalReferenceID);
                                tran.Execute($"DELETE FROM {nameof(DataCollectorSubmissionField)} WHERE {nameof(DataCollectorSubmissionField.DataCollectorSubmissionLocalReferenceID)} = ?", submission.DataCollectorSubmissionLocalReferenceID);
                                // The submission row is matched by its reference ID, so every row
                                // with that ID is removed, whatever its status.
                                tran.Execute($"DELETE FROM {nameof(DataCollectorSubmission)} WHERE {nameof(DataCollectorSubmission.DataCollectorSubmissionReferenceID)} = ?", submission.DataCollectorSubmissionReferenceID);
                            }

                            //Delete the survey alerts
                            tran.Execute("DELETE FROM DataCollectorSubmissionAssignmentAlert WHERE DataCollectorId = ?", dataCollector.DataCollectorID);
                            // The form row is kept and only flagged hidden, matched by reference
                            // ID; its alerts were removed by the numeric form ID just above.
                            tran.Execute("UPDATE DataCollector SET HideFromUser = 1 WHERE DataCollectorReferenceID = ?", dataCollector.DataCollectorReferenceID);
                        }
                    }

                });
            }
            catch (Exception ex)
            {
                // An exception rolls back the transaction and is only logged, so the caller cannot
                // tell a failed hide from one that worked.
                Logging.LogException(ex);
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        /// <inheritdoc />
        public async Task<bool> HasSubmission(string formSubmissionReferenceID, int revisionNumber, int? formSubmissionsID = null, string clientReferenceID = null, bool isDeletedInCloud = false)
        {
            const string methodName = nameof(HasSubmission);

            await AcquireSemaphore(methodName);

            try
            {
                var hasExactRecord = false;

                // A row matches on its reference ID or its local reference ID, on the client ID
                // plus revision number, or on its client reference ID when one is given. Rows
                // deleted in the app never match.
                var dataCollectorSubmissions = await database.Table<DataCollectorSubmission>().Where(s =>
                     (
                     s.DataCollectorSubmissionReferenceID == formSubmissionReferenceID
                     || s.DataCollectorSubmissionLocalReferenceID == formSubmissionReferenceID
                     || (s.DataCollectorSubmissionLocalReferenceID == clientReferenceID && s.RevisionNumber == revisionNumber)
                     || (s.ClientReferenceId == clientReferenceID && !string.IsNullOrEmpty(clientReferenceID)))
                     && !s.IsDeletedInApp
                     ).ToListAsync();

                // Any surviving match counts as an existing record, unless the partial upload
                // check below says otherwise.
                if (dataCollectorSubmissions.Count != 0)
                {
                    hasExactRecord = true;

                    // Only the first row returned is checked, and the query sets no order. If it
                    // has UploadStatus "Partial" and its combined status equals
                    // MediaUploadStatusPartial, the record is treated as not yet present, so a
                    // partly uploaded submission can be received again.
                    if (dataCollectorSubmissions[0].UploadStatus == "Partial")
                    {
                        if (dataCollectorSubmissions[0].CombinedSubmissionAndMediaStatus == (int)CombinedMediaSubmissionStatusFlag.MediaUploadStatusPartial)
                        {
                            hasExactRecord = false;
                        }
                    }
                }

                // This fallback runs only when no exact record was accepted and the caller passed
                // a server submission ID.
                if (!hasExactRecord && formSubmissionsID != null)
                {
                    // A row counts if it is not deleted in the app and is Submitted or Rejected.
                    // When isDeletedInCloud is true, an Approved row also counts, even if it is
                    // deleted in the app.
                    var count = await database.Table<DataCollectorSubmission>().Where(s =>
                          s.DataCollectorSubmissionID == formSubmissionsID && ((!s.IsDeletedInApp && (s.Status == (int)DataCollectorApprovalStatusType.Submitted || s.Status == (int)DataCollectorApprovalStatusType.Rejected))
                          || (isDeletedInCloud && s.Status == (int)DataCollectorApprovalStatusType.Approved)))
                      .CountAsync();
                    if (count > 0)
                    {
                        return true;
                    }
                }

                return hasExactRecord;
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
                // On any error the method reports that no submission exists.
                return false;
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        /// <inheritdoc />
        public async Task<DataCollectorSubmissionWithFields> CopySubmission(string dataCollectorSubmissionLocalReferenceID)
        {
            const string methodName = nameof(CopySubmission);

            // Created before the semaphore is taken and returned on every path. If the source is
            // missing or the copy fails, the caller gets this object with a null or partly set
            // submission.
            DataCollectorSubmissionWithFields targetSubmissionWithFields = new DataCollectorSubmissionWithFields();

            // Declared outside the transaction because the file copies after the commit need it.
            // Each key is a new GUID that names the copied media file.
            Dictionary<string, DataCollectorSubmissionMedia> mediaCrossRef = new Dictionary<string, DataCollectorSubmissionMedia>();

            await AcquireSemaphore(methodName);

            try
            {
                await database.RunInTransactionAsync((tran) =>
                {
                    // If no source submission or no form is found, returning from the lambda ends
                    // the transaction with nothing written.
                    DataCollectorSubmission sourceSubmission = tran.Table<DataCollectorSubmission>().Where(s => s.DataCollectorSubmissionLocalReferenceID == dataCollectorSubmissionLocalReferenceID).FirstOrDefault();
                    if (sourceSubmission == null)
                    {
                        return;
                    }

                    DataCollector targetDataCollector = tran.Table<DataCollector>().Where(d => d.DataCollectorID == sourceSubmission.DataCollectorID).FirstOrDefault();
                    if (targetDataCollector == null)
                    {
                        return;
                    }

                    // Selects the reference IDs of the form's fields marked copyable, joined
                    // through the form's sections; only answers to these fields are copied.
                    string fieldsQuery = @"SELECT DISTINCT
	                                        dcf.DataCollectorFieldReferenceID
                                        FROM 
	                                        DataCollector d
	                                        INNER JOIN DataCollectorSection dcs ON d.DataCollectorReferenceID = dcs.DataCollectorReferenceID
	                                        INNER JOIN DataCollectorField dcf ON dcs.DataCollectorSectionReferenceID =dcf.DataCollectorSectionReferenceID 
                                        WHERE
                                            d.DataCollectorReferenceID = ?
                                            AND dcf.IsCopyable=1";

                    // Query maps each result row onto a DataCollectorField, but only its reference
                    // ID column is filled and read.
                    List<string> fieldRefs = tran.Query<DataCollectorField>(fieldsQuery, targetDataCollector.DataCollectorReferenceID).Select(f => f.DataCollectorFieldReferenceID).ToList();

                    // The new submission gets a fresh numeric ID from the same transaction and the
                    // current corrected time and time zone. Later steps link every copied child
                    // row to its local reference ID.
                    targetSubmissionWithFields.DataCollectorSubmission = new DataCollectorSubmission(targetDataCollector)
                    {
                        DataCollectorSubmissionID = GetNewDataCollectorSubmissionID(tran),
                        ClientModifiedTimeStamp = DateTimeHelper.NowCorrected(),
                        ClientModifiedTimeZone = DateTimeHelper.GetCurrentTimeZone()
                    };

                    // Answers to fields that are not copyable are left behind.
                    List<DataCollectorSubmissionField> submissionFields = tran.Table<DataCollectorSubmissionField>().Where(s => fieldRefs.Contains(s.DataCollectorFieldReferenceID) && s.DataCollectorSubmissionLocalReferenceID == sourceSubmission.DataCollectorSubmissionLocalReferenceID).ToList();
                    // Each repeated section instance of the source is recreated with a new
                    // instance GUID but the same section and OrderIndex. For example, with
                    // instance GUID g and local reference L, the UniqueKey becomes "L_g".
                    List<DataCollectorSubmissionRepeatedSection> submissionSections = tran.Table<DataCollectorSubmissionRepeatedSection>().Where(s => s.DataCollectorSubmissionLocalReferenceID == sourceSubmission.DataCollectorSubmissionLocalReferenceID).Select(s =>
                    {
                        string sectionInstanceID = Guid.NewGuid().ToString();
                        return new DataCollectorSubmissionRepeatedSection()
                        {
                            DataCollectorSectionReferenceID = s.DataCollectorSectionReferenceID,
                            DataCollectorSubmissionLocalReferenceID = targetSubmissionWithFields.DataCollectorSubmission.DataCollectorSubmissionLocalReferenceID,
                            DataCollectorSubmissionSectionInstanceID = sectionInstanceID,
                            IsOrphanedOneToManySection = false,
                            OrderIndex = s.OrderIndex,
                            UniqueKey = $"{targetSubmissionWithFields.DataCollectorSubmission.DataCollectorSubmissionLocalReferenceID}_{sectionInstanceID}"
                        };
                    }).ToList();

                    targetSubmissionWithFields.DataCollectorSubmissionFields = new List<DataCollectorSubmissionField>() { };
                    foreach (var submissionField in submissionFields)
                    {
                        // A null SectionInstanceID marks an answer outside any repeated section,
                        // so it is copied with only the new submission's local reference.
                        if (submissionField.SectionInstanceID == null)
                        {
                            targetSubmissionWithFields.DataCollectorSubmissionFields.Add(new DataCollectorSubmissionField(submissionField, targetSubmissionWithFields.DataCollectorSubmission.DataCollectorSubmissionLocalReferenceID));
                        }
                        else
                        {
                            // The answer's source section instance is looked up and matched to the
                            // new instance with the same section and OrderIndex. For example, an
                            // answer in the second instance of a section (OrderIndex 1) goes to
                            // the new instance of that section with OrderIndex 1. If the source
                            // instance is gone, the answer is not copied.
                            DataCollectorSubmissionRepeatedSection sourceSubmissionRepeatedSection = tran.Table<DataCollectorSubmissionRepeatedSection>().Where(s => s.DataCollectorSubmissionSectionInstanceID == submissionField.SectionInstanceID).FirstOrDefault();
                            if (sourceSubmissionRepeatedSection != null)
                            {
                                int sourceSubmissionRepeatedSectionOrderIndex = sourceSubmissionRepeatedSection.OrderIndex;
                                string tagetDataCollectorSubmissionSectionInstanceID = submissionSections.Where(s => s.OrderIndex == sourceSubmissionRepeatedSectionOrderIndex && s.DataCollectorSectionReferenceID == sourceSubmissionRepeatedSection.DataCollectorSectionReferenceID).First().DataCollectorSubmissionSectionInstanceID;
                                targetSubmissionWithFields.DataCollectorSubmissionFields.Add(new DataCollectorSubmissionField(submissionField, targetSubmissionWithFields.DataCollectorSubmission.DataCollectorSubmissionLocalReferenceID, tagetDataCollectorSubmissionSectionInstanceID));
                            }
                        }
                    }

                    //Copy attachments
                    List<string> sourceSubmissionFieldsIds = submissionFields.Select(m => m.DataCollectorSubmissionFieldReferenceID).ToList();
                    // Only media attached to the copied answers of this source submission are
                    // taken. Each gets a new GUID key, which is passed to the copied media row and
                    // used for the copied file's name.
                    mediaCrossRef = tran.Table<DataCollectorSubmissionMedia>()
                        .Where(s => sourceSubmissionFieldsIds.Contains(s.DataCollectorSubmissionFieldReferenceID) && s.DataCollectorSubmissionLocalReferenceID == sourceSubmission.DataCollectorSubmissionLocalReferenceID)
                        .ToList()
                        .Cast<DataCollectorSubmissionMedia>()
                        .Select(s => new
                        {
                            key = Guid.NewGuid().ToString(),
                            value = s
                        })
                        .ToDictionary(x => x.key, x => x.value);

                    var processedMedia = new List<DataCollectorSubmissionMedia>() { };

                    foreach (var media in mediaCrossRef)
                    {
                        // First always finds a field here because the media were filtered to these
                        // fields' reference IDs.
                        DataCollectorSubmissionField sourceSubmissionField = submissionFields.First(s => s.DataCollectorSubmissionFieldReferenceID == media.Value.DataCollectorSubmissionFieldReferenceID);
                        if (sourceSubmissionField.SectionInstanceID == null)//, then its not a repeated field
                        {
                            // Outside repeated sections, the target answer is found by form field
                            // reference alone. This assumes only one copied answer per field has
                            // no section instance.
                            string tagetDataCollectorSubmissionFieldReferenceID = targetSubmissionWithFields.DataCollectorSubmissionFields.First(s => s.DataCollectorFieldReferenceID == sourceSubmissionField.DataCollectorFieldReferenceID).DataCollectorSubmissionFieldReferenceID;
                            processedMedia.Add(new DataCollectorSubmissionMedia(media.Value, targetSubmissionWithFields.DataCollectorSubmission.DataCollectorSubmissionLocalReferenceID,
                                tagetDataCollectorSubmissionFieldReferenceID, media.Key));
                        }
                        else
                        {
                            // In a repeated section the target answer also has to match the new
                            // section instance, so media from the second instance stay with the
                            // second instance's copy.
                            DataCollectorSubmissionRepeatedSection sourceSubmissionRepeatedSection = tran.Table<DataCollectorSubmissionRepeatedSection>().Where(s => s.DataCollectorSubmissionSectionInstanceID == sourceSubmissionField.SectionInstanceID).FirstOrDefault();
                            if (sourceSubmissionRepeatedSection != null)
                            {
                                int sourceSubmissionRepeatedSectionOrderIndex = sourceSubmissionRepeatedSection.OrderIndex;
                                string tagetDataCollectorSubmissionSectionInstanceID = submissionSections.Where(s => s.OrderIndex == sourceSubmissionRepeatedSectionOrderIndex && s.DataCollectorSectionReferenceID == sourceSubmissionRepeatedSection.DataCollectorSectionReferenceID).First().DataCollectorSubmissionSectionInstanceID;
                                string tagetDataCollectorSubmissionFieldReferenceID = targetSubmissionWithFields.DataCollectorSubmissionFields.First(s => s.DataCollectorFieldReferenceID == sourceSubmissionField.DataCollectorFieldReferenceID && s.SectionInstanceID == tagetDataCollectorSubmissionSectionInstanceID).DataCollectorSubmissionFieldReferenceID;
                                processedMedia.Add(new DataCollectorSubmissionMedia(media.Value, targetSubmissionWithFields.DataCollectorSubmission.DataCollectorSubmissionLocalReferenceID,
                                    tagetDataCollectorSubmissionFieldReferenceID, media.Key));
                            }

                        }
                    }

                    //Persist submission
                    tran.Insert(targetSubmissionWithFields.DataCollectorSubmission);
                    // The parent row is inserted first, then sections, answers and media. Passing
                    // true makes each InsertAll a nested transaction inside the outer one.
                    tran.InsertAll(submissionSections, true);
                    tran.InsertAll(targetSubmissionWithFields.DataCollectorSubmissionFields, true);
                    tran.InsertAll(processedMedia, true);
                });

                // File copies run only after the rows have committed, and each copy is named key +
                // ".png". If a copy throws, it is logged, and the rows already written stay.
                foreach (var m in mediaCrossRef)
                {
                    DependencyService.Get<IStorageService>()
                    .CopyMedia(ApplicationVariable.CurrentUserName, dataCollectorSubmissionLocalReferenceID, m.Value.FileName, targetSubmissionWithFields.DataCollectorSubmission.DataCollectorSubmissionLocalReferenceID, m.Key + ".png");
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

            // Returned even after an error, so callers must check its DataCollectorSubmission
            // before using it.
            return targetSubmissionWithFields;
        }

        /// <inheritdoc />
        public async Task<MethodResult> PersistDataCollectorSubmissionAsync(DataCollectorSubmission submission, IList<DataCollectorSubmissionRepeatedSection> repeatedSections, IList<DataCollectorSubmissionField> submissionResponses, IList<DataCollectorSubmissionMedia> submissionResponseMedia)
        {
            const string methodName = nameof(PersistDataCollectorSubmissionAsync);

            await AcquireSemaphore(methodName);

            try
            {

                // Stays False unless the insert below runs, so a skipped insert is told apart from
                // an Error.
                var result = MethodResult.False;
                await database.RunInTransactionAsync((tran) =>
                {
                    // A null submission or an empty local reference ID writes nothing and returns
                    // False.
                    if (!string.IsNullOrEmpty(submission?.DataCollectorSubmissionLocalReferenceID))
                    {
                        // All existing rows for this local reference are removed before the new
                        // set is written, so a save replaces the stored version. Media rows
                        // already flagged IsDeleted are kept.
                        tran.Table<DataCollectorSubmissionRepeatedSection>().Where(s => s.DataCollectorSubmissionLocalReferenceID == submission.DataCollectorSubmissionLocalReferenceID).Delete();
                        tran.Table<DataCollectorSubmissionField>().Where(f => f.DataCollectorSubmissionLocalReferenceID == submission.DataCollectorSubmissionLocalReferenceID).Delete();
                        tran.Table<DataCollectorSubmissionMedia>().Where(m => m.DataCollectorSubmissionLocalReferenceID == submission.DataCollectorSubmissionLocalReferenceID && !m.IsDeleted).Delete();
                        tran.Table<DataCollectorSubmission>().Where(s => s.DataCollectorSubmissionLocalReferenceID == submission.DataCollectorSubmissionLocalReferenceID).Delete();

                        // A numeric ID of 0 marks a new submission and gets the next ID. An edited
                        // one keeps its ID but gets a new reference GUID, so it is stored as a new
                        // record.
                        if (submission.DataCollectorSubmissionID == 0)//if submission is new
                        {
                            submission.DataCollectorSubmissionID = GetNewDataCollectorSubmissionID(tran);
                        }
                        else //if edit mode- generate new uuid and persist submission as new record, 
                        {
                            submission.DataCollectorSubmissionReferenceID = Guid.NewGuid().ToString();
                        }

                        // The old rows for this local reference are already deleted, so this only
                        // skips the insert when another submission holds the same numeric ID. The
                        // deletes above still commit and the result stays False.
                        if (!tran.Table<DataCollectorSubmission>().Where(s => s.DataCollectorSubmissionID == submission.DataCollectorSubmissionID).Any())
                        {
                            // Passing true makes each InsertAll run as a nested transaction within
                            // this one.
                            tran.InsertAll(repeatedSections, true);
                            tran.InsertAll(submissionResponseMedia, true);
                            tran.InsertAll(submissionResponses, true);
                            tran.Insert(submission);
                            result = MethodResult.True;
                        }

                        // Unless the submission is a linked child, every draft in all four draft
                        // tables is cleared, not only drafts of this submission.
                        if (!submission.IsLinkedAppChild)//Clear all drafts
                        {
                            tran.DeleteAll<DraftDataCollectorSubmissionMedia>();
                            tran.DeleteAll<DraftDataCollectorSubmissionField>();
                            tran.DeleteAll<DraftDataCollectorSubmissionRepeatedSection>();
                            tran.DeleteAll<DraftDataCollectorSubmission>();
                        }
                    }

                }
                );

                return result;

            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
                // Error tells the caller an exception occurred, as opposed to False for a skipped
                // insert.
                return MethodResult.Error;
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        /// <inheritdoc />
        public async Task PersistDataCollectorSubmissionAsync(DataCollectorSubmission submission)
        {
            const string methodName = nameof(PersistDataCollectorSubmissionAsync);

            await AcquireSemaphore(methodName);

            try
            {
                // UpdateAsync matches the row by primary key and does not insert one that is
                // missing.
                await database.UpdateAsync(submission);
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

        /// <inheritdoc />
        public async Task PersistDataCollectorSubmissionFieldAsync(DataCollectorSubmissionField dataCollectorSubmissionField)
        {
            const string methodName = nameof(PersistDataCollectorSubmissionFieldAsync);

            await AcquireSemaphore(methodName);

            try
            {
                // As above, only an existing answer row is updated, matched by its primary key.
                await database.UpdateAsync(dataCollectorSubmissionField);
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

        /// <inheritdoc />
        public async Task<string> GetDataCollectorSubmissionAssignedToName(string dataCollectorSubmissionReferenceID)
        {
            const string methodName = nameof(GetDataCollectorSubmissionAssignedToName);

            await AcquireSemaphore(methodName);

            try
            {
                var assignedToUserId = 0;
                var assignedToUser = string.Empty;

                // The submission is looked up by its reference ID, not its local reference ID.
                var dataCollectorSubmissions = await database.Table<DataCollectorSubmission>().FirstOrDefaultAsync(s => s.DataCollectorSubmissionReferenceID
                    == dataCollectorSubmissionReferenceID);

                if (dataCollectorSubmissions != null)
                {
                    assignedToUserId = dataCollectorSubmissions.AssignedTo;

                    // An AssignedTo of 0 or less means no assignee, so no user lookup is made.
                    if (assignedToUserId > default(int))
                    {
                        var userData = await database.Table<AppUser>().FirstOrDefaultAsync(u => u.UserId == assignedToUserId);

                        if (userData != null)
                        {
                            // For example, Firstname "Ana" and Surname "Ruiz" give "Ana Ruiz". If
                            // the submission or the user is missing, the result stays empty.
                            assignedToUser = $"{userData.Firstname} {userData.Surname}";
                        }
                    }
                }

                return assignedToUser;
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);

                // On error the caller gets the same empty string as when no assignee is found.
                return string.Empty;
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }
    }
}
