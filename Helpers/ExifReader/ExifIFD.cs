/*
 * Tag numbers that point to the EXIF and GPS sub-directories.
 */
namespace MitaNex.Mobile.Helpers.ExifReader;

public enum ExifIFD
{
    Exif = 0x8769, // 34665
    Gps  = 0x8825, // 34853
}
