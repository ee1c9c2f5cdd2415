// Stand-in for MAUI: an image read from a stream when it is needed.
namespace Microsoft.Maui.Controls;

public sealed class StreamImageSource : ImageSource
{
    public static readonly BindableProperty StreamProperty = BindableProperty.Create(nameof(Stream), typeof(Func<CancellationToken, Task<Stream>>), typeof(StreamImageSource), null);

    public Func<CancellationToken, Task<Stream>> Stream
    {
        get => (Func<CancellationToken, Task<Stream>>)GetValue(StreamProperty);
        set => SetValue(StreamProperty, value);
    }

    public override bool IsEmpty => Stream == null;

    public override string ToString() => "Stream";
}
