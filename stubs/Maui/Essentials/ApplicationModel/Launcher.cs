// Stand-in for MAUI Essentials: Launcher. The URI is handed to "another app": recorded in HeadlessDevice.OpenedUris.
using Microsoft.Maui.Devices;

namespace Microsoft.Maui.ApplicationModel;

public static class Launcher
{
    public static Task<bool> CanOpenAsync(string uri) => CanOpenAsync(new Uri(uri));

    public static Task<bool> CanOpenAsync(Uri uri)
    {
        ArgumentNullException.ThrowIfNull(uri);
        return Task.FromResult(uri.IsAbsoluteUri);
    }

    public static Task<bool> OpenAsync(string uri) => OpenAsync(new Uri(uri));

    public static Task<bool> OpenAsync(Uri uri)
    {
        ArgumentNullException.ThrowIfNull(uri);
        HeadlessDevice.RecordOpenedUri(uri);
        return Task.FromResult(true);
    }
}
