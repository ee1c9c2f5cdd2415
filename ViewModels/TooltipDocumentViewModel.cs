using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Sync;

namespace MitaNex.Mobile.ViewModels
{
    /// <summary>
    /// Locates and downloads the tooltip PDF for a data collector, an alert or a global data field
    /// option. Instances are made only through the factory methods.
    /// </summary>
    public class TooltipDocumentViewModel : BaseViewModel
    {
        private string Filename { get; set; }
        private string AppReferenceId { get; set; }
        private bool FromDataCollector { get; set; }
        private string PdfUrl { get; set; }
        private bool FromGlobalDataFieldOption { get; set; }

        public static TooltipDocumentViewModel ForDataCollector(string filename, string dataCollectorReferenceId)
        {
            return new TooltipDocumentViewModel { Filename = filename, AppReferenceId = dataCollectorReferenceId, FromDataCollector = true };
        }

        public static TooltipDocumentViewModel ForAlert(string filename, int alertId)
        {
            return new TooltipDocumentViewModel { Filename = filename, AppReferenceId = alertId.ToString(), FromDataCollector = false };
        }

        public static TooltipDocumentViewModel ForGlobalDataFieldOption(string pdfUrl)
        {
            // Starts with a fixed file name. EnsureDownloadAsync replaces it with the name
            // returned by the download.
            return new TooltipDocumentViewModel { PdfUrl = pdfUrl, FromGlobalDataFieldOption = true, Filename = "globaldatafield.pdf" };
        }

        private TooltipDocumentViewModel()
        {
        }

        /// <summary>
        /// Check to see if the Tooltip document exists.  If it doesn't then try to sync the required data and then return whether it does exist
        /// or not.  An optional method can be given to provide a UI before downloading such as a loading indicator.
        /// </summary>
        /// <param name="downloadRequiredConfirmation">An optional method that should contain some UI to notify the user that we are downloading a file</param>
        /// <returns>Whether the file exists after attempting a sync service to download it</returns>
        public async Task<bool> EnsureDownloadAsync(Func<Task> downloadRequiredConfirmation = null)
        {
            // Data collector and alert documents are synced only when missing locally. An empty
            // Filename skips all downloading and the method returns true.
            if (!FromGlobalDataFieldOption && !string.IsNullOrEmpty(Filename) && StorageService.HasToolTipDocument(ApplicationVariable.CurrentUserName, Filename) == false)
            {
                // A missing document with no connection returns false.
                if (SyncService.CanConnect)
                {
                    LocalDiagnostics.LogEvent("Syncing Tooltip Document on demand Ref: " + Filename);

                    // The sync starts before the confirmation UI is awaited, so the download and
                    // the UI run together. A Filename shorter than 36 characters makes Substring
                    // throw.
                    var syncDataCollectorTask = SyncService.SyncToolTipDocumentAsync(Filename.Substring(0, 36), AppReferenceId, FromDataCollector);

                    // Wait for download request to be confirmed so we can show UI to the user to let them know they are waiting for a file to download.
                    if (downloadRequiredConfirmation is not null)
                    {
                        await downloadRequiredConfirmation();
                    }

                    // Returns true when the sync result has no errors. A faulted sync rethrows its
                    // exception here.
                    return await syncDataCollectorTask.ContinueWith(t => !syncDataCollectorTask.GetAwaiter().GetResult().HasErrors);
                }
                return false;
            }

            // This path has no local-existence check, so every call downloads the PDF again and
            // then returns true.
            if (FromGlobalDataFieldOption && !string.IsNullOrEmpty(PdfUrl))
            {
                LocalDiagnostics.LogEvent("Downloading global data field pdf on demand - PdfUrl: " + PdfUrl);

                var downloadTask = FileDownloadHelper.DownloadGlobalDataFieldPdf(PdfUrl, Filename);

                // Wait for download request to be confirmed so we can show UI to the user to let them know they are waiting for a file to download.
                if (downloadRequiredConfirmation is not null)
                {
                    await downloadRequiredConfirmation();
                }

                // Filename becomes the name returned by the helper. GetDocumentPath should only be
                // called after this completes.
                await downloadTask.ContinueWith(t => { Filename = downloadTask.GetAwaiter().GetResult(); });
            }

            return true;
        }

        /// <summary>
        /// Global data field PDFs and tooltip documents are stored under different paths for the
        /// current user.
        /// </summary>
        public string GetDocumentPath()
        {
            if (!FromGlobalDataFieldOption)
            {
                return StorageService.GetToolTipDocumentPath(ApplicationVariable.CurrentUserName, Filename);
            }

            return StorageService.GetGlobalDataFieldPdfPath(ApplicationVariable.CurrentUserName, Filename);
        }
    }
}
