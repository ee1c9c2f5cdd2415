// Stand-in for MAUI Essentials: SecureStorage, kept in <storage root>/securestorage.json (a headless device has no keystore).
using System.Text.Json;

namespace Microsoft.Maui.Storage;

public static class SecureStorage
{
    public static ISecureStorage Default { get; } = new FileSecureStorage();

    private sealed class FileSecureStorage : ISecureStorage
    {
        private readonly JsonFileStore _store = new("securestorage.json");

        public Task<string> GetAsync(string key)
        {
            // This stub accepts a whitespace-only key, unlike MAUI's SecureStorage, which throws
            // for null or whitespace keys.
            ArgumentException.ThrowIfNullOrEmpty(key);
            return Task.FromResult(_store.TryGet(key, out var value) ? value.GetString() : null);
        }

        public Task SetAsync(string key, string value)
        {
            ArgumentException.ThrowIfNullOrEmpty(key);
            ArgumentNullException.ThrowIfNull(value);
            _store.Set(key, JsonSerializer.SerializeToElement(value));
            return Task.CompletedTask;
        }

        public bool Remove(string key) => _store.Remove(key);

        public void RemoveAll() => _store.Clear();
    }
}
