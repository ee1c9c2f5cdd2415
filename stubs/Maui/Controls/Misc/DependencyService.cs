// Stand-in for MAUI: DependencyService, a simple service locator (registered types, singletons, new instances on request).
namespace Microsoft.Maui.Controls;

public enum DependencyFetchTarget
{
    GlobalInstance,
    NewInstance,
}

public static class DependencyService
{
    private static readonly object _lock = new();
    private static readonly Dictionary<Type, Type> _implementations = new();
    private static readonly Dictionary<Type, object> _instances = new();

    /// <summary>
    /// Only types given to Register or RegisterSingleton are found here, whereas MAUI also scans
    /// assemblies for types marked with the Dependency attribute.
    /// </summary>
    public static T Get<T>(DependencyFetchTarget fetchTarget = DependencyFetchTarget.GlobalInstance)
        where T : class
    {
        lock (_lock)
        {
            if (fetchTarget == DependencyFetchTarget.GlobalInstance && _instances.TryGetValue(typeof(T), out var instance))
            {
                return (T)instance;
            }
            if (!_implementations.TryGetValue(typeof(T), out var implementation))
            {
                implementation = _implementations.Values.FirstOrDefault(typeof(T).IsAssignableFrom);
                if (implementation == null)
                {
                    return _instances.Values.OfType<T>().FirstOrDefault();
                }
            }
            var created = (T)Activator.CreateInstance(implementation);
            if (fetchTarget == DependencyFetchTarget.GlobalInstance)
            {
                _instances[typeof(T)] = created;
            }
            return created;
        }
    }

    public static void Register<T>()
        where T : class
    {
        Register<T, T>();
    }

    public static void Register<T, TImpl>()
        where T : class
        where TImpl : class, T
    {
        lock (_lock)
        {
            _implementations[typeof(T)] = typeof(TImpl);
            _instances.Remove(typeof(T));
        }
    }

    public static void RegisterSingleton<T>(T instance)
        where T : class
    {
        lock (_lock)
        {
            _implementations.Remove(typeof(T));
            _instances[typeof(T)] = instance;
        }
    }
}
