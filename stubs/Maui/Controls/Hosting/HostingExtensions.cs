// Stand-in for MAUI: the builder extensions that configure fonts and handlers.
namespace Microsoft.Maui.Hosting;

public static class HostingExtensions
{
    public static MauiAppBuilder ConfigureFonts(this MauiAppBuilder builder, Action<IFontCollection> configureDelegate)
    {
        configureDelegate?.Invoke(builder.Fonts);
        return builder;
    }

    public static MauiAppBuilder ConfigureMauiHandlers(this MauiAppBuilder builder, Action<IMauiHandlersCollection> configureDelegate)
    {
        configureDelegate?.Invoke(builder.HandlersCollection);
        return builder;
    }
}
