/*
 * Flash states; No and Fired are implicitly 0 and 1, and the others have explicit codes.
 */
namespace MitaNex.Mobile.Helpers.ExifReader;

public enum ExifFlash
{

    No,
    Fired,

    StrobeReturnLightDetected = 6,

    On = 8,
    Off = 16,
    Auto = 24,

    FlashFunctionPresent = 32,
    RedEyeReduction = 64,
}
