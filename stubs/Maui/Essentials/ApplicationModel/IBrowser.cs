// Stand-in for MAUI Essentials: IBrowser.
namespace Microsoft.Maui.ApplicationModel;

/// <summary>
/// MAUI's IBrowser.OpenAsync also takes BrowserLaunchOptions, which this one lacks.
/// </summary>
public interface IBrowser
{
    Task<bool> OpenAsync(Uri uri);
}
