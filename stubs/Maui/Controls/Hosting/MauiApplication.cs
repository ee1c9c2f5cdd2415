// Stand-in for MAUI: MauiApplication, the Android application object. The host creates it and calls OnCreate(), which
// builds the MauiApp, creates the registered Application (setting Application.Current) and starts it.
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui;

public abstract class MauiApplication
{
    protected MauiApplication(IntPtr handle, Android.Runtime.JniHandleOwnership ownership)
    {
        Handle = handle;
    }

    public IntPtr Handle { get; }

    public MauiApp MauiApp { get; private set; }

    public Microsoft.Maui.Controls.Application Application { get; private set; }

    public virtual void OnCreate()
    {
        if (!HeadlessMainThread.IsAttached)
        {
            HeadlessMainThread.Attach();
        }
        MauiApp = CreateMauiApp();
        Application = MauiApp.CreateApplication();
        Microsoft.Maui.Controls.Application.Current = Application;
        Application.SendStart();
    }

    protected abstract MauiApp CreateMauiApp();
}
