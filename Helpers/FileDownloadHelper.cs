/*
 * Downloads a file through the cloud API client's retry policy with the current user's token. It
 * saves the bytes through the storage service under the current user's name and returns the saved
 * path. Status codes other than 200 and 206 give an empty string, while exceptions are logged and
 * rethrown.
 */
using MitaNex.Mobile.API;
using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Interfaces;

namespace MitaNex.Mobile.Helpers;

public static class FileDownloadHelper
{
    public static async Task<string> DownloadGlobalDataFieldPdf(string url, string filename)
    {
        try
        {
            using var httpClient = CloudAPIClient.CreateHTTPClient(ApplicationVariable.CurrentUserToken);
            using var response = await CloudAPIClient._retryPolicy.ExecuteAsync(async () =>
            {
                // The request is built inside the retry delegate so each attempt sends a fresh
                // message, because an HttpRequestMessage cannot be sent twice.
                using var request = new HttpRequestMessage(HttpMethod.Get, new Uri(url, UriKind.RelativeOrAbsolute))
                {
                    Headers = { Accept = { new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json") } },
                };

                // ResponseHeadersRead returns once the headers arrive; the body is read in full
                // only after a success status.
                return await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
            });
            if (response.StatusCode == System.Net.HttpStatusCode.OK || response.StatusCode == System.Net.HttpStatusCode.PartialContent)
            {
                var bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                var storageService = DependencyService.Get<IStorageService>();
                var localFilePath = storageService.SaveGlobalDataFieldPdf(ApplicationVariable.CurrentUserName, filename, bytes);
                return localFilePath;
            }
        }
        catch (Exception e)
        {
            Logging.LogException(e);
            throw;
        }
        return "";
    }
}
