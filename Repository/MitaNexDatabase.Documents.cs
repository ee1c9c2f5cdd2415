/*
 * Reads and writes the document library tables: documents, folders, favourites and pending
 * assignments. Every method holds the shared semaphore for its whole body, releases it in finally,
 * and logs any exception instead of throwing, so callers get an empty or default result on error.
 * Document queries append their own WHERE and ORDER BY to DocumentSelect. Favourite changes are
 * stored as PENDING rows and are settled when sync confirms them.
 */
using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Enums;
using MitaNex.Mobile.Interfaces;
using MitaNex.Mobile.Models.Database;

namespace MitaNex.Mobile.Repository;

public partial class MitaNexDatabase : IDatabase, IDisposable
{
    #region Documents

    /// <summary>
    /// Must end without a WHERE clause, since callers append one. The INNER JOIN drops documents
    /// whose distributor is not stored, while the LEFT joins keep documents with no folder, read or
    /// favourite row. IsFavourite is 1 only for a favourite row not marked deleted.
    /// FileFromSiteSubmissionIsDownloaded is true when any submission not deleted in the app
    /// matches the document's submission by ID or by reference ID.
    /// </summary>
    private const string DocumentSelect = @"
        SELECT d.*,
            dd.DocumentDistributorID AS AppID,
            dd.Name AS AppName,
            f.Name AS FolderName,
            r.ClientReadTimeStamp,
            CASE WHEN fav.DocumentReferenceId IS NOT NULL AND fav.IsDeleted = 0 THEN 1 ELSE 0 END AS IsFavourite,
            EXISTS (SELECT 1 FROM DataCollectorSubmission s
                    WHERE s.IsDeletedInApp = 0
                    AND (s.DataCollectorSubmissionID = d.FileFromSiteFormSubmissionId
                        OR s.DataCollectorSubmissionReferenceID = d.FileFromSiteFormSubmissionReferenceId)) AS FileFromSiteSubmissionIsDownloaded
        FROM DocumentDistributorDocument d
        INNER JOIN DocumentDistributor dd ON dd.DocumentDistributorReferenceId = d.DocumentDistributorReferenceId
        LEFT OUTER JOIN DocumentDistributorFolder f ON f.DocumentDistributorFolderReferenceId = d.DocumentDistributorFolderReferenceId
            AND f.DocumentDistributorReferenceId = d.DocumentDistributorReferenceId
        LEFT OUTER JOIN DocumentDistributorDocumentRead r ON r.DocumentReferenceId = d.DocumentReferenceID
        LEFT OUTER JOIN DocumentDistributorFavouriteDocument fav ON fav.DocumentReferenceId = d.DocumentReferenceID";

    /// <summary>
    /// When the same document is stored under several distributor rows, the one with the highest
    /// Version wins. No match, or an error, gives null.
    /// </summary>
    public async Task<Models.Database.Extensions.DocumentDistributorDocument> GetDocumentPropertiesAsync(string documentReferenceID)
    {
        string methodName = nameof(GetDocumentPropertiesAsync);

        await AcquireSemaphore(methodName);
        try
        {
            var documents = await database.QueryAsync<Models.Database.Extensions.DocumentDistributorDocument>(
                $"{DocumentSelect} WHERE d.DocumentReferenceID = ? ORDER BY dd.Version DESC LIMIT 1", documentReferenceID);

            return documents.FirstOrDefault();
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
    /// Folders are sorted by SortOrder and then Name, and documents by Name. On error both lists
    /// come back empty, even if the folder query had already succeeded.
    /// </summary>
    public async Task<(List<DocumentDistributorFolder>, List<Models.Database.Extensions.DocumentDistributorDocument>)> GetFolderAndDocumentsForAppAsync(int appId)
    {
        string methodName = nameof(GetFolderAndDocumentsForAppAsync);

        await AcquireSemaphore(methodName);
        try
        {
            var folders = await database.QueryAsync<DocumentDistributorFolder>(@"
                SELECT f.*
                FROM DocumentDistributorFolder f
                INNER JOIN DocumentDistributor dd ON dd.DocumentDistributorReferenceId = f.DocumentDistributorReferenceId
                WHERE dd.DocumentDistributorID = ?
                ORDER BY f.SortOrder, f.Name", appId);

            var documents = await database.QueryAsync<Models.Database.Extensions.DocumentDistributorDocument>(
                $"{DocumentSelect} WHERE dd.DocumentDistributorID = ? ORDER BY d.Name", appId);

            return (folders, documents);
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
            return (new List<DocumentDistributorFolder>(), new List<Models.Database.Extensions.DocumentDistributorDocument>());
        }
        finally
        {
            ReleaseSemaphore(methodName);
        }
    }

    /// <summary>
    /// Filters by folder reference alone; a null argument matches nothing, because SQL's = never
    /// matches NULL.
    /// </summary>
    public async Task<List<Models.Database.Extensions.DocumentDistributorDocument>> GetDocumentsInFolder(string folderReferenceId)
    {
        string methodName = nameof(GetDocumentsInFolder);

        await AcquireSemaphore(methodName);
        try
        {
            return await database.QueryAsync<Models.Database.Extensions.DocumentDistributorDocument>(
                $"{DocumentSelect} WHERE d.DocumentDistributorFolderReferenceId = ? ORDER BY d.Name", folderReferenceId);
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
            return new List<Models.Database.Extensions.DocumentDistributorDocument>();
        }
        finally
        {
            ReleaseSemaphore(methodName);
        }
    }

    /// <summary>
    /// Compares folder names with surrounding spaces trimmed and ASCII case ignored, so " Reports "
    /// matches "reports". A null name is sent as an empty string and matches only blank names.
    /// GroupBy keeps one name per ID so that a repeated ID cannot make ToDictionary throw.
    /// </summary>
    public async Task<IDictionary<int, string>> GetFileFromSiteDataCollectorsForFolderAsync(string folderName)
    {
        string methodName = nameof(GetFileFromSiteDataCollectorsForFolderAsync);

        await AcquireSemaphore(methodName);
        try
        {
            var dataCollectors = await database.QueryAsync<DataCollector>(@"
                SELECT DISTINCT dc.DataCollectorID, dc.Name
                FROM DataCollectorFileFromSiteFolder ff
                INNER JOIN DataCollector dc ON dc.DataCollectorID = ff.DataCollectorID
                WHERE dc.HideFromUser = 0 AND dc.FileFromSiteEnabled = 1
                AND TRIM(ff.FolderName) = TRIM(?) COLLATE NOCASE
                ORDER BY dc.Name", folderName ?? string.Empty);

            return dataCollectors
                .GroupBy(dc => dc.DataCollectorID)
                .ToDictionary(g => g.Key, g => g.First().Name);
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
            return new Dictionary<int, string>();
        }
        finally
        {
            ReleaseSemaphore(methodName);
        }
    }

    /// <summary>
    /// A document counts as unread when it has no read row and was installed after the latest
    /// ClearUnreadDateTime in Configuration. An empty Configuration makes MAX return NULL, so the
    /// bound falls to 0. Results are ordered newest install first.
    /// </summary>
    public async Task<List<Models.Database.Extensions.DocumentDistributorDocument>> GetUnreadDocumentsAsync()
    {
        string methodName = nameof(GetUnreadDocumentsAsync);

        await AcquireSemaphore(methodName);
        try
        {
            return await database.QueryAsync<Models.Database.Extensions.DocumentDistributorDocument>($@"
                {DocumentSelect}
                WHERE r.DocumentReferenceId IS NULL
                AND d.DocumentInstallDate > IFNULL((SELECT MAX(ClearUnreadDateTime) FROM Configuration), 0)
                ORDER BY d.DocumentInstallDate DESC, d.Name");
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
            return new List<Models.Database.Extensions.DocumentDistributorDocument>();
        }
        finally
        {
            ReleaseSemaphore(methodName);
        }
    }

    /// <summary>
    /// Searches for the trimmed text anywhere in the name or in any keyword, so "pump" becomes
    /// "%pump%". Null or blank text gives "%%", which matches every non-null name or keyword.
    /// SQLite LIKE ignores ASCII case, and % or _ typed by the user act as wildcards.
    /// </summary>
    public async Task<List<Models.Database.Extensions.DocumentDistributorDocument>> SearchDocumentsAsync(string searchText)
    {
        string methodName = nameof(SearchDocumentsAsync);

        await AcquireSemaphore(methodName);
        try
        {
            string pattern = $"%{searchText?.Trim()}%";

            return await database.QueryAsync<Models.Database.Extensions.DocumentDistributorDocument>($@"
                {DocumentSelect}
                WHERE d.Name LIKE ?
                OR d.DocumentReferenceID IN (SELECT k.DocumentReferenceID FROM DocumentDistributorDocumentKeyword k WHERE k.Keyword LIKE ?)
                ORDER BY d.Name", pattern, pattern);
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
            return new List<Models.Database.Extensions.DocumentDistributorDocument>();
        }
        finally
        {
            ReleaseSemaphore(methodName);
        }
    }

    /// <summary>
    /// Unsynced means no file name is stored, whether null or empty, and no upload is flagged.
    /// </summary>
    public async Task<List<Models.Database.Extensions.DocumentDistributorDocument>> GetUnsyncedDocumentsAsync()
    {
        string methodName = nameof(GetUnsyncedDocumentsAsync);

        await AcquireSemaphore(methodName);
        try
        {
            return await database.QueryAsync<Models.Database.Extensions.DocumentDistributorDocument>($@"
                {DocumentSelect}
                WHERE IFNULL(d.FileName, '') = '' AND d.RequiresUpload = 0
                ORDER BY d.DocumentInstallDate DESC");
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
            return new List<Models.Database.Extensions.DocumentDistributorDocument>();
        }
        finally
        {
            ReleaseSemaphore(methodName);
        }
    }

    #endregion

    #region Favourites

    /// <summary>
    /// Filtering on fav.IsDeleted in WHERE drops rows where the LEFT JOIN found no favourite, so
    /// only documents with a live favourite row are returned.
    /// </summary>
    public async Task<List<Models.Database.Extensions.DocumentDistributorDocument>> GetFavouriteDocumentsAsync()
    {
        string methodName = nameof(GetFavouriteDocumentsAsync);

        await AcquireSemaphore(methodName);
        try
        {
            return await database.QueryAsync<Models.Database.Extensions.DocumentDistributorDocument>(
                $"{DocumentSelect} WHERE fav.IsDeleted = 0 ORDER BY d.Name");
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
            return new List<Models.Database.Extensions.DocumentDistributorDocument>();
        }
        finally
        {
            ReleaseSemaphore(methodName);
        }
    }

    /// <summary>
    /// Joining to the document table means favourite rows whose document is no longer stored are
    /// not counted.
    /// </summary>
    public async Task<bool> HasFavouriteDocuments()
    {
        string methodName = nameof(HasFavouriteDocuments);

        await AcquireSemaphore(methodName);
        try
        {
            return await database.ExecuteScalarAsync<int>(@"
                SELECT COUNT(*)
                FROM DocumentDistributorFavouriteDocument fav
                INNER JOIN DocumentDistributorDocument d ON d.DocumentReferenceID = fav.DocumentReferenceId
                WHERE fav.IsDeleted = 0") > 0;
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
    /// Unfavouriting is written as a row with IsDeleted set rather than being removed, so that sync
    /// can send the removal. Both cases are marked PENDING.
    /// </summary>
    public async Task SetFavouriteStatusAsync(string documentReferenceId, bool isFavourite)
    {
        string methodName = nameof(SetFavouriteStatusAsync);

        await AcquireSemaphore(methodName);
        try
        {
            await database.InsertOrReplaceAsync(new DocumentDistributorFavouriteDocument
            {
                DocumentReferenceId = documentReferenceId,
                IsDeleted = !isFavourite,
                SyncStatus = (int)DatabaseSyncStatusTypeIdentifier.PENDING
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
    /// Both statements run in one transaction, so either both apply or neither does. A confirmed
    /// unfavourite leaves no row, and a confirmed favourite stays live as POST_COMPLETE.
    /// </summary>
    public async Task ConfirmSyncPendingDocumentFavouritesAsync(string documentReferenceID)
    {
        string methodName = nameof(ConfirmSyncPendingDocumentFavouritesAsync);

        await AcquireSemaphore(methodName);
        try
        {
            await database.RunInTransactionAsync(tran =>
            {
                tran.Execute("DELETE FROM DocumentDistributorFavouriteDocument WHERE DocumentReferenceId = ? AND IsDeleted = 1", documentReferenceID);
                tran.Execute("UPDATE DocumentDistributorFavouriteDocument SET SyncStatus = ? WHERE DocumentReferenceId = ?", (int)DatabaseSyncStatusTypeIdentifier.POST_COMPLETE, documentReferenceID);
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

    #region Assignments

    /// <summary>
    /// Every stored row counts as pending, and rows are returned oldest first by DateTimeAdded.
    /// </summary>
    public async Task<IEnumerable<DocumentDistributorAssignment>> GetPendingDocumentDistributorAssignmentsAsync()
    {
        string methodName = nameof(GetPendingDocumentDistributorAssignmentsAsync);

        await AcquireSemaphore(methodName);
        try
        {
            return await database.Table<DocumentDistributorAssignment>().OrderBy(a => a.DateTimeAdded).ToListAsync();
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
            return new List<DocumentDistributorAssignment>();
        }
        finally
        {
            ReleaseSemaphore(methodName);
        }
    }

    /// <summary>
    /// Same ordering as the document assignments above.
    /// </summary>
    public async Task<IEnumerable<DataCollectorAssignment>> GetPendingDataCollectorAssignmentsAsync()
    {
        string methodName = nameof(GetPendingDataCollectorAssignmentsAsync);

        await AcquireSemaphore(methodName);
        try
        {
            return await database.Table<DataCollectorAssignment>().OrderBy(a => a.DateTimeAdded).ToListAsync();
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
            return new List<DataCollectorAssignment>();
        }
        finally
        {
            ReleaseSemaphore(methodName);
        }
    }

    /// <summary>
    /// Deletes by primary key once sync has succeeded; an unknown key deletes nothing.
    /// </summary>
    public async Task ConfirmSyncPendingDocumentDistributorAssignmentsAsync(string uniqueKey)
    {
        string methodName = nameof(ConfirmSyncPendingDocumentDistributorAssignmentsAsync);

        await AcquireSemaphore(methodName);
        try
        {
            await database.DeleteAsync<DocumentDistributorAssignment>(uniqueKey);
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
    /// Same deletion, for data collector assignments.
    /// </summary>
    public async Task ConfirmSyncPendingDataCollectorAssignmentsAsync(string uniqueKey)
    {
        string methodName = nameof(ConfirmSyncPendingDataCollectorAssignmentsAsync);

        await AcquireSemaphore(methodName);
        try
        {
            await database.DeleteAsync<DataCollectorAssignment>(uniqueKey);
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
}
