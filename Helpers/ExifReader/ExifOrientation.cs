/*
 * Image orientation values; Undefined is 0, so Normal is 1 and Rotate270 is 8.
 */
namespace MitaNex.Mobile.Helpers.ExifReader;

public enum ExifOrientation
{
    Undefined,
    Normal,
    FlipHorizontal,
    Rotate180,
    FlipVertical,
    Transpose,
    Rotate90,
    Transverse,
    Rotate270
}
