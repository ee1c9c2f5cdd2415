/*
 * Contract for file storage on the device. It covers database paths, downloaded documents, tooltip
 * documents and field PDFs, submission media and thumbnails, logs, reports, a diagnostics archive
 * and a client logo. Most members take a username, so storage is split by user, and
 * DeleteStorageForUser clears one user's share. Documents are addressed by app ID plus document
 * reference ID, and media by submission reference ID plus filename. RenameMediaFolder takes an old
 * and a new submission reference ID for one user.
 */
namespace MitaNex.Mobile.Interfaces;

public interface IStorageService
{
    bool HasDatabasePath(string username);
    string GetDatabasePath(string username);

    List<string> GetDatabaseUserNames();

    string GetStorageRootPath();

    string GetStorageRootUserPath(string username);

    string GetDocumentPath(string username, int appId, string documentReferenceID);

    bool HasDocument(string username, int appId, string documentReferenceID);
    byte[] GetDocument(string username, int appId, string documentReferenceID);

    DateTime? GetDocumentDownloadTimestamp(string username, int appId, string documentReferenceID);

    string GetMediaPath(string username, string appReferenceId, string filename);
    string GetMediaPathTryAlternate(string username, string appReferenceId, string filename);

    string SaveDocument(string username, int appId, string documentReferenceID, byte[] content);

    bool HasToolTipDocument(string username, string filename);

    string GetToolTipDocumentPath(string username, string filename);

    string GetGlobalDataFieldPdfPath(string username, string filename);

    string SaveTooltipDocument(string username, string documentReferenceID, byte[] content);

    string SaveGlobalDataFieldPdf(string username, string filename, byte[] content);

    string SaveMedia(string username, string submissionReferenceId, string formMediaReferenceID, string fileExtenstion, byte[] content);

    /// <summary>
    /// Callers that omit compress pass false; the resulting path string arrives through the
    /// returned task.
    /// </summary>
    Task<string> SaveVideoMediaAsync(string username, string submissionReferenceId, string formMediaReferenceID, string fileExtension, byte[] content, bool compress = false);
    byte[] ConvertMediaToJPG(byte[] sourceData);

    /// <summary>
    /// Two overloads: one finds media by filename alone, the other within a given submission
    /// reference ID.
    /// </summary>
    byte[] GetMedia(string username, string filename);
    byte[] GetMedia(string username, string submissionReferenceId, string filename);

    string GetThumbnailMediaPath(string username, string submissionReferenceId, string filename);

    /// <summary>
    /// Source and target each name a submission reference ID and a filename, so a file can be
    /// copied to another submission under a new name; the bool reports the outcome.
    /// </summary>
    bool CopyMedia(string username, string sourceSubmissionReferenceId, string sourceFilename,
        string targetSubmissionReferenceId, string targetFilename);

    void RenameMediaFolder(string username, string oldSubmissionReferenceId, string newSubmissionReferenceId);

    IEnumerable<string> GetAllDocumentFilenames(string username);

    IEnumerable<string> GetAllMediaFilenames(string username);

    void DeleteFile(string path);

    /// <summary>
    /// numberOfDays sets the age threshold, and the bool tells the caller the outcome.
    /// </summary>
    bool DeleteFileIfOlderThanXDays(string path, int numberOfDays);

    void DeleteStorageForUser(string username);

    string SaveReportToFile(string username, byte[] fileData);

    /// <summary>
    /// Three per-user logs are appended to separately: sync, diagnostics and deleted files.
    /// </summary>
    void AppendToSyncLog(string userName, string toAppend);
    void AppendToDiagnosticsLog(string userName, string toAppend);
    void AppendToDeletedFilesLog(string userName, string toAppend);

    void DeleteOldSyncLogs(string userName, int numberOfDaysToKeep);

    string ZipDiagnostics(string username);

    void ClearMyDocumentsFolder();

    string SaveClientLogoImage(string username, byte[] data);

    string GetClientLogoImage(string username);

    void DeleteSyncfusionTempFiles();
}
