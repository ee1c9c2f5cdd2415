// Stand-in for MAUI: Thickness, the four edges of a margin or padding.
using System.ComponentModel;

namespace Microsoft.Maui;

[TypeConverter(typeof(Converters.ThicknessTypeConverter))]
public struct Thickness : IEquatable<Thickness>
{
    public Thickness(double uniformSize)
        : this(uniformSize, uniformSize, uniformSize, uniformSize)
    {
    }

    public Thickness(double horizontalSize, double verticalSize)
        : this(horizontalSize, verticalSize, horizontalSize, verticalSize)
    {
    }

    public Thickness(double left, double top, double right, double bottom)
    {
        Left = left;
        Top = top;
        Right = right;
        Bottom = bottom;
    }

    public static Thickness Zero => default;

    public double Left { get; set; }

    public double Top { get; set; }

    public double Right { get; set; }

    public double Bottom { get; set; }

    public double HorizontalThickness => Left + Right;

    public double VerticalThickness => Top + Bottom;

    public static implicit operator Thickness(double uniformSize) => new(uniformSize);

    public static bool operator ==(Thickness left, Thickness right) => left.Equals(right);

    public static bool operator !=(Thickness left, Thickness right) => !left.Equals(right);

    public bool Equals(Thickness other) => Left == other.Left && Top == other.Top && Right == other.Right && Bottom == other.Bottom;

    public override bool Equals(object obj) => obj is Thickness other && Equals(other);

    public override int GetHashCode() => HashCode.Combine(Left, Top, Right, Bottom);

    public override string ToString() => $"{Left},{Top},{Right},{Bottom}";
}
