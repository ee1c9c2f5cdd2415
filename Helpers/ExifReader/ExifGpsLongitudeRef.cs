/*
 * Longitude hemisphere, with Unknown as the zero default ahead of East and West.
 */
namespace MitaNex.Mobile.Helpers.ExifReader;

public enum ExifGpsLongitudeRef
{
    Unknown,
    East,
    West,
}
