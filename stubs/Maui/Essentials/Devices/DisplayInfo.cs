// Stand-in for MAUI Essentials: DisplayInfo, the size of a screen in pixels and its density.
namespace Microsoft.Maui.Devices;

public readonly struct DisplayInfo : IEquatable<DisplayInfo>
{
    /// <summary>
    /// This stub carries no rotation or refresh rate, unlike MAUI's DisplayInfo, which has both.
    /// </summary>
    public DisplayInfo(double width, double height, double density, DisplayOrientation orientation)
    {
        Width = width;
        Height = height;
        Density = density;
        Orientation = orientation;
    }

    public double Width { get; }

    public double Height { get; }

    public double Density { get; }

    public DisplayOrientation Orientation { get; }

    public bool Equals(DisplayInfo other) =>
        Width == other.Width && Height == other.Height && Density == other.Density && Orientation == other.Orientation;

    public override bool Equals(object obj) => obj is DisplayInfo other && Equals(other);

    public override int GetHashCode() => HashCode.Combine(Width, Height, Density, Orientation);

    public override string ToString() => $"Width: {Width}, Height: {Height}, Density: {Density}, Orientation: {Orientation}";

    public static bool operator ==(DisplayInfo left, DisplayInfo right) => left.Equals(right);

    public static bool operator !=(DisplayInfo left, DisplayInfo right) => !left.Equals(right);
}

public enum DisplayOrientation
{
    Unknown,
    Portrait,
    Landscape,
}
