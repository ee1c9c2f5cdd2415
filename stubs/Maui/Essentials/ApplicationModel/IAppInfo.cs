// Stand-in for MAUI Essentials: IAppInfo.
namespace Microsoft.Maui.ApplicationModel;

/// <summary>
/// This stub has no ShowSettingsUI method, unlike MAUI's IAppInfo.
/// </summary>
public interface IAppInfo
{
    string PackageName { get; }

    string Name { get; }

    string VersionString { get; }

    Version Version { get; }

    string BuildString { get; }

    AppTheme RequestedTheme { get; }
}
