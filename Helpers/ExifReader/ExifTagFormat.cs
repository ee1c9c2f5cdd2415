namespace MitaNex.Mobile.Helpers.ExifReader;

public enum ExifTagFormat
{
    BYTE = 1,
    STRING = 2,
    USHORT = 3,
    ULONG = 4,
    URATIONAL = 5,
    SBYTE = 6,
    UNDEFINED = 7,  // A sequence of bytes, the meaning of which is defined by the codification field.
    SSHORT = 8,
    SLONG = 9,
    SRATIONAL = 10,
    SINGLE = 11,
    DOUBLE = 12,
    /// <summary>
    /// NUM_FORMATS shares 12 with DOUBLE, so the two names are one value.
    /// </summary>
    NUM_FORMATS = 12,
}
