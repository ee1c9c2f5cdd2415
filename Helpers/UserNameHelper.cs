/*
 * Replaces "@" with "_at_" in a username; null or empty input gives five underscores.
 */
namespace MitaNex.Mobile.Helpers;
public static class UserNameHelper
{
    public static string CleanUserName(string username)
    {
        if(string.IsNullOrEmpty(username))
        {
            return "_____";
        }
        return username.Replace("@", "_at_");
    }
}
