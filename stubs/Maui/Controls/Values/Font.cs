// Stand-in for MAUI: Font, a family and size.
namespace Microsoft.Maui;

/// <summary>
/// Unlike MAUI's Font, there is no Slant or AutoScalingEnabled, nor factory arguments for them.
/// </summary>
public readonly struct Font : IEquatable<Font>
{
    private Font(string family, double size, FontWeight weight)
    {
        Family = family;
        Size = size;
        Weight = weight;
    }

    public static Font Default => default;

    public string Family { get; }

    public double Size { get; }

    public FontWeight Weight { get; }

    public static Font OfSize(string name, double size, FontWeight weight = FontWeight.Regular) => new(name, size, weight);

    public static Font SystemFontOfSize(double size, FontWeight weight = FontWeight.Regular) => new(null, size, weight);

    public bool Equals(Font other) => Family == other.Family && Size == other.Size && Weight == other.Weight;

    public override bool Equals(object obj) => obj is Font other && Equals(other);

    public override int GetHashCode() => HashCode.Combine(Family, Size, Weight);
}

public enum FontWeight
{
    Thin = 100,
    Light = 300,
    Regular = 400,
    Medium = 500,
    Semibold = 600,
    Bold = 700,
    Black = 900,
}
