// Stand-in for MAUI: Distance, a length on the map.
namespace Microsoft.Maui.Maps;

public readonly struct Distance : IEquatable<Distance>
{
    private const double MetersPerKilometer = 1000.0;

    public Distance(double meters)
    {
        Meters = meters;
    }

    public double Meters { get; }

    public double Kilometers => Meters / MetersPerKilometer;

    public static Distance FromMeters(double meters) => new(meters);

    public static Distance FromKilometers(double kilometers) => new(kilometers * MetersPerKilometer);

    public bool Equals(Distance other) => Meters.Equals(other.Meters);

    public override bool Equals(object obj) => obj is Distance other && Equals(other);

    public override int GetHashCode() => Meters.GetHashCode();
}
