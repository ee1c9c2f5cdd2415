// Stand-in for MAUI: ImageSource, where an image comes from (a file name, a stream factory or a URI).
using System.ComponentModel;
using System.Globalization;

namespace Microsoft.Maui.Controls;

[TypeConverter(typeof(ImageSourceConverter))]
public abstract class ImageSource : Element
{
    public virtual bool IsEmpty => false;

    public static ImageSource FromFile(string file) => new FileImageSource { File = file };

    /// <summary>
    /// In this stub the stream delegate runs on the caller's thread when Stream is invoked, and it
    /// throws directly. MAUI runs it through Task.Run, so failures come back in the task.
    /// </summary>
    public static ImageSource FromStream(Func<Stream> stream) => new StreamImageSource { Stream = _ => Task.FromResult(stream()) };

    public static ImageSource FromStream(Func<CancellationToken, Task<Stream>> stream) => new StreamImageSource { Stream = stream };

    public static ImageSource FromUri(Uri uri)
    {
        if (!uri.IsAbsoluteUri)
        {
            throw new ArgumentException("An image URI must be absolute.", nameof(uri));
        }
        return new UriImageSource { Uri = uri };
    }

    public static implicit operator ImageSource(string source)
    {
        return Uri.TryCreate(source, UriKind.Absolute, out var uri) && uri.Scheme != "file" ? FromUri(uri) : FromFile(source);
    }

    public static implicit operator ImageSource(Uri uri) => uri == null ? null : FromUri(uri);
}

public sealed class ImageSourceConverter : TypeConverter
{
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string) || sourceType == typeof(Uri);

    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
        return value switch
        {
            string text => (ImageSource)text.Trim(),
            Uri uri => (ImageSource)uri,
            _ => base.ConvertFrom(context, culture, value),
        };
    }
}
