// Stand-in for MAUI: MauiApp, the built app: which Application class to create, its fonts, effects and handlers.
namespace Microsoft.Maui.Hosting;

public sealed class MauiApp
{
    internal MauiApp(Type applicationType, IReadOnlyDictionary<string, string> fonts)
    {
        ApplicationType = applicationType;
        Fonts = fonts;
    }

    public Type ApplicationType { get; }

    public IReadOnlyDictionary<string, string> Fonts { get; }

    public static MauiAppBuilder CreateBuilder(bool useDefaults = true) => new();

    public Microsoft.Maui.Controls.Application CreateApplication()
    {
        if (ApplicationType == null)
        {
            throw new InvalidOperationException("No application was registered: call UseMauiApp<TApp>() on the builder.");
        }
        return (Microsoft.Maui.Controls.Application)Activator.CreateInstance(ApplicationType);
    }
}
