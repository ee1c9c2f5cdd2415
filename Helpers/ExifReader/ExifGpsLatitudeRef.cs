/*
 * Latitude hemisphere, with Unknown as the zero default ahead of North and South.
 */
namespace MitaNex.Mobile.Helpers.ExifReader;

public enum ExifGpsLatitudeRef
{
    Unknown,
    North,
    South,
}
