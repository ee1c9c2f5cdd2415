// Stand-in for MAUI: GridLength, the size of a grid row or column (absolute, Auto or Star).
using System.ComponentModel;

namespace Microsoft.Maui;

public enum GridUnitType
{
    Absolute,
    Star,
    Auto,
}

[TypeConverter(typeof(Converters.GridLengthTypeConverter))]
public readonly struct GridLength : IEquatable<GridLength>
{
    public GridLength(double value)
        : this(value, GridUnitType.Absolute)
    {
    }

    public GridLength(double value, GridUnitType type)
    {
        if (value < 0 || double.IsNaN(value))
        {
            throw new ArgumentException("A grid length cannot be negative.", nameof(value));
        }
        Value = value;
        GridUnitType = type;
    }

    public static GridLength Auto => new(1, GridUnitType.Auto);

    public static GridLength Star => new(1, GridUnitType.Star);

    public double Value { get; }

    public GridUnitType GridUnitType { get; }

    public bool IsAbsolute => GridUnitType == GridUnitType.Absolute;

    public bool IsAuto => GridUnitType == GridUnitType.Auto;

    public bool IsStar => GridUnitType == GridUnitType.Star;

    public static implicit operator GridLength(double absoluteValue) => new(absoluteValue);

    public static bool operator ==(GridLength left, GridLength right) => left.Equals(right);

    public static bool operator !=(GridLength left, GridLength right) => !left.Equals(right);

    public bool Equals(GridLength other) => Value == other.Value && GridUnitType == other.GridUnitType;

    public override bool Equals(object obj) => obj is GridLength other && Equals(other);

    public override int GetHashCode() => HashCode.Combine(Value, GridUnitType);

    /// <summary>
    /// Gives XAML-style text such as "Auto", "*", "2*" or "40", unlike MAUI, whose ToString joins
    /// the value and the unit name with a dot.
    /// </summary>
    public override string ToString() => GridUnitType switch
    {
        GridUnitType.Auto => "Auto",
        GridUnitType.Star => Value == 1 ? "*" : $"{Value}*",
        _ => Value.ToString(System.Globalization.CultureInfo.InvariantCulture),
    };
}
