// Stand-in for Android.Graphics.Color: a 32-bit ARGB colour value.
namespace Android.Graphics;

public readonly struct Color : IEquatable<Color>
{
    private readonly int _argb;

    public Color(int argb)
    {
        _argb = argb;
    }

    public Color(byte r, byte g, byte b, byte a)
    {
        _argb = (a << 24) | (r << 16) | (g << 8) | b;
    }

    public static Color Transparent => new(0);

    public byte A => (byte)((_argb >> 24) & 0xFF);

    public byte R => (byte)((_argb >> 16) & 0xFF);

    public byte G => (byte)((_argb >> 8) & 0xFF);

    public byte B => (byte)(_argb & 0xFF);

    public int ToArgb() => _argb;

    public bool Equals(Color other) => _argb == other._argb;

    public override bool Equals(object obj) => obj is Color other && Equals(other);

    public override int GetHashCode() => _argb;

    public override string ToString() => $"#{(uint)_argb:X8}";

    public static bool operator ==(Color left, Color right) => left.Equals(right);

    public static bool operator !=(Color left, Color right) => !left.Equals(right);
}
