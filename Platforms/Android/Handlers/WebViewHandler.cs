namespace MitaNex.Mobile.Handlers;

/// <summary>
/// Web views that play the videos recorded on the device: they may read the app's files and start media themselves.
/// </summary>
public class WebViewHandler : Microsoft.Maui.Handlers.WebViewHandler
{
    protected override void ConnectHandler(Android.Webkit.WebView platformView)
    {
        base.ConnectHandler(platformView);

        // Lets the page load files from the app's storage and start playback without a tap.
        platformView.Settings.AllowFileAccess = true;
        platformView.Settings.MediaPlaybackRequiresUserGesture = false;
    }
}
