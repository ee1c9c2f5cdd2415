/*
 * Holds the string names for the two screen orientations, landscape and portrait.
 */
namespace MitaNex.Mobile.Constants;

public static class AppConstants
{
    public const string Landscape = "Landscape";
    public const string Portrait = "Portrait";
}
