// Stand-in for MAUI Essentials: AppTheme.
namespace Microsoft.Maui.ApplicationModel;

public enum AppTheme
{
    Unspecified,
    Light,
    Dark,
}
