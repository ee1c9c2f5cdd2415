namespace MitaNex.Mobile.Handlers;

/// <summary>
/// Multi-line text boxes without the Android underline, like the app's other entries.
/// </summary>
public class EditorHandler : Microsoft.Maui.Handlers.EditorHandler
{
    protected override void ConnectHandler(AndroidX.AppCompat.Widget.AppCompatEditText platformView)
    {
        base.ConnectHandler(platformView);

        // Clearing the background removes the underline, and the padding is zeroed so the text
        // lines up with the field edges.
        platformView.Background = null;
        platformView.SetPadding(0, 0, 0, 0);
    }
}
