// Stand-in for MAUI: Keyboard, the kind of soft keyboard an input asks for.
using System.ComponentModel;
using System.Globalization;

namespace Microsoft.Maui;

/// <summary>
/// Only the named keyboards exist; MAUI's Keyboard.Create(KeyboardFlags) for custom ones is absent
/// from this stub.
/// </summary>
[TypeConverter(typeof(Converters.KeyboardTypeConverter))]
public class Keyboard
{
    private Keyboard(string name)
    {
        Name = name;
    }

    public static Keyboard Default { get; } = new(nameof(Default));

    public static Keyboard Plain { get; } = new(nameof(Plain));

    public static Keyboard Chat { get; } = new(nameof(Chat));

    public static Keyboard Email { get; } = new(nameof(Email));

    public static Keyboard Numeric { get; } = new(nameof(Numeric));

    public static Keyboard Telephone { get; } = new(nameof(Telephone));

    public static Keyboard Text { get; } = new(nameof(Text));

    public static Keyboard Url { get; } = new(nameof(Url));

    public string Name { get; }

    public override string ToString() => Name;

    internal static Keyboard FromName(string name)
    {
        return typeof(Keyboard).GetProperty(name.Trim(), System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.IgnoreCase)
            ?.GetValue(null) as Keyboard ?? throw new FormatException($"Cannot convert \"{name}\" into a Keyboard.");
    }
}
