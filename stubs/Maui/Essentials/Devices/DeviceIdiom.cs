// Stand-in for MAUI Essentials: DeviceIdiom, the kind of device (phone, tablet...).
namespace Microsoft.Maui.Devices;

public readonly struct DeviceIdiom : IEquatable<DeviceIdiom>
{
    private readonly string _name;

    private DeviceIdiom(string name)
    {
        _name = name;
    }

    public static DeviceIdiom Phone { get; } = new("Phone");

    public static DeviceIdiom Tablet { get; } = new("Tablet");

    public static DeviceIdiom Desktop { get; } = new("Desktop");

    public static DeviceIdiom TV { get; } = new("TV");

    public static DeviceIdiom Watch { get; } = new("Watch");

    public static DeviceIdiom Unknown { get; } = new("Unknown");

    /// <summary>
    /// This stub accepts a null or empty name, unlike MAUI, which throws for either.
    /// </summary>
    public static DeviceIdiom Create(string deviceIdiom) => new(deviceIdiom);

    public bool Equals(DeviceIdiom other) => string.Equals(_name, other._name, StringComparison.Ordinal);

    public override bool Equals(object obj) => obj is DeviceIdiom other && Equals(other);

    public override int GetHashCode() => _name?.GetHashCode() ?? 0;

    public override string ToString() => _name ?? string.Empty;

    public static bool operator ==(DeviceIdiom left, DeviceIdiom right) => left.Equals(right);

    public static bool operator !=(DeviceIdiom left, DeviceIdiom right) => !left.Equals(right);
}
