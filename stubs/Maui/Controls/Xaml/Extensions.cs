// Stand-in for MAUI: LoadFromXaml, what a page's generated InitializeComponent calls: it reads the .xaml embedded in the
// page's assembly (found through [assembly: XamlResourceId]) and fills the page from it.
using System.Reflection;

namespace Microsoft.Maui.Controls.Xaml;

public static class Extensions
{
    public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
    {
        ArgumentNullException.ThrowIfNull(view);
        ArgumentNullException.ThrowIfNull(callingType);
        var assembly = callingType.Assembly;
        var resource = assembly.GetCustomAttributes<XamlResourceIdAttribute>().FirstOrDefault(a => a.Type == callingType)
            ?? throw new XamlParseException(callingType.FullName, null, $"No [assembly: XamlResourceId] names the XAML of {callingType.FullName}.");
        using var stream = assembly.GetManifestResourceStream(resource.ResourceId)
            ?? throw new XamlParseException(resource.Path, null, $"The embedded resource \"{resource.ResourceId}\" is not in {assembly.GetName().Name}.");
        using var reader = new StreamReader(stream);
        XamlLoader.Load(view, reader.ReadToEnd(), resource.Path, assembly);
        return view;
    }

    public static TXaml LoadFromXaml<TXaml>(this TXaml view, string xaml)
    {
        ArgumentNullException.ThrowIfNull(view);
        ArgumentNullException.ThrowIfNull(xaml);
        XamlLoader.Load(view, xaml, $"XAML of {view.GetType().Name}", view.GetType().Assembly);
        return view;
    }
}
