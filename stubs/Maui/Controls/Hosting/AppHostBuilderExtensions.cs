// Stand-in for MAUI: the Controls builder extensions (the application class, effects, maps).
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui.Controls.Hosting;

public static class AppHostBuilderExtensions
{
    public static MauiAppBuilder UseMauiApp<TApp>(this MauiAppBuilder builder)
        where TApp : Application
    {
        builder.ApplicationType = typeof(TApp);
        return builder;
    }

    public static MauiAppBuilder ConfigureEffects(this MauiAppBuilder builder, Action<IEffectsBuilder> configureDelegate)
    {
        configureDelegate?.Invoke(builder.Effects);
        return builder;
    }

    public static MauiAppBuilder UseMauiMaps(this MauiAppBuilder builder)
    {
        // Registers nothing here; MAUI's UseMauiMaps adds the map handlers.
        return builder;
    }
}
