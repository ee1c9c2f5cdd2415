/*
 * Declares string message keys whose values equal their own member names through nameof, so
 * FixPortrait holds the text FixPortrait; the names cover fixing and releasing orientation, screen
 * sleep and the network activity indicator.
 */
namespace MitaNex.Mobile.Constants
{
    public class MessagingCenter
    {
        public const string FixPortrait = nameof(MitaNex.Mobile.Constants.MessagingCenter.FixPortrait);
        public const string FixLandscape = nameof(MitaNex.Mobile.Constants.MessagingCenter.FixLandscape);
        public const string ReleaseOrientationFix = nameof(MitaNex.Mobile.Constants.MessagingCenter.ReleaseOrientationFix);
        public const string PreventScreenSleep = nameof(MitaNex.Mobile.Constants.MessagingCenter.PreventScreenSleep);
        public const string AllowScreenSleep = nameof(MitaNex.Mobile.Constants.MessagingCenter.AllowScreenSleep);
        public const string HideNetworkActivityIndicator = nameof(MitaNex.Mobile.Constants.MessagingCenter.HideNetworkActivityIndicator);
    }
}
