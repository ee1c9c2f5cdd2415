// Stand-in for MAUI Essentials: AppInfo, read from the app's assembly (MitaNex.Mobile if loaded, else the entry assembly).
using System.Reflection;

namespace Microsoft.Maui.ApplicationModel;

public static class AppInfo
{
    public static IAppInfo Current { get; } = new AssemblyAppInfo();

    public static string PackageName => Current.PackageName;

    public static string Name => Current.Name;

    public static string VersionString => Current.VersionString;

    public static Version Version => Current.Version;

    public static string BuildString => Current.BuildString;

    public static AppTheme RequestedTheme => Current.RequestedTheme;

    /// <summary>
    /// VersionString is the informational version without its "+metadata" (else the assembly version as
    /// major.minor.build), as Android's versionName; BuildString is the assembly version's fourth number, as
    /// Android's integer versionCode.
    /// </summary>
    private sealed class AssemblyAppInfo : IAppInfo
    {
        public string PackageName => AppAssembly.GetName().Name.ToLowerInvariant();

        public string Name => AppAssembly.GetCustomAttribute<AssemblyTitleAttribute>()?.Title ?? AppAssembly.GetName().Name;

        public string VersionString
        {
            get
            {
                var informational = AppAssembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
                if (!string.IsNullOrEmpty(informational))
                {
                    var plus = informational.IndexOf('+');
                    return plus < 0 ? informational : informational[..plus];
                }
                return Version.ToString(3);
            }
        }

        public Version Version => AppAssembly.GetName().Version ?? new Version(1, 0, 0, 0);

        public string BuildString => Math.Max(Version.Revision, 0).ToString();

        public AppTheme RequestedTheme => AppTheme.Light;

        private static Assembly AppAssembly =>
            AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "MitaNex.Mobile")
            ?? Assembly.GetEntryAssembly()
            ?? typeof(AppInfo).Assembly;
    }
}
