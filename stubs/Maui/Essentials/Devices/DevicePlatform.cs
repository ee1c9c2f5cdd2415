// Stand-in for MAUI Essentials: DevicePlatform, the operating system a device runs.
namespace Microsoft.Maui.Devices;

public readonly struct DevicePlatform : IEquatable<DevicePlatform>
{
    private readonly string _name;

    private DevicePlatform(string name)
    {
        _name = name;
    }

    public static DevicePlatform Android { get; } = new("Android");

    public static DevicePlatform iOS { get; } = new("iOS");

    public static DevicePlatform Unknown { get; } = new("Unknown");

    /// <summary>
    /// This stub accepts a null or empty name, unlike MAUI, which throws for either.
    /// </summary>
    public static DevicePlatform Create(string devicePlatform) => new(devicePlatform);

    public bool Equals(DevicePlatform other) => string.Equals(_name, other._name, StringComparison.Ordinal);

    public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

    public override int GetHashCode() => _name?.GetHashCode() ?? 0;

    public override string ToString() => _name ?? string.Empty;

    public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);

    public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
}
