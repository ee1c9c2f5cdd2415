// Stand-in for the Android key-value stores (SharedPreferences, the keystore-backed secure store): a JSON file.
using System.Text.Json;

namespace Microsoft.Maui.Storage;

/// <summary>
/// A string-keyed JSON object kept in a file under the storage root. The file is read on first use and again
/// whenever its path (MITANEX_HOME) or its contents on disk changed; every change is written at once.
/// </summary>
internal sealed class JsonFileStore
{
    private static readonly JsonSerializerOptions _writeOptions = new() { WriteIndented = true };

    private readonly string _fileName;
    private readonly object _lock = new();
    private Dictionary<string, JsonElement> _values = new();
    private string _loadedPath;
    private (bool Exists, DateTime Written, long Length) _loadedStamp;

    public JsonFileStore(string fileName)
    {
        _fileName = fileName;
    }

    public bool TryGet(string key, out JsonElement value)
    {
        lock (_lock)
        {
            return Current().TryGetValue(key, out value);
        }
    }

    public bool ContainsKey(string key)
    {
        lock (_lock)
        {
            return Current().ContainsKey(key);
        }
    }

    public void Set(string key, JsonElement value)
    {
        lock (_lock)
        {
            Current()[key] = value.Clone();
            Save();
        }
    }

    public bool Remove(string key)
    {
        lock (_lock)
        {
            var removed = Current().Remove(key);
            Save();
            return removed;
        }
    }

    public void Clear()
    {
        lock (_lock)
        {
            Current().Clear();
            Save();
        }
    }

    private Dictionary<string, JsonElement> Current()
    {
        var path = HeadlessStorage.PathOf(_fileName);
        if (path != _loadedPath || StampOf(path) != _loadedStamp)
        {
            _values = Load(path);
            _loadedPath = path;
            _loadedStamp = StampOf(path);
        }
        return _values;
    }

    private static Dictionary<string, JsonElement> Load(string path)
    {
        if (!File.Exists(path))
        {
            return new Dictionary<string, JsonElement>();
        }
        var text = File.ReadAllText(path);
        if (string.IsNullOrWhiteSpace(text))
        {
            return new Dictionary<string, JsonElement>();
        }
        return JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(text) ?? new Dictionary<string, JsonElement>();
    }

    private void Save()
    {
        var temporary = _loadedPath + ".tmp";
        File.WriteAllText(temporary, JsonSerializer.Serialize(_values, _writeOptions));
        File.Move(temporary, _loadedPath, true);
        _loadedStamp = StampOf(_loadedPath);
    }

    private static (bool, DateTime, long) StampOf(string path)
    {
        var info = new FileInfo(path);
        return info.Exists ? (true, info.LastWriteTimeUtc, info.Length) : (false, default, 0);
    }
}
