// Stand-in for MAUI Essentials: Preferences, kept in <storage root>/preferences.json.
using System.Text.Json;

namespace Microsoft.Maui.Storage;

public static class Preferences
{
    public static IPreferences Default { get; } = new FilePreferences();

    /// <summary>Each value is stored with the name of its type, so a read as another type gets the default.</summary>
    private sealed class FilePreferences : IPreferences
    {
        /// <summary>
        /// Unlike MAUI, float is missing here, so Get or Set of a float throws
        /// NotSupportedException.
        /// </summary>
        private static readonly Type[] _supportedTypes =
        {
            typeof(string), typeof(int), typeof(bool), typeof(double), typeof(long), typeof(DateTime),
        };

        /// <summary>
        /// A JSON file under the storage root replaces the platform store (Android shared
        /// preferences).
        /// </summary>
        private readonly JsonFileStore _store = new("preferences.json");

        public bool ContainsKey(string key) => _store.ContainsKey(key);

        public void Remove(string key) => _store.Remove(key);

        public void Clear() => _store.Clear();

        public void Set<T>(string key, T value)
        {
            CheckSupported<T>();
            if (value == null)
            {
                _store.Remove(key);
                return;
            }
            _store.Set(key, JsonSerializer.SerializeToElement(new StoredValue(typeof(T).Name, JsonSerializer.SerializeToElement(value))));
        }

        public T Get<T>(string key, T defaultValue)
        {
            CheckSupported<T>();
            if (!_store.TryGet(key, out var element))
            {
                return defaultValue;
            }
            var stored = element.Deserialize<StoredValue>();
            if (stored == null || stored.Type != typeof(T).Name)
            {
                return defaultValue;
            }
            return stored.Value.Deserialize<T>();
        }

        private static void CheckSupported<T>()
        {
            if (!_supportedTypes.Contains(typeof(T)))
            {
                throw new NotSupportedException($"Preferences cannot store values of type {typeof(T)}.");
            }
        }
    }

    private sealed record StoredValue(string Type, JsonElement Value);
}
