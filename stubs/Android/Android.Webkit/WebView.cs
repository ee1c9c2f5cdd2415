// Stand-in for Android.Webkit: the web view a MAUI WebView wraps, with the settings the app's handler changes. Nothing is loaded.
using Android.Content;

namespace Android.Webkit;

public class WebView : Android.Views.ViewGroup
{
    public WebView(Context context)
        : base(context)
    {
    }

    public WebSettings Settings { get; } = new();
}

public class WebSettings
{
    public bool AllowFileAccess { get; set; }

    public bool MediaPlaybackRequiresUserGesture { get; set; } = true;
}
