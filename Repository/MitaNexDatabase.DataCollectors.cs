/*
 * Provides the data-collector part of the partial MitaNexDatabase repository over the shared
 * SQLite connection held in database. It reads submission fields and repeated sections, replaces a
 * downloaded data collector definition together with its section, field, option, validation and
 * rule tables, updates per-collector options, file-from-site folders, submission status and header
 * pins, and deletes unsent submissions. Every public method awaits AcquireSemaphore with its own
 * name before touching the connection and calls ReleaseSemaphore in finally, so the pair stays
 * balanced when the work throws. Failures are logged and swallowed: readers return an empty list,
 * writers return normally, and SetHeaderPinsAsync returns false. The HeaderLevelIndex values
 * written by SetHeaderPinsAsync are what the header-field query filters on.
 */
using SQLite;
using MitaNex.Mobile.Interfaces;
using MitaNex.Mobile.Enums;
using MitaNex.Mobile.Models.Database;
using MitaNex.Mobile.Models;
using MitaNex.Mobile.Diagnostics;
using Microsoft.Maui.Graphics.Platform;
using Microsoft.Maui.Storage;

namespace MitaNex.Mobile.Repository
{
    public partial class MitaNexDatabase : IDatabase, IDisposable
    {
        #region public methods

        #region Delete

        /// <summary>
        /// Removes every submission sharing the given static reference whose Status is Save or
        /// Dirty, together with its media, field and repeated-section rows. Submissions in any
        /// other status are left untouched, and an unknown reference deletes nothing. All deletes
        /// run in one transaction, so an exception part way rolls back every row removed so far;
        /// the exception is then logged and the method returns normally.
        /// </summary>
        public async Task DeleteNonSubmittedSubmissionsByStaticReferenceId(Guid staticReference)
        {
            string methodName = nameof(DeleteNonSubmittedSubmissionsByStaticReferenceId);
            await AcquireSemaphore(methodName);
            try
            {
                await database.RunInTransactionAsync(tran =>
                {
                    // The matching submissions are materialised with ToList first, so the loop
                    // walks a fixed list while rows are being deleted from the same table.
                    List<DataCollectorSubmission> submissions = tran.Table<DataCollectorSubmission>()
                            .Where(s => s.FormSubmissionStaticReferenceId == staticReference).ToList();
                    foreach (var submission in submissions)
                    {
                        if(submission.Status == (int)SynchronisationStatus.Save || submission.Status == (int)SynchronisationStatus.Dirty)
                        {
                            // Child rows are deleted before the parent submission row, keyed on
                            // the local reference id rather than the static reference.
                            tran.Table<DataCollectorSubmissionMedia>()
                           .Where(m => m.DataCollectorSubmissionLocalReferenceID == submission.DataCollectorSubmissionLocalReferenceID)
                           .Delete();
                            tran.Table<DataCollectorSubmissionField>()
                                .Where(f => f.DataCollectorSubmissionLocalReferenceID == submission.DataCollectorSubmissionLocalReferenceID)
                                .Delete();
                            tran.Table<DataCollectorSubmissionRepeatedSection>()
                                .Where(f => f.DataCollectorSubmissionLocalReferenceID == submission.DataCollectorSubmissionLocalReferenceID)
                                .Delete();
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
        #endregion

        #region get  
        /// <summary>
        /// Returns the repeated-section rows of one submission, matched on its local reference id;
        /// on any exception the error is logged and an empty list is returned.
        /// </summary>
        public async Task<List<DataCollectorSubmissionRepeatedSection>> GetDataCollectorSubmissionRepeatedSectionsAsync(string dataCollectorSubmissionLocalReferenceID)
        {
            string methodName = nameof(GetDataCollectorSubmissionRepeatedSectionsAsync);
            await AcquireSemaphore(methodName);
            try
            {
                return await database.Table<DataCollectorSubmissionRepeatedSection>().Where(s => s.DataCollectorSubmissionLocalReferenceID == dataCollectorSubmissionLocalReferenceID).ToListAsync();
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
                return new List<DataCollectorSubmissionRepeatedSection>();
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }

        }

        /// <summary>
        /// Returns submission field values for every submission of the data collector with this
        /// integer id. With isHeaderField false, all submitted fields are returned. With
        /// isHeaderField true, the query also joins the collector's sections and field definitions
        /// and keeps only fields that have a HeaderLevelIndex (set by SetHeaderPinsAsync) or are
        /// flagged IncludeInSectionSummary.
        /// </summary>
        public async Task<List<DataCollectorSubmissionField>> GetDataCollectorSubmissionFieldAsync(int DataCollectorId, bool isHeaderField)
        {
            string methodName = nameof(GetDataCollectorSubmissionFieldAsync);
            await AcquireSemaphore(methodName);
            try
            {
                // The three fragments default to empty strings, so when isHeaderField is false
                // they vanish from the SQL and the query joins only DataCollector,
                // DataCollectorSubmission and DataCollectorSubmissionField.
                string joinDataCollectorField = string.Empty;
                string joinDataCollectorFieldCriteria = string.Empty;
                string whereClauseHeaderFields = string.Empty;

                if (isHeaderField)
                {
                    joinDataCollectorField = $@" INNER JOIN DataCollectorSection dcs ON d.DataCollectorReferenceID = dcs.DataCollectorReferenceID
                                    INNER JOIN DataCollectorField dcf ON dcs.DataCollectorSectionReferenceID =dcf.DataCollectorSectionReferenceID ";
                    whereClauseHeaderFields = " AND (dcf.HeaderLevelIndex IS NOT NULL OR dcf.IncludeInSectionSummary = 1)";
                    // This fragment is appended directly after the ON clause of the
                    // DataCollectorSubmissionField join, extending that join condition so each
                    // submitted value is tied to its own field definition.
                    joinDataCollectorFieldCriteria = @$" AND dcf.DataCollectorFieldReferenceID = dcsf.DataCollectorFieldReferenceID ";
                }


                // DISTINCT collapses the duplicate rows that the extra section and field joins can
                // produce for the same submission field.
                string sqlstmt = $@"SELECT DISTINCT
                        dcsf.UniqueKey,
                        dcsf.DataCollectorSubmissionFieldReferenceID, 
                        dcsf.DataCollectorSubmissionLocalReferenceID,
                        dcsf.DataCollectorFieldReferenceID,
                        dcsf.SubmissionValue
                    FROM 
                        DataCollector d
                        {joinDataCollectorField}
                        INNER JOIN DataCollectorSubmission sub ON d.DataCollectorID = sub.DataCollectorID
                        INNER JOIN DataCollectorSubmissionField dcsf ON sub.DataCollectorSubmissionLocalReferenceID = dcsf.DataCollectorSubmissionLocalReferenceID
                        {joinDataCollectorFieldCriteria}
                    WHERE 
                        d.DataCollectorID = {DataCollectorId}
                        {whereClauseHeaderFields}";

                return await database.QueryAsync<DataCollectorSubmissionField>(sqlstmt);
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
                return new List<DataCollectorSubmissionField>();
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }


        /// <summary>
        /// Overload that returns the submitted values of one field, identified by its field
        /// reference id, across all submissions of the data collector. The field id is bound as a
        /// parameter; a null id is sent as an empty string, so it only matches rows whose field
        /// reference id is empty.
        /// </summary>
        public async Task<List<DataCollectorSubmissionField>> GetDataCollectorSubmissionFieldAsync(int DataCollectorId, string fieldReferenceId)
        {
            string methodName = nameof(GetDataCollectorSubmissionFieldAsync);
            await AcquireSemaphore(methodName);
            try
            {
                string sqlstmt = $@"SELECT DISTINCT
                        dcsf.UniqueKey,
                        dcsf.DataCollectorSubmissionFieldReferenceID, 
                        dcsf.DataCollectorSubmissionLocalReferenceID,
                        dcsf.DataCollectorFieldReferenceID,
                        dcsf.SubmissionValue
                    FROM 
                        DataCollector d
                        INNER JOIN DataCollectorSubmission sub ON d.DataCollectorID = sub.DataCollectorID
                        INNER JOIN DataCollectorSubmissionField dcsf ON sub.DataCollectorSubmissionLocalReferenceID = dcsf.DataCollectorSubmissionLocalReferenceID
                    WHERE 
                        d.DataCollectorID = {DataCollectorId}
                        AND dcsf.DataCollectorFieldReferenceID = ?";

                return await database.QueryAsync<DataCollectorSubmissionField>(sqlstmt, fieldReferenceId ?? string.Empty);
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
                return new List<DataCollectorSubmissionField>();
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        /// <summary>
        /// Returns the fields of one submission, found by the submission's
        /// DataCollectorSubmissionReferenceID through the join on the local reference id, whose
        /// field reference id is in fieldReferenceIds. The field ids are compared with COLLATE
        /// NOCASE, so letter case in the ids does not matter. A null list throws inside Select,
        /// which is caught, logged and returned as an empty list.
        /// </summary>
        public async Task<List<DataCollectorSubmissionField>> GetDataCollectorSubmissionFieldsAsync(string dataCollectorSubmissionReferenceID, List<string> fieldReferenceIds)
        {
            string methodName = nameof(GetDataCollectorSubmissionFieldsAsync);
            await AcquireSemaphore(methodName);
            try
            {
                // Parameter order must match placeholder order: the field ids come first, one per
                // ?, and the submission reference id is appended last for the final ?. Nulls
                // become empty strings. For example, ids [a, b] and submission s give the values
                // a, b, s for the placeholders of IN (?,?) and the trailing ?.
                List<object> parameters = fieldReferenceIds.Select(id => (object)(id ?? string.Empty)).ToList();
                parameters.Add(dataCollectorSubmissionReferenceID ?? string.Empty);

                string sqlstmt = $@"SELECT
	                        DataCollectorSubmissionField.*
                        FROM DataCollectorSubmissionField
                        JOIN DataCollectorSubmission ON DataCollectorSubmission.DataCollectorSubmissionLocalReferenceID = DataCollectorSubmissionField.DataCollectorSubmissionLocalReferenceID
                        WHERE 
	                        DataCollectorFieldReferenceID COLLATE NOCASE IN ({string.Join(",", fieldReferenceIds.Select(_ => "?"))})
	                        AND DataCollectorSubmission.DataCollectorSubmissionReferenceID = ?";

                return await database.QueryAsync<DataCollectorSubmissionField>(sqlstmt, parameters.ToArray());
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
                return new List<DataCollectorSubmissionField>();
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        /// <summary>
        /// Returns every field row stored for one submission, matched on its local reference id; on
        /// any exception the error is logged and an empty list is returned.
        /// </summary>
        public async Task<List<DataCollectorSubmissionField>> GetDataCollectorSubmissionFieldAsync(string dataCollectorSubmissionLocalReferenceID)
        {
            string methodName = nameof(GetDataCollectorSubmissionFieldAsync);
            await AcquireSemaphore(methodName);
            try
            {
                return await database
                    .Table<DataCollectorSubmissionField>()
                    .Where(s => s.DataCollectorSubmissionLocalReferenceID == dataCollectorSubmissionLocalReferenceID)
                    .ToListAsync();
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
                return new List<DataCollectorSubmissionField>();
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        /// <summary>
        /// Only the DataCollectorID column is selected, so each returned DataCollector carries just
        /// its id and its other properties keep their defaults. Collectors flagged HideFromUser are
        /// excluded.
        /// </summary>
        public async Task<IEnumerable<DataCollector>> GetExistingDataCollectorIDsAsync()
        {
            string methodName = nameof(GetExistingDataCollectorIDsAsync);
            await AcquireSemaphore(methodName);
            try
            {
                return await database.QueryAsync<DataCollector>("SELECT DataCollectorID FROM DataCollector WHERE HideFromUser = 0");
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
                return new List<DataCollector>();
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        #endregion
        #region persist

        /// <summary>
        /// Stores a downloaded data collector definition, replacing older copies. If a visible row
        /// with the same reference id already exists and is not marked RequiresNewDownload, nothing
        /// is written. Otherwise one transaction deletes the dependent rows of every stored
        /// collector with the same DataCollectorID and of this reference id, then inserts the new
        /// collector, its sections, fields, options, validations and rules. For example, id 7
        /// stored under reference A and arriving as reference B: the count for B is 0, so A's rows
        /// are deleted and B is inserted.
        /// </summary>
        public async Task PersistDataCollectorAsync(DataCollector d, IEnumerable<DataCollectorSection> sections, IEnumerable<DataCollectorField> fields,
           IEnumerable<DataCollectorOption> options, IEnumerable<DataCollectorFieldDateValidation> dateValidations,
            IEnumerable<DataCollectorFieldNumberValidation> numberValidations, IEnumerable<DataCollectorFieldTimeValidation> timeValidations,
            IEnumerable<DataCollectorFieldPhotoValidation> photoValidations, IEnumerable<DataCollectorBranchingRule> branchingRules,
            IEnumerable<DataCollectorFieldCalculationRule> calculationRules, IEnumerable<DataCollectorFieldDateCalculationRule> dateCalculationRules,
            IEnumerable<DataCollectorFieldTextValidation> textValidations, IEnumerable<DataCollectorFieldVideoValidation> videoValidations)
        {
            string methodName = nameof(PersistDataCollectorAsync);
            await AcquireSemaphore(methodName);
            try
            {
                //if the data collector references a new data source replace the old one in the database

                var cntDce = await database.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM DataCollector WHERE IFNULL(RequiresNewDownload, 0) = 0 AND HideFromUser = 0 AND DataCollectorReferenceID = ?", d.DataCollectorReferenceID);


                // A count of zero also covers rows under this reference id that are hidden or
                // flagged RequiresNewDownload; those rows are removed by the deletes that follow
                // and written again.
                if (cntDce == 0)
                {
                    await database.RunInTransactionAsync(tran =>
                    {
                        // Looks up the reference ids of copies stored under the same integer
                        // DataCollectorID, so a version with a different reference id is removed
                        // as well.
                        List<DataCollector> existingDataCollectors = tran.Query<DataCollector>("SELECT DataCollectorReferenceID FROM DataCollector WHERE DataCollectorID = ?", d.DataCollectorID);

                        // Sections and fields are materialised to lists because the tooltip flags
                        // set below must land on the same objects that are inserted later.
                        List<DataCollectorSection> dataCollectorSections = sections.ToList();

                        foreach (DataCollectorSection section in dataCollectorSections)
                        {
                            // The downloaded flag is carried over from any stored section with the
                            // same tooltip file name. This must happen before the deletes, because
                            // afterwards the old rows that record the download are gone.
                            if (!string.IsNullOrEmpty(section.ToolTipDocumentFileName))
                            {
                                bool exists = tran.Table<DataCollectorSection>().Where(s => s.ToolTipDocumentFileName == section.ToolTipDocumentFileName && s.ToolTipDocumentDownloaded == true).Count() > 0;
                                section.ToolTipDocumentDownloaded = exists;
                            }
                        }

                        List<DataCollectorField> dataCollectorFields = fields.ToList();
                        foreach (DataCollectorField field in dataCollectorFields)
                        {
                            if (!string.IsNullOrEmpty(field.ToolTipDocumentFileName))
                            {
                                // Same carry-over as for sections: a field's tooltip counts as
                                // downloaded if any stored field with that file name already has
                                // it downloaded.
                                bool exists = tran.Table<DataCollectorField>().Where(f => f.ToolTipDocumentFileName == field.ToolTipDocumentFileName && f.ToolTipDocumentDownloaded == true).Count() > 0;
                                field.ToolTipDocumentDownloaded = exists;
                            }
                        }
                        // Child tables are cleared by UniqueKey prefix, which relies on their keys
                        // starting with the collector's reference id, while branching rules and
                        // the collector row itself are matched on the reference id column.
                        foreach (DataCollector dataCollector in existingDataCollectors)
                        {
                            //only delete previous versions of this data collector
                            tran.Execute($"DELETE FROM DataCollectorFieldCalculationRule WHERE UniqueKey LIKE '{dataCollector.DataCollectorReferenceID}_%'");
                            tran.Execute($"DELETE FROM DataCollectorFieldDateCalculationRule WHERE UniqueKey LIKE '{dataCollector.DataCollectorReferenceID}_%'");
                            tran.Execute($"DELETE FROM DataCollectorBranchingRule WHERE DataCollectorReferenceID = '{dataCollector.DataCollectorReferenceID}'");
                            tran.Execute($"DELETE FROM DataCollectorFieldPhotoValidation WHERE UniqueKey LIKE '{dataCollector.DataCollectorReferenceID}_%'");
                            tran.Execute($"DELETE FROM DataCollectorFieldDateValidation WHERE UniqueKey LIKE '{dataCollector.DataCollectorReferenceID}_%'");
                            tran.Execute($"DELETE FROM DataCollectorFieldNumberValidation WHERE UniqueKey LIKE '{dataCollector.DataCollectorReferenceID}_%'");
                            tran.Execute($"DELETE FROM DataCollectorFieldTimeValidation WHERE UniqueKey LIKE '{dataCollector.DataCollectorReferenceID}_%'");
                            tran.Execute($"DELETE FROM DataCollectorFieldVideoValidation WHERE UniqueKey LIKE '{dataCollector.DataCollectorReferenceID}_%'");
                            tran.Execute($"DELETE FROM DataCollectorOption WHERE UniqueKey LIKE '{dataCollector.DataCollectorReferenceID}_%'");
                            tran.Execute($"DELETE FROM DataCollectorField WHERE UniqueKey LIKE '{dataCollector.DataCollectorReferenceID}_%'");
                            tran.Execute($"DELETE FROM DataCollectorSection WHERE UniqueKey LIKE '{dataCollector.DataCollectorReferenceID}_%'");
                            tran.Execute($"DELETE FROM DataCollector WHERE DataCollectorReferenceID = '{dataCollector.DataCollectorReferenceID}'");
                            tran.Execute($"DELETE FROM DataCollectorFieldTextValidation WHERE UniqueKey LIKE '{dataCollector.DataCollectorReferenceID}_%'");
                        }

                        // The incoming reference id is cleared as well, which covers the hidden or
                        // RequiresNewDownload rows that passed the count check.
                        tran.Execute($"DELETE FROM DataCollectorFieldCalculationRule WHERE UniqueKey LIKE '{d.DataCollectorReferenceID}_%'");
                        tran.Execute($"DELETE FROM DataCollectorFieldDateCalculationRule WHERE UniqueKey LIKE '{d.DataCollectorReferenceID}_%'");
                        tran.Execute($"DELETE FROM DataCollectorBranchingRule WHERE DataCollectorReferenceID = '{d.DataCollectorReferenceID}'");
                        tran.Execute($"DELETE FROM DataCollectorFieldPhotoValidation WHERE UniqueKey LIKE '{d.DataCollectorReferenceID}_%'");
                        tran.Execute($"DELETE FROM DataCollectorFieldDateValidation WHERE UniqueKey LIKE '{d.DataCollectorReferenceID}_%'");
                        tran.Execute($"DELETE FROM DataCollectorFieldNumberValidation WHERE UniqueKey LIKE '{d.DataCollectorReferenceID}_%'");
                        tran.Execute($"DELETE FROM DataCollectorFieldTimeValidation WHERE UniqueKey LIKE '{d.DataCollectorReferenceID}_%'");
                        tran.Execute($"DELETE FROM DataCollectorFieldVideoValidation WHERE UniqueKey LIKE '{d.DataCollectorReferenceID}_%'");
                        tran.Execute($"DELETE FROM DataCollectorOption WHERE UniqueKey LIKE '{d.DataCollectorReferenceID}_%'");
                        tran.Execute($"DELETE FROM DataCollectorField WHERE UniqueKey LIKE '{d.DataCollectorReferenceID}_%'");
                        tran.Execute($"DELETE FROM DataCollectorSection WHERE UniqueKey LIKE '{d.DataCollectorReferenceID}_%'");
                        tran.Execute($"DELETE FROM DataCollector WHERE DataCollectorReferenceID = '{d.DataCollectorReferenceID}'");
                        tran.Execute($"DELETE FROM DataCollectorFieldTextValidation WHERE UniqueKey LIKE '{d.DataCollectorReferenceID}_%'");


                        //insert the new version
                        tran.Insert(d);
                        // Sections through video validations are passed straight to InsertAll.
                        tran.InsertAll(dataCollectorSections, true);
                        tran.InsertAll(dataCollectorFields, true);
                        tran.InsertAll(options, true);
                        tran.InsertAll(dateValidations, true);
                        tran.InsertAll(numberValidations, true);
                        tran.InsertAll(timeValidations, true);
                        tran.InsertAll(photoValidations, true);
                        tran.InsertAll(textValidations, true);
                        tran.InsertAll(videoValidations, true);

                        // Branching, calculation and date calculation rules may be null or empty;
                        // in that case they are skipped and the collector is stored without them.
                        if (branchingRules != null && branchingRules.Any()) tran.InsertAll(branchingRules, true);
                        if (calculationRules != null && calculationRules.Any()) tran.InsertAll(calculationRules, true);
                        if (dateCalculationRules != null && dateCalculationRules.Any()) tran.InsertAll(dateCalculationRules, true);
                    });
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
        }


        #endregion


        #region set
        /// <summary>
        /// Looks up the collector by primary key with the Guid and overwrites its option columns;
        /// if no row is found, nothing changes. The nullable file-from-site flags become false when
        /// null, and the nullable day counts are stored as given, so null clears them.
        /// </summary>
        public async Task SetDataCollectorOptionsAsync(Guid dataCollectorReferenceId, bool? fileFromSiteEnabled, bool? fileFromSiteMandatory, bool singleVersionSubmission,int? resubmissionActiveDays, bool hidePhotoLibrarySelection, int? greenCloudTidyUpDays)
        {
            string methodName = nameof(SetDataCollectorOptionsAsync);
            await AcquireSemaphore(methodName);
            try
            {
                await database.RunInTransactionAsync(tran =>
                {
                    DataCollector dc = tran.Find<DataCollector>(dataCollectorReferenceId);
                    if (dc != null)
                    {
                        dc.FileFromSiteEnabled = fileFromSiteEnabled.HasValue && fileFromSiteEnabled.Value == true;
                        dc.FileFromSiteMandatory = fileFromSiteMandatory.HasValue && fileFromSiteMandatory.Value == true;
                        dc.SingleVersionSubmission = singleVersionSubmission;
                        dc.ResubmissionActiveDays = resubmissionActiveDays;
                        dc.HidePhotoLibrarySelection = hidePhotoLibrarySelection;
                        dc.GreenCloudTidyUpDays = greenCloudTidyUpDays;
                        tran.Update(dc);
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
        /// Replaces the file-from-site folder list of one collector. All existing folder rows for
        /// formId are deleted, and then one row with a new Guid key is inserted for each line of
        /// fileFromSiteFolderNames. A null or empty string leaves the collector with no folders.
        /// </summary>
        public async Task SetDataCollectorFileFromSiteFolders(int formId, string fileFromSiteFolderNames)
        {
            string methodName = nameof(SetDataCollectorFileFromSiteFolders);
            await AcquireSemaphore(methodName);
            try
            {
                await database.RunInTransactionAsync(tran =>
                {
                    tran.Table<DataCollectorFileFromSiteFolder>().Where(f => f.DataCollectorID == formId).Delete();

                    if (!string.IsNullOrEmpty(fileFromSiteFolderNames))
                    {
                        // Splitting on both \n and \r with RemoveEmptyEntries handles both
                        // line-ending styles: "A\r\nB" yields A and B, because the empty piece
                        // between \r and \n is dropped. Lines are not trimmed, and duplicates
                        // become separate rows.
                        foreach (string fileFromSiteFolderName in fileFromSiteFolderNames.Split(new string[] { "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            tran.Insert(new DataCollectorFileFromSiteFolder() { UniqueKey = Guid.NewGuid(), DataCollectorID = formId, FolderName = fileFromSiteFolderName });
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
        /// Finds the submission by primary key with the given reference id and stores the enum's
        /// integer value in Status; a missing submission is a silent no-op.
        /// </summary>
        public async Task SetDataCollectorSubmissionStatusAsync(SynchronisationStatus status, string dataCollectorSubmissionReferenceID)
        {
            string methodName = nameof(SetDataCollectorSubmissionStatusAsync);
            await AcquireSemaphore(methodName);
            try
            {
                await database.RunInTransactionAsync(tran =>
                {
                    DataCollectorSubmission submission = tran.Find<DataCollectorSubmission>(dataCollectorSubmissionReferenceID);
                    if (submission != null)
                    {
                        submission.Status = (int)status;
                        tran.Update(submission);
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
        /// Stores up to three pinned header fields for a collector and rebuilds the
        /// HeaderLevelIndex values that the header-field query filters on. It returns true only
        /// when a stored pin differed and was rewritten, and false when nothing changed, the
        /// collector was not found or an exception was logged.
        /// </summary>
        public async Task<bool> SetHeaderPinsAsync(Guid dataCollectorReferenceId, Guid? field1ReferenceId, Guid? field2ReferenceId, Guid? field3ReferenceId)
        {
            // Declared outside the lambda so the transaction body can set it. The awaited
            // transaction finishes before the value is returned.
            bool changed;
            string methodName = nameof(SetHeaderPinsAsync);
            await AcquireSemaphore(methodName);
            try
            {
                changed = false;
                await database.RunInTransactionAsync(tran =>
                {
                    //update the header criteria   
                    DataCollector dc = tran.Find<DataCollector>(dataCollectorReferenceId);
                    if (dc != null)
                    {
                        // A null Guid? gives an empty string from ToString, and stored nulls are
                        // coalesced to empty strings, so an unset pin equals an empty stored one.
                        // For example, stored (X, null, null) against arguments (X, Y, null)
                        // differs only in position 2, which triggers the rewrite.
                        if ((dc.HeaderPosition1FieldReferenceID ?? "") != (field1ReferenceId.ToString()) ||
                            (dc.HeaderPosition2FieldReferenceID ?? "") != (field2ReferenceId.ToString()) ||
                            (dc.HeaderPosition3FieldReferenceID ?? "") != (field3ReferenceId.ToString()))
                        {
                            // Pins are stored as strings in Guid's default format; a null argument
                            // is stored as an empty string.
                            dc.HeaderPosition1FieldReferenceID = field1ReferenceId.ToString();
                            dc.HeaderPosition2FieldReferenceID = field2ReferenceId.ToString();
                            dc.HeaderPosition3FieldReferenceID = field3ReferenceId.ToString();
                            tran.Update(dc);
                            //delete heading levels
                            tran.Execute($"UPDATE DataCollectorField SET HeaderLevelIndex = null WHERE UniqueKey LIKE '{dc.DataCollectorReferenceID}_%'");
                            //set the new heading levels
                            if (!string.IsNullOrEmpty(field1ReferenceId.ToString()))
                            {
                                // Each pinned field is matched on its field reference id alone,
                                // and a null pin is skipped because its string is empty. In the
                                // earlier example, X gets level 1, Y gets level 2 and no field
                                // gets level 3, after every field of the collector has first been
                                // reset to null.
                                tran.Execute($"UPDATE DataCollectorField SET HeaderLevelIndex = 1 WHERE DataCollectorFieldReferenceID LIKE '{field1ReferenceId.ToString()}'");
                            }
                            if (!string.IsNullOrEmpty(field2ReferenceId.ToString()))
                            {
                                tran.Execute($"UPDATE DataCollectorField SET HeaderLevelIndex = 2 WHERE DataCollectorFieldReferenceID LIKE '{field2ReferenceId.ToString()}'");
                            }
                            if (!string.IsNullOrEmpty(field3ReferenceId.ToString()))
                            {
                                tran.Execute($"UPDATE DataCollectorField SET HeaderLevelIndex = 3 WHERE DataCollectorFieldReferenceID LIKE '{field3ReferenceId.ToString()}'");
                            }

                            changed = true;
                        }
                    }                                    
                });
                return changed;
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
                // Any exception rolls back the transaction and is reported to the caller as false,
                // the same result as "no change".
                return false;
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }              

        #endregion

        #endregion
    }
}
