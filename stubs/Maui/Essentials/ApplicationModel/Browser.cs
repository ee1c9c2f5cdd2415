// Stand-in for MAUI Essentials: Browser. The page is handed to the browser app: recorded in HeadlessDevice.OpenedUris.
using Microsoft.Maui.Devices;

namespace Microsoft.Maui.ApplicationModel;

public static class Browser
{
    public static IBrowser Default { get; } = new HeadlessBrowser();

    public static Task<bool> OpenAsync(string uri) => Default.OpenAsync(new Uri(uri));

    public static Task<bool> OpenAsync(Uri uri) => Default.OpenAsync(uri);

    private sealed class HeadlessBrowser : IBrowser
    {
        public Task<bool> OpenAsync(Uri uri)
        {
            ArgumentNullException.ThrowIfNull(uri);
            if (!uri.IsAbsoluteUri)
            {
                throw new ArgumentException("The browser can only open an absolute URI.", nameof(uri));
            }
            // Records the URI and reports success at once, where MAUI launches an actual browser.
            HeadlessDevice.RecordOpenedUri(uri);
            return Task.FromResult(true);
        }
    }
}
