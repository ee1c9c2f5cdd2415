// Stand-in for Android.Graphics.BitmapFactory: decodes encoded image bytes (JPEG, PNG, ...) into a Bitmap with SkiaSharp.
using SkiaSharp;

namespace Android.Graphics;

public static class BitmapFactory
{
    public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
    {
        ArgumentNullException.ThrowIfNull(data);

        using var encoded = SKData.CreateCopy(new ReadOnlySpan<byte>(data, offset, length));
        using var codec = SKCodec.Create(encoded);

        if (codec == null)
        {
            return null;
        }

        var pixels = SKBitmap.Decode(codec);

        return pixels == null ? null : new Bitmap(pixels);
    }
}
