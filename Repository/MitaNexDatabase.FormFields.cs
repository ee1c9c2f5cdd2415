/*
 * Reads form definitions from the local SQLite store: data collectors, their sections and visible
 * fields, field options, calculation and validation rules, and global data field options with
 * their cascading option trees. It also marks submission assignment alerts as seen. Every method
 * follows the same pattern: take the shared semaphore under its own name, run its queries on the
 * shared `database` connection, log any exception instead of throwing, and release the semaphore
 * in `finally`. No method here calls another while holding the semaphore. Callers see a failure
 * only as an empty list, false, or null, so such a result can mean either no rows or an error.
 */
using MitaNex.Mobile.Interfaces;
using System;
using SQLite;
using MitaNex.Mobile.Models.Database;
using System.Threading.Tasks;
using MitaNex.Mobile.Diagnostics;
using System.Linq;
using System.Collections.Generic;
using MitaNex.Mobile.Models.Database.Extensions;
using System.Security.Cryptography;
using MitaNex.Mobile.Models.Database.Base;
using MitaNex.Mobile.Enums;

namespace MitaNex.Mobile.Repository
{
    public partial class MitaNexDatabase : IDatabase, IDisposable
    {
        /// <summary>
        /// To close the Assigned Submission Alert.
        /// </summary>
        public async Task CloseAssignedSubmissionAlert(int dataCollectorId, int dataCollectorSubmissionId)
        {
            // The same name goes to both AcquireSemaphore and ReleaseSemaphore, so each acquire is
            // paired with its release in the finally block even when the body throws.
            string methodName = nameof(CloseAssignedSubmissionAlert);

            await AcquireSemaphore(methodName);

            try
            {
                // Running the updates in one transaction means all matching alerts are flagged
                // together. An exception inside the callback makes sqlite-net roll the transaction
                // back, and the exception is then logged here rather than rethrown.
                await database.RunInTransactionAsync((tran) =>
                {
                    // Every alert for this collector and submission pair is matched, including
                    // ones already flagged, so those are written again with the same value. When
                    // nothing matches, the loop does nothing.
                    var submissionAssignmentAlert = tran.Table<DataCollectorSubmissionAssignmentAlert>().Where(s => s.DataCollectorId == dataCollectorId && s.SubmissionId == dataCollectorSubmissionId).ToList();
                    foreach (var item in submissionAssignmentAlert)
                    {
                        item.UserAlerted = true;
                        tran.Update(item);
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
        /// Unlike CloseAssignedSubmissionAlert, this only touches alerts not yet flagged and
        /// reports whether any changed. For example, with two alerts for the pair where one is
        /// already flagged, one row is updated and true is returned. A second call then returns
        /// false.
        /// </summary>
        public async Task<bool> CloseAssignedSubmissionAlertWithResult(int dataCollectorId, int dataCollectorSubmissionId)
        {
            string methodName = nameof(CloseAssignedSubmissionAlertWithResult);

            await AcquireSemaphore(methodName);

            try
            {
                // The flag is captured by the transaction callback and set inside it. It is read
                // only after the awaited transaction has finished.
                bool updated = false;

                await database.RunInTransactionAsync((tran) =>
                {
                    var submissionAssignmentAlert = tran.Table<DataCollectorSubmissionAssignmentAlert>().Where(s => s.DataCollectorId == dataCollectorId && s.SubmissionId == dataCollectorSubmissionId && !s.UserAlerted).ToList();
                    foreach (var item in submissionAssignmentAlert)
                    {
                        item.UserAlerted = true;
                        tran.Update(item);
                        updated = true;
                    }
                });

                return updated;
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
                // A failure returns false, the same value as "nothing needed updating", so callers
                // cannot tell the two apart.
                return false;
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        public async Task<bool> HasDataCollector(string dataCollectorReferenceID)
        {
            string methodName = nameof(HasDataCollector);

            await AcquireSemaphore(methodName);

            try
            {
                // Only collectors that are not hidden and not marked for a new download count.
                // IFNULL treats a NULL RequiresNewDownload as 0, so a row with NULL there and
                // HideFromUser 0 counts, while a row with RequiresNewDownload 1 does not.
                int count = await database.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM DataCollector WHERE IFNULL(RequiresNewDownload, 0) = 0 AND HideFromUser = 0 AND DataCollectorReferenceID = ?", dataCollectorReferenceID);
                return count > 0;
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
                return false;
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        /// <summary>
        /// To check the wheather Data Collector is Copyable
        /// </summary>
        public async Task<bool> DataCollectorIsCopyable(string dataCollectorReferenceID)
        {
            string methodName = nameof(DataCollectorIsCopyable);

            await AcquireSemaphore(methodName);

            try
            {
                // The result is true when at least one field in any section of the collector has
                // IsCopyable = 1. Hidden fields are not excluded here, unlike in
                // GetDataCollectorFieldAsync.
                string query = @"SELECT COUNT(*) 
                            FROM 
	                            DataCollectorSection dcs 
	                            INNER JOIN DataCollectorField dcf ON dcs.DataCollectorSectionReferenceID =dcf.DataCollectorSectionReferenceID 
                            WHERE
                                dcs.DataCollectorReferenceID = ?
                                AND dcf.IsCopyable=1";
                return (await database.ExecuteScalarAsync<int>(query, dataCollectorReferenceID)) > 0;
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
                return false;
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        /// <summary>
        /// Returns the options stored for one field, in whatever order the table returns them. The
        /// result is an empty list when there are none or when the query fails.
        /// </summary>
        public async Task<List<DataCollectorOption>> GetDataCollectorOptionAsync(string dataCollectorFieldReferenceID)
        {
            string methodName = nameof(GetDataCollectorOptionAsync);

            await AcquireSemaphore(methodName);

            try
            {
                return await database.Table<DataCollectorOption>().Where(s => s.DataCollectorFieldReferenceID == dataCollectorFieldReferenceID).ToListAsync();
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
                return new List<DataCollectorOption>();
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        public async Task<List<MitaNex.Mobile.Models.Database.Extensions.GlobalDataFieldOption>> GetGlobalDataFieldOptionAsync(int globalDataFieldId)
        {
            string methodName = nameof(GetGlobalDataFieldOptionAsync);

            await AcquireSemaphore(methodName);

            try
            {
                // The LEFT JOIN keeps options with no cascading rows, and GROUP BY over all
                // selected option columns collapses the duplicates the join creates. As a result,
                // each option appears once, with CascadingColumnId set to the lowest column id
                // among its cascading rows, or NULL when it has none. The id is an int, so it is
                // inserted into the text as a plain number.
                string query = $@"SELECT o.GlobalDataFieldOptionId, o.GlobalDataFieldId, o.SortOrder, o.Title , o.ReferenceID, o.PdfUrl, MIN(co.ColumnId) AS CascadingColumnId
                        FROM GlobalDataFieldOption o
                        LEFT OUTER JOIN GlobalDataFieldCascadingOption co ON o.ReferenceId = co.OptionReferenceId
                        WHERE o.GlobalDataFieldId = {globalDataFieldId}
                        GROUP BY o.GlobalDataFieldOptionId, o.GlobalDataFieldId, o.SortOrder, o.Title , o.ReferenceID, o.PdfUrl";
                var result = await database.QueryAsync<MitaNex.Mobile.Models.Database.Extensions.GlobalDataFieldOption>(query);
                return result.ToList();
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
                return new List<MitaNex.Mobile.Models.Database.Extensions.GlobalDataFieldOption>();
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        /// <summary>
        /// This overload returns every cascading option row of a global data field, across all
        /// columns and parents.
        /// </summary>
        public async Task<List<GlobalDataFieldCascadingOption>> GetGlobalDataFieldCascadingOptionsAsync(int globalDataFieldId)
        {
            string methodName = nameof(GetGlobalDataFieldCascadingOptionsAsync);

            await AcquireSemaphore(methodName);

            try
            {
                return await database.Table<GlobalDataFieldCascadingOption>().Where(g => g.GlobalDataFieldId == globalDataFieldId).ToListAsync();
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
                return new List<GlobalDataFieldCascadingOption>();
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        public async Task<List<GlobalDataFieldCascadingOption>> GetGlobalDataFieldCascadingOptionsAsync(Guid optionReferenceId, IEnumerable<Guid> allSelectedOptions)
        {
            string methodName = nameof(GetGlobalDataFieldCascadingOptionsAsync);

            await AcquireSemaphore(methodName);

            try
            {
                // Keeps the cascading rows of one option that either have no parent or whose
                // parent row's option reference is among the selected options. The self-join on
                // ParentOptionId supplies that parent row. The Guids are written into the SQL as
                // quoted text in their default string form.
                string query = $@"SELECT co.*
                            FROM GlobalDataFieldCascadingOption co
                            LEFT OUTER JOIN GlobalDataFieldCascadingOption pco ON pco.GlobalDataFieldCascadingOptionId = co.ParentOptionId
                            WHERE co.OptionReferenceId == '{optionReferenceId}' 
                            AND (co.ParentOptionId IS NULL OR pco.OptionReferenceId IN('{string.Join("', '", allSelectedOptions)}'))";
                // QueryAsync already yields a List, so no conversion is needed here, unlike in
                // GetGlobalDataFieldOptionAsync.
                return await database.QueryAsync<GlobalDataFieldCascadingOption>(query);
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
                return new List<GlobalDataFieldCascadingOption>();
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        /// <summary>
        /// Returns the cascading column definitions for one global data field.
        /// GetCascadingOptionsForColumnAndSelectedParentsAsync expects their ids keyed by column
        /// sort order.
        /// </summary>
        public async Task<List<GlobalDataFieldCascadingColumn>> GetGlobalDataFieldCascadingColumnsAsync(int globalDataFieldId)
        {
            string methodName = nameof(GetGlobalDataFieldCascadingColumnsAsync);

            await AcquireSemaphore(methodName);

            try
            {
                return await database.Table<GlobalDataFieldCascadingColumn>().Where(g => g.GlobalDataFieldId == globalDataFieldId).ToListAsync();
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
                return new List<GlobalDataFieldCascadingColumn>();
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        public async Task<bool> IsGlobalDataFieldMultiSelectAsync(int globalDataFieldId)
        {
            string methodName = nameof(IsGlobalDataFieldMultiSelectAsync);

            await AcquireSemaphore(methodName);

            try
            {
                var globalDataField = await database.Table<GlobalDataField>().FirstOrDefaultAsync(g => g.GlobalDataFieldId == globalDataFieldId);
                // A missing field is treated the same as one that does not allow multiple
                // selection.
                return globalDataField?.AllowMultipleSelect ?? false;
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
                return false;
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        public async Task<bool> IsGlobalDataFieldCascadingSelectAsync(int globalDataFieldId)
        {
            string methodName = nameof(IsGlobalDataFieldCascadingSelectAsync);

            await AcquireSemaphore(methodName);

            try
            {
                var globalDataField = await database.Table<GlobalDataField>().FirstOrDefaultAsync(g => g.GlobalDataFieldId == globalDataFieldId);
                // A missing field reads as not cascading, which is also the value returned after a
                // logged failure.
                return globalDataField?.IsCascadingSelect ?? false;
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
                return false;
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        /// <summary>
        /// Builds one query for the options in the column at position columnSortOrder. It chains
        /// joins back through each ancestor column, using the sort order as the alias suffix (co4,
        /// cc4, co3 and so on). columnIds maps a sort order to its column id. It must contain
        /// columnSortOrder, and, when any options are selected, every order from columnSortOrder -
        /// 1 down to 2. A missing key throws, is logged, and yields an empty dictionary.
        /// </summary>
        public async Task<Dictionary<Guid, int>> GetCascadingOptionsForColumnAndSelectedParentsAsync(int columnSortOrder, Dictionary<int, int> columnIds, IEnumerable<Guid> selectedOptionReferenceIds)
        {
            string methodName = nameof(GetCascadingOptionsForColumnAndSelectedParentsAsync);

            await AcquireSemaphore(methodName);

            try
            {
                string query =
$@"SELECT co{columnSortOrder}.OptionReferenceId, co{columnSortOrder}.SortOrder
FROM  GlobalDataFieldCascadingOption co{columnSortOrder}
INNER JOIN GlobalDataFieldCascadingColumn cc{columnSortOrder} ON co{columnSortOrder}.ColumnId = cc{columnSortOrder}.GlobalDataFieldCascadingColumnID
";
                // The loop runs from columnSortOrder - 1 down to 2, so column 1 is never joined as
                // an ancestor. For example, with columnSortOrder = 4 the base aliases co4/cc4 are
                // joined to co3 (the parent of co4) and then to co2 (the parent of co3). With
                // columnSortOrder 1 or 2 the loop does not run.
                for (var nestedColumnSortOrder = columnSortOrder - 1; nestedColumnSortOrder > 1; nestedColumnSortOrder--)
                {
                    // Because these are INNER JOINs, a target option is dropped when any ancestor
                    // row, its GlobalDataFieldOption, or its column is missing. Only options with
                    // a complete parent chain down to column 2 can be returned.
                    query +=
$@"INNER JOIN GlobalDataFieldCascadingOption co{nestedColumnSortOrder} ON co{nestedColumnSortOrder}.GlobalDataFieldCascadingOptionId = co{nestedColumnSortOrder + 1}.ParentOptionId
INNER JOIN GlobalDataFieldOption o{nestedColumnSortOrder} ON co{nestedColumnSortOrder}.OptionReferenceId = o{nestedColumnSortOrder}.ReferenceId
INNER JOIN GlobalDataFieldCascadingColumn cc{nestedColumnSortOrder} ON co{nestedColumnSortOrder}.ColumnId = cc{nestedColumnSortOrder}.GlobalDataFieldCascadingColumnID
";
                }
                // Restricts the target alias to the column id for this sort order; the indexer
                // throws when that key is absent.
                query += $"WHERE co{columnSortOrder}.ColumnId = {columnIds[columnSortOrder]}";
                if (selectedOptionReferenceIds.Any())
                {
                    // A target option is kept when its column is the first one (SortOrder 1) or
                    // its direct parent row belongs to one of the selected option references.
                    query += $@" AND (cc{columnSortOrder}.SortOrder = 1 OR co{columnSortOrder}.ParentOptionId IN(
    SELECT GlobalDataFieldCascadingOptionId
    FROM  GlobalDataFieldCascadingOption
    WHERE OptionReferenceId IN('{string.Join("', '", selectedOptionReferenceIds)}'))
)";
                    // The same parent test is repeated for each ancestor alias, which also pins
                    // that ancestor to its expected column id. The whole chain must therefore
                    // follow selected options, except where a link sits in a column with SortOrder
                    // 1.
                    for (var nestedColumnSortOrder = columnSortOrder - 1; nestedColumnSortOrder > 1; nestedColumnSortOrder--)
                    {
                        query +=
$@"AND co{nestedColumnSortOrder}.ColumnId = {columnIds[nestedColumnSortOrder]} AND (cc{nestedColumnSortOrder}.SortOrder = 1 OR co{nestedColumnSortOrder}.ParentOptionId IN(
    SELECT GlobalDataFieldCascadingOptionId
    FROM  GlobalDataFieldCascadingOption
    WHERE OptionReferenceId IN('{string.Join("', '", selectedOptionReferenceIds)}'))
)";
                    }
                }
                else
                {
                    // With nothing selected, only options in a column whose SortOrder is 1 are
                    // returned. Asking for a later column yields an empty dictionary.
                    query += $" AND cc{columnSortOrder}.SortOrder = 1";
                }
                // Maps each option reference to the SortOrder of its cascading row. When the joins
                // return the same reference more than once, the first row seen wins and later ones
                // are skipped, so Add never sees a duplicate key.
                Dictionary<Guid, int> result = new Dictionary<Guid, int>();
                foreach (var dataFieldOption in await database.QueryAsync<GlobalDataFieldCascadingOption>(query))
                {
                    if (!result.ContainsKey(dataFieldOption.OptionReferenceId))
                    {
                        result.Add(dataFieldOption.OptionReferenceId, dataFieldOption.SortOrder);
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
                return new Dictionary<Guid, int>();
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        public async Task<int?> GetCascadingOptionsNotInListIdAsync(Guid optionReferenceId)
        {
            string methodName = nameof(GetCascadingOptionsNotInListIdAsync);

            await AcquireSemaphore(methodName);

            try
            {
                // Looks for the cascading row flagged as the "not in list" entry for this option
                // reference. The result is its id, or null when there is none or the query fails.
                var cascadingOption = await database.Table<GlobalDataFieldCascadingOption>().FirstOrDefaultAsync(o => o.IsNotInListOption && o.OptionReferenceId == optionReferenceId);
                return cascadingOption?.GlobalDataFieldCascadingOptionId;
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
        /// Returns the id and option reference of the first "not in list" child under parentId.
        /// Null is returned both when there is no such child and after a logged failure.
        /// </summary>
        public async Task<Tuple<int, Guid>> GetCascadingOptionsNotInListChildAsync(int parentId)
        {
            string methodName = nameof(GetCascadingOptionsNotInListChildAsync);

            await AcquireSemaphore(methodName);

            try
            {
                var cascadingOption = await database.Table<GlobalDataFieldCascadingOption>().FirstOrDefaultAsync(o => o.IsNotInListOption && o.ParentOptionId == parentId);
                if (cascadingOption != null)
                {
                    return new Tuple<int, Guid>(cascadingOption.GlobalDataFieldCascadingOptionId, cascadingOption.OptionReferenceId);
                }
                return null;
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

        public async Task<List<DataCollectorFieldCalculationRule>> GetCalculationRulesAsync(string dataCollectorFieldReferenceID)
        {
            string methodName = nameof(GetCalculationRulesAsync);

            await AcquireSemaphore(methodName);

            try
            {
                // Returns the numeric calculation rules attached to one field, or an empty list
                // when there are none or on failure.
                return await database.Table<DataCollectorFieldCalculationRule>().Where(s => s.DataCollectorFieldReferenceID == dataCollectorFieldReferenceID).ToListAsync();
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
                return new List<DataCollectorFieldCalculationRule>();
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        public async Task<List<DataCollectorFieldDateCalculationRule>> GetDateCalculationRulesAsync(string dataCollectorFieldReferenceID)
        {
            string methodName = nameof(GetDateCalculationRulesAsync);

            await AcquireSemaphore(methodName);

            try
            {
                // Returns the date calculation rules for one field. Failures log and produce an
                // empty list, as with GetCalculationRulesAsync.
                return await database.Table<DataCollectorFieldDateCalculationRule>().Where(s => s.DataCollectorFieldReferenceID == dataCollectorFieldReferenceID).ToListAsync();
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
                return new List<DataCollectorFieldDateCalculationRule>();
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        public async Task<DataCollector> GetDataCollectorAsync(int dataCollectorId)
        {
            string methodName = nameof(GetDataCollectorAsync);

            await AcquireSemaphore(methodName);

            try
            {
                // Yields null when no collector has this id, the same as after a logged failure.
                return await database.Table<DataCollector>().Where(s => s.DataCollectorID == dataCollectorId).FirstOrDefaultAsync();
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

        public async Task<List<DataCollectorSection>> GetDataCollectorSectionAsync(string DataCollectorReferenceID)
        {
            string methodName = nameof(GetDataCollectorSectionAsync);

            await AcquireSemaphore(methodName);

            try
            {
                // Returns every section of the collector, with no filtering on visibility.
                return await database.Table<DataCollectorSection>().Where(s => s.DataCollectorReferenceID == DataCollectorReferenceID).ToListAsync();
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
                return new List<DataCollectorSection>();
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        /// <summary>
        /// Get DataCollectorSubmission By Submission StaticReferenceId Id Async
        /// </summary>
        /// <param name="formSubmissionStaticReferenceId">formSubmissionStaticReferenceId</param>
        /// <returns>DataCollectorSubmission</returns>
        public async Task<DataCollectorSubmission> GetDataCollectorSubmissionBySubmissionStaticReferenceIdAsync(Guid formSubmissionStaticReferenceId)
        {
            string methodName = nameof(GetDataCollectorSubmissionBySubmissionStaticReferenceIdAsync);

            await AcquireSemaphore(methodName);

            try
            {
                // Yields null when no submission carries this static reference id, and also after
                // a logged failure.
                return await database.Table<DataCollectorSubmission>().Where(s => s.FormSubmissionStaticReferenceId == formSubmissionStaticReferenceId).FirstOrDefaultAsync();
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

        public async Task<List<DataCollectorField>> GetDataCollectorFieldAsync(string dataCollectorReferenceID, bool isHeaderField)
        {
            string methodName = nameof(GetDataCollectorFieldAsync);

            await AcquireSemaphore(methodName);

            try
            {

                // Hidden fields are excluded, and only the listed columns are read. Any
                // DataCollectorField property not named in this list keeps its default value in
                // the returned objects. The section reference comes from the joined section row.
                string query = @"SELECT 
	                        dcf.DataCollectorFieldReferenceID,
                            dcs.DataCollectorSectionReferenceID,
                            dcf.Title,
                            dcf.UniqueKey,
                            dcf.FieldType,
                            dcf.SortOrder,
                            dcf.IsMandatory,
                            dcf.IsCopyable,
                            dcf.IsHidden,
                            dcf.HeaderLevelIndex,
                            dcf.ToolTipDocumentFileName,
                            dcf.ToolTipText,
                            dcf.GlobalDataFieldId,
                            dcf.TimerDurationInSeconds,
                            dcf.TimerDurationFromFieldReferenceId,
                            dcf.StringSplitIndex,
                            dcf.CalculationConvertToTime,
                            dcf.IncludeInSectionSummary,
                            dcf.LockOncePopulated,
                            dcf.MapType,
                            dcf.GoogleZoomLevel,
                            dcf.DateCalculationExcludeWeekends,
                            dcf.DateCalculationExcludeFirstDay,
							dcf.IsLinkedApp,
							dcf.LinkedAppFormId,
							dcf.LinkedAppResponseFieldValue,
							dcf.LinkedAppLinkedText,
							dcf.LinkedAppSummaryLabelFields,
                            dcf.LocationMovePinDisabled
                        FROM 
                            DataCollectorSection dcs INNER JOIN DataCollectorField dcf ON dcs.DataCollectorSectionReferenceID = dcf.DataCollectorSectionReferenceID
                        WHERE 
                            dcf.IsHidden = 0 AND
	                        dcs.DataCollectorReferenceID = ?";
                // In header mode, the list narrows to fields that have a header level index or are
                // marked for the section summary. Both conditions are ANDed onto the existing
                // WHERE clause.
                if (isHeaderField)
                {
                    query += " AND (dcf.HeaderLevelIndex IS NOT NULL OR dcf.IncludeInSectionSummary = 1)";
                }

                return await database.QueryAsync<DataCollectorField>(query, dataCollectorReferenceID);
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
                return new List<DataCollectorField>();
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        /// <summary>
        /// Runs six separate queries, one per validation table, each limited to visible fields in
        /// the collector's sections. It combines the results into one list of the shared base type.
        /// These queries are not wrapped in a transaction. If any one of them throws, the caller
        /// gets an empty list rather than the results gathered so far.
        /// </summary>
        public async Task<List<DataCollectorFieldValidationBase>> GetDataCollectorFieldValidationsAsync(string dataCollectorReferenceID)
        {
            string methodName = nameof(GetDataCollectorFieldValidationsAsync);

            await AcquireSemaphore(methodName);

            try
            {
                string dateQuery = @"SELECT dcfdv.*
                        FROM DataCollectorSection dcs 
                        INNER JOIN DataCollectorField dcf ON dcs.DataCollectorSectionReferenceID =dcf.DataCollectorSectionReferenceID
                        INNER JOIN DataCollectorFieldDateValidation dcfdv ON dcf.DataCollectorFieldReferenceID = dcfdv.DataCollectorFieldReferenceID
                        WHERE dcf.IsHidden = 0 
                        AND dcs.DataCollectorReferenceID = ?";
                var dateValidation = await database.QueryAsync<DataCollectorFieldDateValidation>(dateQuery, dataCollectorReferenceID);

                string numberQuery = @"SELECT dcfnv.*
                        FROM DataCollectorSection dcs 
                        INNER JOIN DataCollectorField dcf ON dcs.DataCollectorSectionReferenceID =dcf.DataCollectorSectionReferenceID
                        INNER JOIN DataCollectorFieldNumberValidation dcfnv ON dcf.DataCollectorFieldReferenceID = dcfnv.DataCollectorFieldReferenceID
                        WHERE dcf.IsHidden = 0 
                        AND dcs.DataCollectorReferenceID = ?";
                var numberValidation = await database.QueryAsync<DataCollectorFieldNumberValidation>(numberQuery, dataCollectorReferenceID);

                string timeQuery = @"SELECT dcftv.*
                        FROM DataCollectorSection dcs 
                        INNER JOIN DataCollectorField dcf ON dcs.DataCollectorSectionReferenceID =dcf.DataCollectorSectionReferenceID
                        INNER JOIN DataCollectorFieldTimeValidation dcftv ON dcf.DataCollectorFieldReferenceID = dcftv.DataCollectorFieldReferenceID
                        WHERE dcf.IsHidden = 0 
                        AND dcs.DataCollectorReferenceID = ?";
                var timeValidation = await database.QueryAsync<DataCollectorFieldTimeValidation>(timeQuery, dataCollectorReferenceID);

                string photoQuery = @"SELECT dcfpv.*
                        FROM DataCollectorSection dcs 
                        INNER JOIN DataCollectorField dcf ON dcs.DataCollectorSectionReferenceID =dcf.DataCollectorSectionReferenceID
                        INNER JOIN DataCollectorFieldPhotoValidation dcfpv ON dcf.DataCollectorFieldReferenceID = dcfpv.DataCollectorFieldReferenceID
                        WHERE dcf.IsHidden = 0 
                        AND dcs.DataCollectorReferenceID = ?";
                var photoValidation = await database.QueryAsync<DataCollectorFieldPhotoValidation>(photoQuery, dataCollectorReferenceID);

                string textQuery = @"SELECT dcftv.*
                        FROM DataCollectorSection dcs 
                        INNER JOIN DataCollectorField dcf ON dcs.DataCollectorSectionReferenceID = dcf.DataCollectorSectionReferenceID
                        INNER JOIN DataCollectorFieldTextValidation dcftv ON dcf.DataCollectorFieldReferenceID = dcftv.DataCollectorFieldReferenceID
                        WHERE dcf.IsHidden = 0 
                        AND dcs.DataCollectorReferenceID = ?";
                var textValidation = await database.QueryAsync<DataCollectorFieldTextValidation>(textQuery, dataCollectorReferenceID);

                string videoQuery = @"SELECT dcfvv.*
                        FROM DataCollectorSection dcs 
                        INNER JOIN DataCollectorField dcf ON dcs.DataCollectorSectionReferenceID = dcf.DataCollectorSectionReferenceID
                        INNER JOIN DataCollectorFieldVideoValidation dcfvv ON dcf.DataCollectorFieldReferenceID = dcfvv.DataCollectorFieldReferenceID
                        WHERE dcf.IsHidden = 0 
                        AND dcs.DataCollectorReferenceID = ?";
                var videoValidation = await database.QueryAsync<DataCollectorFieldVideoValidation>(videoQuery, dataCollectorReferenceID);

                // The AddRange order fixes the result order by kind: date, number, time, photo,
                // text, then video, with each group in the order its query returned.
                List<DataCollectorFieldValidationBase> retValue = new List<DataCollectorFieldValidationBase>();
                retValue.AddRange(dateValidation);
                retValue.AddRange(numberValidation);
                retValue.AddRange(timeValidation);
                retValue.AddRange(photoValidation);
                retValue.AddRange(textValidation);
                retValue.AddRange(videoValidation);

                return retValue;
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
                return new List<DataCollectorFieldValidationBase>();
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }
    }
}
