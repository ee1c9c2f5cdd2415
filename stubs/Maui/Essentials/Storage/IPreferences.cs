// Stand-in for MAUI Essentials: IPreferences, the app's key-value settings.
namespace Microsoft.Maui.Storage;

public interface IPreferences
{
    bool ContainsKey(string key);

    void Remove(string key);

    void Clear();

    void Set<T>(string key, T value);

    T Get<T>(string key, T defaultValue);
}
