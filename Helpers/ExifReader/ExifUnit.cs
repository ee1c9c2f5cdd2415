namespace MitaNex.Mobile.Helpers.ExifReader;

/// <summary>
/// Values start at 1 to match the ResolutionUnit codes; zero has no name.
/// </summary>
public enum ExifUnit
{
    Undefined = 1, // Does not exist in the stored EXIF data.
    Inch = 2,
    Centimeter = 3,
}
