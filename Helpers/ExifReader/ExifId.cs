namespace MitaNex.Mobile.Helpers.ExifReader;

public enum ExifId
{

    /// <summary>
    /// Unknown is -1 so it never collides with an unsigned 16-bit tag number.
    /// </summary>
    Unknown = -1,

    /// <summary>
    /// Members are not in numeric order; Description (270) comes after DateTime (306).
    /// </summary>
    ImageWidth = 256,   // 0x100
    ImageHeight = 257,  // 0x101
    Orientation = 274,  // 0x112
    XResolution = 282,  // 0x11A
    YResolution = 283,  // 0x11B
    ResolutionUnit = 296,  // 0x128
    DateTime = 306,  // 0x132
    Description = 270,  // 0x10E
    Make = 271,  // 0x10F
    Model = 272,  // 0x110
    Software = 305,  // 0x131
    Artist = 315,  // 0x13B
    ThumbnailOffset = 513,  // 0x201
    ThumbnailLength = 514,  // 0x202
    ExposureTime = 33434,  // 0x829A
    FNumber = 33437,  // 0x829D
    Copyright = 33432,  // 0x8298
    DateTimeOriginal = 36867,  // 0x9003
    FlashUsed = 37385,  // 0x9209
    UserComment = 37510,  // 0x9286

}
