/*
 * Data-access methods on the async SQLite connection, grouped around tooltip document tracking,
 * the per-user Configuration row, schema creation and generic row writes. Every method passes its
 * own name to AcquireSemaphore before touching the database and to ReleaseSemaphore in a finally
 * block, so each acquire is paired with a release even when the work throws or returns early.
 * Exceptions are logged and swallowed, never rethrown. Callers therefore get an empty list, false,
 * null or a silent no-op on failure, and cannot tell a failure apart from "nothing found". Tooltip
 * files are tracked by filename: one method finds undownloaded ones, one marks a filename
 * downloaded everywhere, and one checks whether any table still references it.
 */
using MitaNex.Mobile.Constants;
using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Interfaces;
using MitaNex.Mobile.Models.Database;
using MitaNex.Mobile.Models.Database.Extensions;
using SQLite;
using System.Linq.Expressions;
using DataCollectorSubmissionField = MitaNex.Mobile.Models.Database.DataCollectorSubmissionField;
using DataCollectorSubmissionMedia = MitaNex.Mobile.Models.Database.DataCollectorSubmissionMedia;
using DocumentDistributorDocument = MitaNex.Mobile.Models.Database.DocumentDistributorDocument;
using GlobalDataFieldOption = MitaNex.Mobile.Models.Database.GlobalDataFieldOption;

namespace MitaNex.Mobile.Repository;

public partial class MitaNexDatabase : IDatabase, IDisposable
{
    #region Tooltip documents

    /// <summary>
    /// With an id, returns the undownloaded tooltip files of that data collector's sections and
    /// fields; without one, returns only alert tooltips, so collector and alert tooltips need
    /// separate calls. Column aliases map each row onto ToolTipDocument, and AppType is a literal
    /// that tells the two origins apart. IFNULL makes a null filename count as empty (excluded) and
    /// a null flag count as not downloaded. Section rows are added before field rows, so when both
    /// share "a.pdf" the dedup keeps the section entry.
    /// </summary>
    public async Task<List<ToolTipDocument>> GetUnsyncedTooltipDocumentsAsync(int? dataCollectorId)
    {
        //Holds tooltip documents from Data collector sections, fields and alerts
        List<ToolTipDocument> result = new List<ToolTipDocument>();

        // The same string goes to both AcquireSemaphore and ReleaseSemaphore, so keep the two uses
        // identical if the name changes.
        string methodName = "GetUnsyncedTooltipDocumentsAsync";
        await AcquireSemaphore(methodName);
        try
        {
            // A null id skips the collector queries entirely and reads alerts instead.
            if (dataCollectorId.HasValue)
            {
                //Tooltips of given Data collector
                result.AddRange(await database.QueryAsync<ToolTipDocument>(@"  SELECT s.ToolTipDocumentFileName AS DocumentFilename, d.DataCollectorReferenceID AS AppReferenceId, 'DataCollector' AS AppType
                        FROM DataCollector d
                        INNER JOIN DataCollectorSection s ON d.DataCollectorReferenceID = s.DataCollectorReferenceID
                        WHERE IFNULL(s.ToolTipDocumentFileName, '') != '' AND IFNULL(s.ToolTipDocumentDownloaded, 0) = 0
                        AND d.DataCollectorID = ?", dataCollectorId));

                // Fields are reached only through their section, so a field whose section
                // reference has no matching section row is not returned.
                result.AddRange(await database.QueryAsync<ToolTipDocument>(@"  SELECT f.ToolTipDocumentFileName AS DocumentFilename, d.DataCollectorReferenceID AS AppReferenceId, 'DataCollector' AS AppType
                        FROM DataCollector d
                        INNER JOIN DataCollectorSection s ON d.DataCollectorReferenceID = s.DataCollectorReferenceID
                        INNER JOIN DataCollectorField f ON s.DataCollectorSectionReferenceID = f.DataCollectorSectionReferenceID
                        WHERE IFNULL(f.ToolTipDocumentFileName, '') != '' AND IFNULL(f.ToolTipDocumentDownloaded, 0) = 0
                        AND d.DataCollectorID = ?", dataCollectorId));
            }
            else
            {
                //Alert tooltips
                result.AddRange(await database.QueryAsync<ToolTipDocument>(@"  SELECT a.ToolTipDocumentFileName AS DocumentFilename, a.AlertID AS AppReferenceId, 'Alert' AS AppType
                        FROM Alert a
                        WHERE IFNULL(a.ToolTipDocumentFileName, '') != '' AND IFNULL(a.ToolTipDocumentDownloaded, 0) = 0"));
            }
        }
        catch (Exception ex)
        {
            // A failure in the second query leaves the section results already added, so a partial
            // list is still deduplicated and returned.
            Logging.LogException(ex);
        }
        finally
        {
            ReleaseSemaphore(methodName);
        }

        //Section with same filename can appear more than once in results. Need to remove duplicates.
        return result.GroupBy(d => d.DocumentFilename)
                     .Select(d => d.First()).ToList();
    }

    /// <summary>
    /// The key is built as distributor id, underscore, document id; for example "12" and "7" give
    /// "12_7", so the argument order matters. If no row has that key, nothing changes and no error
    /// is raised.
    /// </summary>
    public async Task UpdateDocumentFileNameAsync(string documentReferenceId, string documentDistributorReferenceID, string fileName)
    {
        string methodName = "UpdateDocumentFileNameAsync";
        await AcquireSemaphore(methodName);
        try
        {
            await database.ExecuteAsync("UPDATE DocumentDistributorDocument SET FileName = ? WHERE UniqueKey = ?", fileName, $"{documentDistributorReferenceID}_{documentReferenceId}");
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
    /// Because matching is by filename alone, one download marks every section, field and alert
    /// that shares the file. This fits the dedup by filename in GetUnsyncedTooltipDocumentsAsync.
    /// </summary>
    public async Task ConfirmToolTipDocumentDownloadAsync(string filename)
    {
        string methodName = "ConfirmToolTipDocumentDownloadAsync";
        await AcquireSemaphore(methodName);
        try
        {
            // The three updates run in one transaction, so either all three tables are flagged or,
            // on failure, none are.
            await database.RunInTransactionAsync((tran) =>
            {
                tran.Execute("UPDATE DataCollectorSection SET ToolTipDocumentDownloaded = 1 WHERE ToolTipDocumentFileName = ?", filename);
                tran.Execute("UPDATE DataCollectorField SET ToolTipDocumentDownloaded = 1 WHERE ToolTipDocumentFileName = ?", filename);
                tran.Execute("UPDATE Alert SET ToolTipDocumentDownloaded = 1 WHERE ToolTipDocumentFileName = ?", filename);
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
    /// Checks documents, sections, fields and alerts in that order and returns true at the first
    /// table that references the filename. A false result means no table references it, or the
    /// lookup failed.
    /// </summary>
    public async Task<bool> HasDocumentFilenameAsync(string filename)
    {
        string methodName = "HasDocumentFilenameAsync";
        await AcquireSemaphore(methodName);
        try
        {
            //Document
            if (await database.Table<DocumentDistributorDocument>().Where(m => m.FileName == filename).CountAsync() > 0)
            {
                return true;
            }

            //Data collector section
            if (await database.Table<DataCollectorSection>().Where(s => s.ToolTipDocumentFileName == filename).CountAsync() > 0)
            {
                return true;
            }
            //Data collector field
            if (await database.Table<DataCollectorField>().Where(f => f.ToolTipDocumentFileName == filename).CountAsync() > 0)
            {
                return true;
            }

            //Alert
            if (await database.Table<Alert>().Where(a => a.ToolTipDocumentFileName == filename).CountAsync() > 0)
            {
                return true;
            }

            return false;
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
            // A failure reads as "not referenced", the same answer as a real absence.
            return false;
        }
        finally
        {
            // Runs after every return inside the try block, so each early true still releases.
            ReleaseSemaphore(methodName);
        }
    }
    #endregion

    /// <summary>
    /// Works on the first Configuration row rather than looking one up by user name, unlike the
    /// setters below. If the table has no row, it inserts a new one holding only the timestamp.
    /// Either way, the stored value is the corrected current time converted to UTC.
    /// </summary>
    public async Task SetClearUnreadDateTime()
    {
        string methodName = "SetClearUnreadDateTime";
        await AcquireSemaphore(methodName);
        try
        {
            var configuration = await database.Table<Configuration>().FirstOrDefaultAsync();
            if (configuration is null)
            {
                configuration = new Configuration();
                configuration.ClearUnreadDateTime = DateTimeHelper.NowCorrected().ToUniversalTime();
                await database.InsertAsync(configuration);
                return;
            }

            configuration.ClearUnreadDateTime = DateTimeHelper.NowCorrected().ToUniversalTime();
            await database.UpdateAsync(configuration);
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
    /// Finds the Configuration row whose primary key is the current user name; if there is none,
    /// nothing is written and no error is raised. The read and the update run inside one
    /// transaction.
    /// </summary>
    public async Task SetCurrentWorkflowDateAsync(DateTime workflowDate)
    {
        string methodName = "SetCurrentWorkflowDateAsync";
        await AcquireSemaphore(methodName);
        try
        {
            await database.RunInTransactionAsync((tran) =>
            {
                var config = tran.Find<Configuration>(ApplicationVariable.CurrentUserName);
                if (config is not null)
                {
                    config.CurrentWorkflowDate = workflowDate;
                    tran.Update(config);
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
    /// Same lookup-and-update pattern as the workflow date setter. The value is stored as passed,
    /// with no UTC conversion.
    /// </summary>
    public async Task SetOnSleepDateTimeAsync(DateTime onSleepDateTime)
    {
        string methodName = "SetOnSleepDateTimeAsync";
        await AcquireSemaphore(methodName);
        try
        {
            await database.RunInTransactionAsync((tran) =>
            {
                var config = tran.Find<Configuration>(ApplicationVariable.CurrentUserName);
                if (config is not null)
                {
                    config.OnSleepDateTime = onSleepDateTime;
                    tran.Update(config);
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
    /// Same pattern again for the support-log flag. A missing row for the current user is a silent
    /// no-op.
    /// </summary>
    public async Task SetSendSupportLog(bool value)
    {
        string methodName = "SetSendSupportLog";
        await AcquireSemaphore(methodName);
        try
        {
            await database.RunInTransactionAsync((tran) =>
            {
                var config = tran.Find<Configuration>(ApplicationVariable.CurrentUserName);
                if (config is not null)
                {
                    config.SendSupportLog = value;
                    tran.Update(config);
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
    /// Runs sqlite-net CreateTableAsync once for each listed entity type. That call creates a
    /// missing table and adds columns for new properties, so a new entity type takes effect only
    /// once it is added to this array.
    /// </summary>
    public async Task CreateOrUpdateAllTables()
    {
        string methodName = "CreateOrUpdateAllTables";
        await AcquireSemaphore(methodName);
        try
        {
            var tableTypes = new Type[]
            {
                typeof(Alert),
                typeof(AppSortOrder),
                typeof(AppVersion),
                typeof(Configuration),
                typeof(DataCollector),
                typeof(DataCollectorField),
                typeof(DataCollectorOption),
                typeof(DataCollectorSection),
                typeof(DataCollectorFileFromSiteFolder),
                typeof(DataCollectorSubmission),
                typeof(DataCollectorSubmissionAssignmentAlert),
                typeof(DataCollectorSubmissionField),
                typeof(DataCollectorSubmissionMedia),
                typeof(DocumentDistributor),
                typeof(DocumentDistributorDocument),
                typeof(DocumentDistributorDocumentKeyword),
                typeof(DocumentDistributorFolder),
                typeof(DocumentDistributorDocumentRead),
                typeof(DocumentDistributorFavouriteDocument),
                typeof(DraftDataCollectorSubmission),
                typeof(DraftDataCollectorSubmissionField),
                typeof(DraftDataCollectorSubmissionMedia),
                typeof(GlobalDataField),
                typeof(GlobalDataFieldOption),
                typeof(GlobalDataFieldCascadingOption),
                typeof(GlobalDataFieldCascadingColumn),
                typeof(RemovedDataCollectorSubmission),
                typeof(AppUser),
                typeof(AppUserPermission),
                typeof(DocumentDistributorAssignment),
                typeof(DataCollectorAssignment),
                typeof(DataCollectorFieldDateValidation),
                typeof(DataCollectorFieldNumberValidation),
                typeof(DataCollectorFieldTimeValidation),
                typeof(DataCollectorFieldPhotoValidation),
                typeof(DataCollectorFieldTextValidation),
                typeof(DataCollectorFieldVideoValidation),
                typeof(DataCollectorBranchingRule),
                typeof(DataCollectorSubmissionRepeatedSection),
                typeof(DraftDataCollectorSubmissionRepeatedSection),
                typeof(DataCollectorFieldCalculationRule),
                typeof(DataCollectorFieldDateCalculationRule)
            };
            // Tables are created one at a time. An exception ends the loop, so the types after the
            // failing one are not created in this call.
            foreach (var type in tableTypes)
            {
                await database.CreateTableAsync(type);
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

    /// <summary>
    /// Runs the caller's action against the synchronous connection inside a transaction, and the
    /// action should do its work through the connection it receives. If the action throws,
    /// sqlite-net rolls back the transaction, and the exception is logged here rather than reaching
    /// the caller.
    /// </summary>
    public async Task ExecuteTransaction(Action<SQLiteConnection> executeAction)
    {
        string methodName = "ExecuteTransaction";
        await AcquireSemaphore(methodName);
        try
        {
            await database.RunInTransactionAsync((tran) =>
            {
                executeAction.Invoke(tran);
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
    /// Returns the first Configuration row, or null when the table is empty, missing or unreadable.
    /// </summary>
    public async Task<Configuration> ReadConfigurationAsync()
    {
        string methodName = "ReadConfigurationAsync";
        await AcquireSemaphore(methodName);
        try
        {
            return await database.Table<Configuration>().FirstOrDefaultAsync();
        }
        catch (SQLiteException se)
        {
            //Table creation may take longer than the first data creation (CreateOrUpdateAllTables())
            //The first configuration check may happen too early, exception is normal in this case
            if (!se.Message.Contains("no such table"))
            {
                // Matches SQLite's "no such table" error text, so only a missing table skips
                // logging; any other SQLite error is still logged.
                Logging.LogException(se);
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

    /// <summary>
    /// Looks up AppVersion by primary key equal to the build string; FindAsync yields null when no
    /// row matches.
    /// </summary>
    public async Task<AppVersion> ReadAppVersionByBuildAsync(string build)
    {
        string methodName = "ReadAppVersionByBuildAsync";
        await AcquireSemaphore(methodName);
        try
        {
            return await database.FindAsync<AppVersion>(build);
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
    /// Updates the row that has the entity's primary key. Errors are logged, not returned.
    /// </summary>
    public async Task UpdateAsync<T>(T entity) where T : class
    {
        string methodName = "UpdateAsync";
        await AcquireSemaphore(methodName);
        try
        {
            await database.UpdateAsync(entity);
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
    /// A failed insert, such as one with a duplicate primary key, is logged and the caller
    /// continues unaware.
    /// </summary>
    public async Task InsertAsync<T>(T entity) where T : class
    {
        string methodName = "InsertAsync";
        await AcquireSemaphore(methodName);
        try
        {
            await database.InsertAsync(entity);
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
    /// A row with the same primary key is replaced as a whole, so columns not set on the entity
    /// take the entity's current values.
    /// </summary>
    public async Task InsertOrReplaceAsync<T>(T entity) where T : class
    {
        string methodName = "InsertOrReplaceAsync";
        await AcquireSemaphore(methodName);
        try
        {
            await database.InsertOrReplaceAsync(entity);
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
    /// Deletes submission media and field rows whose local submission reference has no row in
    /// DataCollectorSubmission; draft tables are not touched. The two deletes are not in a
    /// transaction, so the media delete can commit even if the field delete fails. Under SQL NOT IN
    /// rules, a row whose own reference is NULL is never deleted.
    /// </summary>
    public async Task DeleteUnreferencedRecords()
    {
        string methodName = "DeleteUnreferencedRecords";
        await AcquireSemaphore(methodName);
        try
        {
            //Delete data collector submission media that has no submissions
            await database.ExecuteAsync(@"DELETE FROM DataCollectorSubmissionMedia WHERE DataCollectorSubmissionLocalReferenceID NOT IN ( SELECT DataCollectorSubmissionLocalReferenceID FROM DataCollectorSubmission )");

            //Delete data collector submission field that has no submissions
            await database.ExecuteAsync(@"DELETE FROM DataCollectorSubmissionField WHERE DataCollectorSubmissionLocalReferenceID NOT IN ( SELECT DataCollectorSubmissionLocalReferenceID FROM DataCollectorSubmission )");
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
