// Stand-in for MAUI: OnPlatform<T>, a value per platform (this headless device is Android).
namespace Microsoft.Maui.Controls;

[ContentProperty(nameof(Platforms))]
public class OnPlatform<T>
{
    public IList<On> Platforms { get; } = new List<On>();

    public T Default { get; set; }

    public static implicit operator T(OnPlatform<T> onPlatform)
    {
        var platform = Microsoft.Maui.Devices.DeviceInfo.Platform.ToString();
        foreach (var on in onPlatform.Platforms)
        {
            if (on.Platform != null && on.Platform.Any(p => string.Equals(p, platform, StringComparison.OrdinalIgnoreCase)))
            {
                return ValueConversion.TryConvert(on.Value, typeof(T), out var converted) ? (T)converted : default;
            }
        }
        return onPlatform.Default;
    }
}

[ContentProperty(nameof(Value))]
public sealed class On
{
    [System.ComponentModel.TypeConverter(typeof(ListStringTypeConverter))]
    public IList<string> Platform { get; set; }

    public object Value { get; set; }
}
