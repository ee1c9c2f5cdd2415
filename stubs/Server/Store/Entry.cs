// Stand-in for the MitaNex API server: one stored record, with the keys it is found by besides its own properties.
using System.Globalization;
using System.Reflection;

namespace MitaNex.Server.Store;

internal sealed class Entry
{
    public Entry(object model, DateTime modified, int? userId = null)
    {
        Model = model;
        Modified = modified;
        UserId = userId;
    }

    public object Model { get; set; }

    /// <summary>When the record last changed (UTC): what ?fromDateTime= compares.</summary>
    public DateTime Modified { get; set; }

    /// <summary>The user a per-user record belongs to.</summary>
    public int? UserId { get; }

    /// <summary>Parent keys the model does not carry itself (e.g. a report's FormId); they win over model properties.</summary>
    public Dictionary<string, object> Keys { get; } = new(StringComparer.OrdinalIgnoreCase);

    public T As<T>()
    {
        return (T)Model;
    }

    public Entry With(string key, object value)
    {
        Keys[key] = value;
        return this;
    }

    public bool Has(string name)
    {
        return Keys.ContainsKey(name) || PropertyOf(name) != null;
    }

    public object Get(string name)
    {
        if (Keys.TryGetValue(name, out var value))
        {
            return value;
        }
        return PropertyOf(name)?.GetValue(Model);
    }

    /// <summary>Whether the named key or property equals the text of a query value.</summary>
    public bool Matches(string name, string text)
    {
        return Get(name) switch
        {
            null => false,
            Guid guid => Guid.TryParse(text, out var other) && guid == other,
            string value => string.Equals(value, text, StringComparison.OrdinalIgnoreCase),
            bool flag => bool.TryParse(text, out var other) && flag == other,
            Enum value => string.Equals(value.ToString(), text, StringComparison.OrdinalIgnoreCase)
                || string.Equals(Convert.ToInt32(value).ToString(CultureInfo.InvariantCulture), text, StringComparison.Ordinal),
            IFormattable value => string.Equals(value.ToString(null, CultureInfo.InvariantCulture), text, StringComparison.OrdinalIgnoreCase),
            var value => string.Equals(value.ToString(), text, StringComparison.OrdinalIgnoreCase)
        };
    }

    private PropertyInfo PropertyOf(string name)
    {
        return Model.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
    }
}
