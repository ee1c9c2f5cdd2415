// Stand-in for MAUI: Device, the old static helpers (this headless device is an Android one).
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;

namespace Microsoft.Maui.Controls;

public static class Device
{
    public const string Android = "Android";
    public const string iOS = "iOS";
    public const string WinUI = "WinUI";
    public const string MacCatalyst = "MacCatalyst";

    public static string RuntimePlatform => DeviceInfo.Platform.ToString();

    public static DeviceIdiom Idiom => DeviceInfo.Idiom;

    public static void BeginInvokeOnMainThread(Action action) => MainThread.BeginInvokeOnMainThread(action);

    public static void StartTimer(TimeSpan interval, Func<bool> callback)
    {
        Dispatching.DispatcherExtensions.StartTimer(Dispatching.Dispatcher.Main, interval, callback);
    }
}
