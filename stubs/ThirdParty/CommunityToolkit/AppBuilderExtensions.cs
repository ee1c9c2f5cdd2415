// Stand-in for CommunityToolkit.Maui: UseMauiCommunityToolkit, the builder call that switches the toolkit on (its toasts need no set-up here).
using Microsoft.Maui.Hosting;

namespace CommunityToolkit.Maui;

public static class AppBuilderExtensions
{
    /// <summary>
    /// Registers nothing and hands the builder back unchanged, whereas the real toolkit registers
    /// its services and handlers here.
    /// </summary>
    public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder)
    {
        ArgumentNullException.ThrowIfNull(builder);
        return builder;
    }
}
