// Stand-in for Microsoft.AppCenter: AppCenter.Start. Nothing is sent anywhere: starting records which services are on, and
// what those services are given is written to the console error stream and kept in Log.
namespace Microsoft.AppCenter;

public static class AppCenter
{
    private static readonly object _lock = new();
    private static readonly List<string> _log = new();
    private static readonly HashSet<Type> _services = new();

    public static IReadOnlyList<string> Log
    {
        get
        {
            lock (_lock)
            {
                return _log.ToArray();
            }
        }
    }

    public static void Start(string appSecret, params Type[] services)
    {
        lock (_lock)
        {
            foreach (var service in services ?? Array.Empty<Type>())
            {
                _services.Add(service);
            }
        }
        Write($"started with {string.Join(", ", (services ?? Array.Empty<Type>()).Select(s => s.Name))}");
    }

    internal static bool IsStarted(Type service)
    {
        lock (_lock)
        {
            return _services.Contains(service);
        }
    }

    internal static void Write(string line)
    {
        lock (_lock)
        {
            _log.Add(line);
        }
        Console.Error.WriteLine("AppCenter: " + line);
    }

    internal static string Describe(IDictionary<string, string> properties)
    {
        return properties == null || properties.Count == 0 ? string.Empty : " {" + string.Join(", ", properties.Select(p => $"{p.Key}={p.Value}")) + "}";
    }
}
