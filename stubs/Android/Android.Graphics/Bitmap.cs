// Stand-in for Android.Graphics.Bitmap: decoded pixels, held by SkiaSharp, that can be written out as JPEG or PNG.
using SkiaSharp;

namespace Android.Graphics;

/// <summary>
/// Wraps an SKBitmap that Recycle disposes, after which any use of the pixels throws.
/// </summary>
public sealed class Bitmap : IDisposable
{
    private SKBitmap _pixels;

    internal Bitmap(SKBitmap pixels)
    {
        _pixels = pixels;
    }

    public enum CompressFormat
    {
        Jpeg,
        Png
    }

    public int Width => Pixels.Width;

    public int Height => Pixels.Height;

    public bool IsRecycled => _pixels == null;

    private SKBitmap Pixels => _pixels ?? throw new InvalidOperationException("Can't use a recycled bitmap.");

    public bool Compress(CompressFormat format, int quality, Stream stream)
    {
        var encoding = format == CompressFormat.Png ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg;

        // Quality outside 0 to 100 is clamped here, where Android's compress throws
        // IllegalArgumentException.
        using var data = Pixels.Encode(encoding, Math.Clamp(quality, 0, 100));

        if (data == null)
        {
            return false;
        }

        data.SaveTo(stream);

        return true;
    }

    public void Recycle()
    {
        _pixels?.Dispose();
        _pixels = null;
    }

    public void Dispose()
    {
        Recycle();
    }

    public static explicit operator Bitmap(Java.Lang.Object value)
    {
        if (value == null)
        {
            return null;
        }

        if (value.WrappedArray is byte[] data)
        {
            var bitmap = BitmapFactory.DecodeByteArray(data, 0, data.Length);

            if (bitmap != null)
            {
                return bitmap;
            }
        }

        throw new InvalidCastException("The object does not hold an image.");
    }
}
