// Stand-in for MAUI: ResourceDictionary, keyed resources (with merged dictionaries) that StaticResource and DynamicResource look up.
using System.Collections;

namespace Microsoft.Maui.Controls;

public class ResourceDictionary : IDictionary<string, object>
{
    private readonly Dictionary<string, object> _items = new();
    private readonly ObservableList<ResourceDictionary> _merged = new();

    public ResourceDictionary()
    {
        _merged.Changed += () => ValuesChanged?.Invoke(this, EventArgs.Empty);
    }

    public event EventHandler ValuesChanged;

    public ICollection<ResourceDictionary> MergedDictionaries => _merged;

    public object this[string key]
    {
        get
        {
            if (TryGetValue(key, out var value))
            {
                return value;
            }
            throw new KeyNotFoundException($"The resource '{key}' is not present in the dictionary.");
        }
        set
        {
            _items[key] = value;
            ValuesChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public ICollection<string> Keys => _items.Keys;

    public ICollection<object> Values => _items.Values;

    public int Count => _items.Count;

    public bool IsReadOnly => false;

    public void Add(string key, object value)
    {
        _items.Add(key, value);
        ValuesChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Always keys the style by TargetType.FullName. MAUI does this only when Class is empty and
    /// files a style that has a Class under a class key.
    /// </summary>
    public void Add(Style style)
    {
        if (style.TargetType == null)
        {
            throw new ArgumentException("An implicit style needs a TargetType.");
        }
        Add(style.TargetType.FullName, style);
    }

    public void Add(ResourceDictionary mergedResourceDictionary)
    {
        _merged.Add(mergedResourceDictionary);
    }

    public bool ContainsKey(string key) => _items.ContainsKey(key);

    public bool Remove(string key)
    {
        var removed = _items.Remove(key);
        if (removed)
        {
            ValuesChanged?.Invoke(this, EventArgs.Empty);
        }
        return removed;
    }

    public bool TryGetValue(string key, out object value)
    {
        if (key != null && _items.TryGetValue(key, out value))
        {
            return true;
        }
        for (var i = _merged.Count - 1; i >= 0; i--)
        {
            if (_merged[i].TryGetValue(key, out value))
            {
                return true;
            }
        }
        value = null;
        return false;
    }

    public void Clear()
    {
        _items.Clear();
        ValuesChanged?.Invoke(this, EventArgs.Empty);
    }

    public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _items.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    void ICollection<KeyValuePair<string, object>>.Add(KeyValuePair<string, object> item) => Add(item.Key, item.Value);

    bool ICollection<KeyValuePair<string, object>>.Contains(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)_items).Contains(item);

    void ICollection<KeyValuePair<string, object>>.CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) => ((ICollection<KeyValuePair<string, object>>)_items).CopyTo(array, arrayIndex);

    bool ICollection<KeyValuePair<string, object>>.Remove(KeyValuePair<string, object> item) => Remove(item.Key);
}
