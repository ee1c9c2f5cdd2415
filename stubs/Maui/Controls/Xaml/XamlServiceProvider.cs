// Stand-in for MAUI: XamlServiceProvider, the services a markup extension is given.
namespace Microsoft.Maui.Controls.Xaml.Internals;

public class XamlServiceProvider : IServiceProvider
{
    private readonly Dictionary<Type, object> _services = new();

    public void Add(Type type, object service) => _services[type] = service;

    public object GetService(Type serviceType) => _services.TryGetValue(serviceType, out var service) ? service : null;
}
