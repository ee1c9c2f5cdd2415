// Stand-in for MAUI: an image from a file bundled with the app or on the device.
namespace Microsoft.Maui.Controls;

public sealed class FileImageSource : ImageSource
{
    public static readonly BindableProperty FileProperty = BindableProperty.Create(nameof(File), typeof(string), typeof(FileImageSource), null);

    public string File
    {
        get => (string)GetValue(FileProperty);
        set => SetValue(FileProperty, value);
    }

    public override bool IsEmpty => string.IsNullOrEmpty(File);

    public override string ToString() => $"File: {File}";
}
