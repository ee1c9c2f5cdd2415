/*
 * Stores and reads data-collector drafts and document-distributor data in the local SQLite
 * database through sqlite-net. Every method awaits AcquireSemaphore under its own name before any
 * database work and calls ReleaseSemaphore in a finally block, so the release runs on every exit
 * path, including after an exception. Multi-step writes run inside RunInTransactionAsync, so a
 * failure rolls back the earlier steps of that write. Failures are logged and not rethrown: reads
 * return an empty or sentinel value, and writes simply return. Records with a SyncStatus stay
 * PENDING until a confirm or refresh call marks or replaces them.
 */
using MitaNex.Mobile.Controls;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Interfaces;
using MitaNex.Mobile.Models.Database;
using CommunityToolkit.Maui.Alerts;
using Microsoft.Maui.Devices;
using Newtonsoft.Json;
using Telerik.Data.Core.Fields;
using SQLite;
using System.Linq.Expressions;
using System.Collections;
using System.Collections.Concurrent;
using MitaNex.Mobile.Diagnostics;

namespace MitaNex.Mobile.Repository;

#pragma warning disable CA1416
public partial class MitaNexDatabase : IDatabase, IDisposable
{
    /// <summary>
    /// Loads the saved draft field rows for one submission and wraps each in a
    /// DataCollectorSubmissionField; an exception yields an empty list, so callers cannot tell a
    /// failure from a draft with no fields.
    /// </summary>
    public async Task<List<DataCollectorSubmissionField>> GetDraftDataCollectorSubmissionFieldAsync(string dataCollectorSubmissionLocalReferenceID)
    {
        string methodName = nameof(GetDraftDataCollectorSubmissionFieldAsync);

        await AcquireSemaphore(methodName);
        try
        {
            var activeFields = await database.Table<DraftDataCollectorSubmissionField>()
                .Where(f => f.DataCollectorSubmissionLocalReferenceID == dataCollectorSubmissionLocalReferenceID)
                .ToListAsync();

            return activeFields.Select(s => new DataCollectorSubmissionField(s)).ToList();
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
    /// Same pattern as the field loader, but keyed on the field reference id, so it returns the
    /// draft media attached to one field.
    /// </summary>
    public async Task<List<DataCollectorSubmissionMedia>> GetDraftDataCollectorSubmissionMediaAsync(string dataCollectorSubmissionFieldReferenceID)
    {
        string methodName = nameof(GetDraftDataCollectorSubmissionMediaAsync);

        await AcquireSemaphore(methodName);
        try
        {
            var activeFields = await database.Table<DraftDataCollectorSubmissionMedia>()
                .Where(s => s.DataCollectorSubmissionFieldReferenceID == dataCollectorSubmissionFieldReferenceID)
                .ToListAsync();

            return activeFields.Select(s => new DataCollectorSubmissionMedia(s)).ToList();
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

    public async Task PersistDraftDataCollectorSubmissionAsync(DraftDataCollectorSubmission submission)
    {
        string methodName = nameof(PersistDraftDataCollectorSubmissionAsync);
        // Logged before the semaphore is awaited, so the event is recorded even if the call then
        // waits on another operation.
        LocalDiagnostics.LogEvent($"{methodName} " + submission.DataCollectorSubmissionLocalReferenceID);
        await AcquireSemaphore(methodName);
        try
        {
            // Delete-then-insert keyed on the local reference id acts as an upsert; because both
            // steps share one transaction, a failed insert also undoes the delete and the old
            // draft survives.
            await database.RunInTransactionAsync(tran =>
            {
                tran.Table<DraftDataCollectorSubmission>().Where(f => f.DataCollectorSubmissionLocalReferenceID == submission.DataCollectorSubmissionLocalReferenceID).Delete();

                tran.Insert(submission);
            });
        }
        catch (Exception e)
        {
            Logging.LogException(e);
        }
        finally
        {
            ReleaseSemaphore(methodName);
        }
    }

    public async Task PersistDraftSubmissionFileToSiteAsync(int? appID, string selectedAppName)
    {
        string methodName = nameof(PersistDraftSubmissionFileToSiteAsync);

        await AcquireSemaphore(methodName);
        try
        {
            await database.RunInTransactionAsync(tran =>
            {
                // Takes whichever draft row the table returns first, with no filter, and nothing
                // happens when the table is empty.
                var draftSubmission = tran.Table<DraftDataCollectorSubmission>().FirstOrDefault();
                if (draftSubmission is not null)
                {
                    draftSubmission.SelectedFileFromSiteAppID = appID;
                    draftSubmission.SelectedFileFromSiteAppName = selectedAppName;
                    tran.Update(draftSubmission);
                }
            });
        }
        catch (Exception e)
        {
            Logging.LogException(e);
        }
        finally
        {
            ReleaseSemaphore(methodName);
        }
    }

    public async Task PersistDraftDataCollectorSubmissionFieldAsync(DraftDataCollectorSubmissionField submissionField)
    {
        string methodName = nameof(PersistDraftDataCollectorSubmissionFieldAsync);

        await AcquireSemaphore(methodName);
        try
        {
            await database.RunInTransactionAsync(tran =>
            {
                // A field row is identified by the pair of field reference id and section instance
                // id, so the same field in two repeated-section instances is stored as two
                // separate rows and replacing one leaves the other alone.
                tran.Table<DraftDataCollectorSubmissionField>()
                    .Where(f => f.DataCollectorSubmissionFieldReferenceID == submissionField.DataCollectorSubmissionFieldReferenceID && f.SectionInstanceID == submissionField.SectionInstanceID)
                    .Delete();

                tran.Insert(submissionField);
            });
        }
        catch (Exception e)
        {
            // The extra text records the key values of the row that failed, so the log shows which
            // field and section instance could not be saved.
            Logging.LogException(e, $"{submissionField.UniqueKey} {submissionField.DataCollectorSubmissionFieldReferenceID} {submissionField.SectionInstanceID}");
        }
        finally
        {
            ReleaseSemaphore(methodName);
        }
    }


    public async Task PersistDraftDataCollectorSubmissionMediaAsync(string fieldReferenceId, IEnumerable<DraftDataCollectorSubmissionMedia> submissionMedia)
    {
        string methodName = nameof(PersistDraftDataCollectorSubmissionMediaAsync);

        await AcquireSemaphore(methodName);
        try
        {
            await database.RunInTransactionAsync(tran =>
            {
                // Replaces the whole media set for one field: every existing row for the field
                // goes first, so passing an empty collection clears that field's media.
                tran.Table<DraftDataCollectorSubmissionMedia>()
                    .Where(f => f.DataCollectorSubmissionFieldReferenceID == fieldReferenceId)
                    .Delete();

                tran.InsertAll(submissionMedia, true);
            });
        }
        catch (Exception e)
        {
            Logging.LogException(e);
        }
        finally
        {
            ReleaseSemaphore(methodName);
        }
    }

    public async Task PersistDraftDataCollectorSubmissionRepeatedSectionsAsync(List<DraftDataCollectorSubmissionRepeatedSection> repeatedSections)
    {
        string methodName = nameof(PersistDraftDataCollectorSubmissionRepeatedSectionsAsync);
        await AcquireSemaphore(methodName);
        try
        {
            await database.RunInTransactionAsync(tran =>
            {
                // Clear current in flight inspection section instances.
                tran.DeleteAll<DraftDataCollectorSubmissionRepeatedSection>();

                // The table is emptied first, so after this call it holds exactly the given list;
                // an empty list leaves no repeated sections at all.
                tran.InsertAll(repeatedSections, true);
            });
        }
        catch (Exception e)
        {
            Logging.LogException(e);
        }
        finally
        {
            ReleaseSemaphore(methodName);
        }
    }

    public async Task<string?> GetDocumentDistributorReferenceIdAsync(int appId)
    {
        string methodName = nameof(GetDocumentDistributorReferenceIdAsync);

        await AcquireSemaphore(methodName);
        try
        {
            // Returns null when no distributor has this id and string.Empty when the query throws,
            // so callers that only test for null treat the two cases differently.
            var document = await this.database
                .Table<Models.Database.DocumentDistributor>()
                .Where(d => d.DocumentDistributorID == appId)
                .FirstOrDefaultAsync();
            return document?.DocumentDistributorReferenceId;
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
            return string.Empty;
        }
        finally
        {
            ReleaseSemaphore(methodName);
        }
    }

    public async Task<int> GetDocumentDistributorIdAsync(string documentDistributorReferenceId)
    {
        string methodName = nameof(GetDocumentDistributorIdAsync);

        await AcquireSemaphore(methodName);
        try
        {
            // Any exception, including the one raised when no row matches and the reference id is
            // read from a null result, is logged and -1 is returned.
            var document = await this.database
                 .Table<Models.Database.DocumentDistributor>()
                 .Where(d => d.DocumentDistributorReferenceId == documentDistributorReferenceId)
                 .FirstOrDefaultAsync();
            return document.DocumentDistributorID;
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
            return -1;
        }
        finally
        {
            ReleaseSemaphore(methodName);
        }
    }

    public async Task<IEnumerable<DocumentDistributorDocument>> GetPendingDocumentDistributorDocumentsAsync()
    {
        string methodName = nameof(GetPendingDocumentDistributorDocumentsAsync);

        await AcquireSemaphore(methodName);
        try
        {
            // SQLite keeps booleans as integers, so RequiresUpload = 1 selects the documents
            // flagged for upload.
            return await this.database.QueryAsync<DocumentDistributorDocument>("SELECT * FROM DocumentDistributorDocument WHERE RequiresUpload = 1");
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
            return new List<DocumentDistributorDocument>();
        }
        finally
        {
            ReleaseSemaphore(methodName);
        }
    }

    public async Task<bool> HasDocumentDistributor(string documentDistributorReferenceID)
    {
        string methodName = nameof(HasDocumentDistributor);

        await AcquireSemaphore(methodName);
        try
        {
            // The COUNT result is compared with zero to give a bool; a failed query also returns
            // false.
            return await this.database.ExecuteScalarAsync<int>(
                "SELECT COUNT(*) FROM DocumentDistributor WHERE DocumentDistributorReferenceId = ?",
                documentDistributorReferenceID) > 0;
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

    public async Task<IEnumerable<DocumentDistributor>> GetExistingDocumentDistributorIDsAsync()
    {
        string methodName = nameof(GetExistingDocumentDistributorIDsAsync);

        await AcquireSemaphore(methodName);
        try
        {
            // Only the id column is selected, so each returned object carries just
            // DocumentDistributorId and its other properties keep their default values.
            return await this.database.QueryAsync<DocumentDistributor>("SELECT DocumentDistributorId FROM DocumentDistributor");
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
            return new List<DocumentDistributor>();
        }
        finally
        {
            ReleaseSemaphore(methodName);
        }
    }

    public async Task PersistDocumentDistributor(DocumentDistributor d, IEnumerable<DocumentDistributorFolder> folders, IEnumerable<DocumentDistributorDocument> documents, IEnumerable<DocumentDistributorDocumentKeyword> keywords)
    {
        string methodName = nameof(PersistDocumentDistributor);

        await AcquireSemaphore(methodName);
        try
        {
            // A distributor whose reference id is already stored is skipped entirely, so calling
            // this again with the same version changes nothing, not even folders, documents or
            // keywords.
            var existingAppCount = await this.database.ExecuteScalarAsync<int>(
                "SELECT COUNT(*) FROM DocumentDistributor WHERE DocumentDistributorReferenceId = ?",
                d.DocumentDistributorReferenceId);

            if (existingAppCount == 0)
            {

                await this.database.RunInTransactionAsync(tran =>
                {

                    // Finds every stored version that shares the numeric distributor id; ordering
                    // by Version descending puts the newest previous version first, which is the
                    // one whose documents are carried over.
                    var previousApps = tran.Query<DocumentDistributor>("SELECT DocumentDistributorReferenceId FROM DocumentDistributor WHERE DocumentDistributorID = ? ORDER BY Version DESC", d.DocumentDistributorID);

                    if (previousApps.Count > 0)
                    {
                        // grab the ref id of the previous app
                        var previousRefID = previousApps.First().DocumentDistributorReferenceId;
                        // Only the columns needed for matching and copying are read, so the other
                        // properties of these objects are left at their defaults.
                        var existingDocs = tran.Query<DocumentDistributorDocument>("SELECT DocumentReferenceID, FileName, Created, DocumentInstallDate, Version FROM DocumentDistributorDocument WHERE DocumentDistributorReferenceID = ?", previousRefID);
                        // match the existing doc data with the new doc version.
                        documents = documents.Select(doc =>
                        {
                            // A document keeps its local file name, creation time and install date
                            // only when both its reference id and its version match a stored
                            // document; a new version of a document gets none of the old values.
                            var existingDoc = existingDocs.Where(e => e.DocumentReferenceID == doc.DocumentReferenceID && e.Version == doc.Version).FirstOrDefault();

                            if (existingDoc != null)
                            {
                                doc.FileName = existingDoc.FileName;
                                doc.Created = existingDoc.Created;
                                doc.DocumentInstallDate = existingDoc.DocumentInstallDate;
                            }

                            return doc;
                        });
                    }

                    // The new distributor and its children go in before the old versions are
                    // removed, and all of it sits in one transaction, so a failure at any step
                    // leaves the previous version in place.
                    tran.Insert(d);
                    tran.InsertAll(folders, true);
                    tran.InsertAll(documents, true);

                    // Keywords are replaced due to allow for changes to search criteria
                    foreach (var keyword in keywords)
                        tran.InsertOrReplace(keyword);

                    // Insert the read receipts for the documents that have [FileFromSiteFormSubmissionId]
                    var readReceipts = documents.Where(doc => doc.FileFromSiteFormSubmissionId != null || doc.FileFromSiteOneToManySubmissionGroupId != null);
                    // Each document linked to a form submission or a one-to-many submission group
                    // gets a PENDING read receipt stamped with the current corrected time and time
                    // zone.
                    foreach (var read in readReceipts)
                    {
                        // Find looks up by primary key, so a receipt that already exists for this
                        // document id is left untouched and keeps its original timestamp and
                        // status.
                        if (tran.Find<DocumentDistributorDocumentRead>(read.DocumentReferenceID) is null)
                        {
                            tran.Insert(new DocumentDistributorDocumentRead
                            {
                                DocumentReferenceId = read.DocumentReferenceID,
                                ClientReadTimeStamp = DateTimeHelper.NowCorrected(),
                                ClientReadTimeZone = DateTimeHelper.GetCurrentTimeZone(),
                                SyncStatus = (int)Enums.DatabaseSyncStatusTypeIdentifier.PENDING
                            });
                        }
                    }

                    // Removes each previous version's keywords, documents and folders by UniqueKey
                    // prefix before the distributor row itself; the new row is not hit because its
                    // reference id had no match in the count check above.
                    foreach (var prev in previousApps)
                    {
                        // In LIKE, the underscore matches any single character, so the pattern
                        // matches every key that starts with the reference id and has at least one
                        // more character after it.
                        tran.Execute("DELETE FROM DocumentDistributorDocumentKeyword WHERE UniqueKey LIKE ?", $"{prev.DocumentDistributorReferenceId}_%");
                        tran.Execute("DELETE FROM DocumentDistributorDocument WHERE UniqueKey LIKE ?", $"{prev.DocumentDistributorReferenceId}_%");
                        tran.Execute("DELETE FROM DocumentDistributorFolder WHERE UniqueKey LIKE ?", $"{prev.DocumentDistributorReferenceId}_%");
                        tran.Execute("DELETE FROM DocumentDistributor WHERE DocumentDistributorReferenceId = ?", prev.DocumentDistributorReferenceId);
                    }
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

    public async Task PersistDocument(DocumentDistributorDocument document)
    {
        string methodName = nameof(PersistDocument);

        await AcquireSemaphore(methodName);
        try
        {
            await this.database.RunInTransactionAsync(tran =>
            {

                // InsertOrReplace works on the primary key, so an existing document row with the
                // same key is overwritten as a whole.
                tran.InsertOrReplace(document);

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

    public async Task DeleteDocumentDistributorByIDAsync(int documentDistributorID)
    {
        string methodName = nameof(DeleteDocumentDistributorByIDAsync);

        await AcquireSemaphore(methodName);
        try
        {
            await this.database.RunInTransactionAsync(tran =>
            {
                // Matches every stored version that shares the numeric id, so all versions of the
                // distributor are removed together.
                var existingApps = tran.Table<Models.Database.DocumentDistributor>()
                .Where(d => d.DocumentDistributorID == documentDistributorID);

                if (existingApps.Any())
                {
                    foreach (var a in existingApps)
                    {
                        // Child rows are found through the reference id prefix of their UniqueKey,
                        // so the same prefix deletes run for each version before its distributor
                        // row.
                        tran.Execute("DELETE FROM DocumentDistributorDocumentKeyword WHERE UniqueKey LIKE ?", $"{a.DocumentDistributorReferenceId}_%");
                        tran.Execute("DELETE FROM DocumentDistributorDocument WHERE UniqueKey LIKE ?", $"{a.DocumentDistributorReferenceId}_%");
                        tran.Execute("DELETE FROM DocumentDistributorFolder WHERE UniqueKey LIKE ?", $"{a.DocumentDistributorReferenceId}_%");
                        tran.Execute("DELETE FROM DocumentDistributor WHERE DocumentDistributorReferenceId = ?", a.DocumentDistributorReferenceId);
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

    public async Task RemoveDocumentDistributorAppAsync(int appID)
    {
        string methodName = nameof(RemoveDocumentDistributorAppAsync);

        await AcquireSemaphore(methodName);
        try
        {
            // Create pending actions
            await this.database.InsertAsync(new DocumentDistributorAssignment
            {
                UniqueKey = Guid.NewGuid().ToString(),
                DocumentDistributorId = appID,
                DateTimeAdded = DateTimeHelper.NowCorrected(),
                RemoveAssignment = true,
            });

            // Delete the app
            await this.database.RunInTransactionAsync(tran =>
            {
                // Same cascade as DeleteDocumentDistributorByIDAsync: every version with this id
                // loses its keywords, documents, folders and distributor row.
                var existingApps = tran.Table<Models.Database.DocumentDistributor>()
                .Where(d => d.DocumentDistributorID == appID);

                if (existingApps.Any())
                {
                    foreach (var a in existingApps)
                    {
                        tran.Execute("DELETE FROM DocumentDistributorDocumentKeyword WHERE UniqueKey LIKE ?", $"{a.DocumentDistributorReferenceId}_%");
                        tran.Execute("DELETE FROM DocumentDistributorDocument WHERE UniqueKey LIKE ?", $"{a.DocumentDistributorReferenceId}_%");
                        tran.Execute("DELETE FROM DocumentDistributorFolder WHERE UniqueKey LIKE ?", $"{a.DocumentDistributorReferenceId}_%");
                        tran.Execute("DELETE FROM DocumentDistributor WHERE DocumentDistributorReferenceId = ?", a.DocumentDistributorReferenceId);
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

    public async Task AssignDocumentDistributorAppAsync(int appID, int[] userIds)
    {
        string methodName = nameof(AssignDocumentDistributorAppAsync);

        await AcquireSemaphore(methodName);
        try
        {
            // Create pending actions
            foreach (var userID in userIds)
            {
                await this.database.InsertAsync(new DocumentDistributorAssignment
                {
                    UniqueKey = Guid.NewGuid().ToString(),
                    DocumentDistributorId = appID,
                    DateTimeAdded = DateTimeHelper.NowCorrected(),
                    RemoveAssignment = false,
                    AssignToUserId = userID,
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

    public async Task AssignDataCollectorAppAsync(int appID, int[] userIds)
    {
        string methodName = nameof(AssignDataCollectorAppAsync);

        await AcquireSemaphore(methodName);
        try
        {
            // Create pending actions
            foreach (var userID in userIds)
            {
                await this.database.InsertAsync(new DataCollectorAssignment()
                {
                    UniqueKey = Guid.NewGuid().ToString(),
                    DataCollectorId = appID,
                    DateTimeAdded = DateTimeHelper.NowCorrected(),
                    RemoveAssignment = false,
                    AssignToUserId = userID,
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

    public async Task<IEnumerable<DocumentDistributorDocumentRead>> GetPendingDocumentReadReceiptsAsync()
    {
        string methodName = nameof(GetPendingDocumentReadReceiptsAsync);

        await AcquireSemaphore(methodName);
        try
        {
            // Receipts whose document is no longer stored are purged first, so the list returned
            // covers only documents still on the device.
            await this.database.ExecuteAsync("DELETE FROM DocumentDistributorDocumentRead WHERE DocumentReferenceId NOT IN ( SELECT DocumentReferenceID FROM DocumentDistributorDocument )");

            // Only PENDING receipts are returned; rows marked POST_COMPLETE by the confirm method
            // are left out.
            return await this.database.QueryAsync<DocumentDistributorDocumentRead>("SELECT * FROM DocumentDistributorDocumentRead WHERE SyncStatus = ?", (int)Enums.DatabaseSyncStatusTypeIdentifier.PENDING);
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
            return new List<DocumentDistributorDocumentRead>();
        }
        finally
        {
            ReleaseSemaphore(methodName);
        }
    }

    public async Task ConfirmSyncPendingDocumentReadReceiptsAsync(string documentReferenceID)
    {
        string methodName = nameof(ConfirmSyncPendingDocumentReadReceiptsAsync);

        await AcquireSemaphore(methodName);
        try
        {
            // Marks every receipt for the document as POST_COMPLETE, so it no longer appears among
            // the pending receipts; an unknown id updates no rows.
            await this.database.ExecuteAsync("UPDATE DocumentDistributorDocumentRead SET SyncStatus = ? WHERE DocumentReferenceId = ?", (int)Enums.DatabaseSyncStatusTypeIdentifier.POST_COMPLETE, documentReferenceID);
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

    public async Task PersistDocumentReadReceiptsAsync(IEnumerable<DocumentDistributorDocumentRead> readReceipts)
    {
        string methodName = nameof(PersistDocumentReadReceiptsAsync);

        await AcquireSemaphore(methodName);
        try
        {
            await this.database.RunInTransactionAsync(tran =>
            {
                // Only non-pending receipts are cleared, so local reads that have not yet been
                // sent survive the refresh; the enum value is an integer constant built into the
                // SQL text.
                tran.Execute($"DELETE FROM DocumentDistributorDocumentRead WHERE SyncStatus <> {(int)Enums.DatabaseSyncStatusTypeIdentifier.PENDING}");
                foreach (var r in readReceipts)
                {
                    // An incoming receipt with the same primary key as a surviving pending row
                    // replaces that row, pending status included.
                    tran.InsertOrReplace(r);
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

    public async Task SetDocumentReadAsync(string documentReferenceId, DateTime readDateTime)
    {
        string methodName = nameof(SetDocumentReadAsync);

        await AcquireSemaphore(methodName);
        try
        {
            await this.database.RunInTransactionAsync(tran =>
            {
                // A receipt is written only the first time a document is read, so later reads
                // never move the stored timestamp.
                if (tran.Find<DocumentDistributorDocumentRead>(documentReferenceId) is null)
                {
                    tran.Insert(new DocumentDistributorDocumentRead
                    {
                        DocumentReferenceId = documentReferenceId,
                        ClientReadTimeStamp = readDateTime,
                        ClientReadTimeZone = DateTimeHelper.GetCurrentTimeZone(),
                        SyncStatus = (int)Enums.DatabaseSyncStatusTypeIdentifier.PENDING
                    });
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

    public async Task PersistFavouritesAsync(IEnumerable<DocumentDistributorFavouriteDocument> favourites)
    {
        string methodName = nameof(PersistFavouritesAsync);

        await AcquireSemaphore(methodName);
        try
        {
            await this.database.RunInTransactionAsync(tran =>
            {
                // Same refresh rule as read receipts: rows synced earlier are dropped, PENDING
                // favourites are kept, and incoming favourites are inserted or replace rows with
                // the same key.
                tran.Execute($"DELETE FROM DocumentDistributorFavouriteDocument WHERE SyncStatus <> {(int)Enums.DatabaseSyncStatusTypeIdentifier.PENDING}");
                foreach (var f in favourites)
                {
                    tran.InsertOrReplace(f);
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

    public async Task<IEnumerable<DocumentDistributorFavouriteDocument>> GetPendingDocumentFavouritesAsync()
    {
        string methodName = nameof(GetPendingDocumentFavouritesAsync);

        await AcquireSemaphore(methodName);
        try
        {
            // Returns the favourites still waiting to be sent, that is, rows whose SyncStatus is
            // PENDING.
            return await this.database.QueryAsync<DocumentDistributorFavouriteDocument>("SELECT * FROM DocumentDistributorFavouriteDocument WHERE SyncStatus = ?", (int)Enums.DatabaseSyncStatusTypeIdentifier.PENDING);
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
            return new List<DocumentDistributorFavouriteDocument>();
        }
        finally
        {
            ReleaseSemaphore(methodName);
        }
    }
}
