/*
 * Builds the application object: runs MobileAppConstants.Init, then subscribes the app to
 * low-memory messages so that each one logs current memory usage.
 */
using CommunityToolkit.Mvvm.Messaging;
using MitaNex.Mobile.Messages;
using MitaNex.Mobile.Services;
using MitaNex.Mobile.Utilities;

namespace MitaNex.Mobile;

public partial class App : Application
{
    public App()
    {
        AppDomain.CurrentDomain.UnhandledException += (_, _) =>
        {
        };

        MobileAppConstants.Init();

        WeakReferenceMessenger.Default.Register<LowMemoryWarningMessage>(this, (_, _) => MemoryMonitor.LogMemoryUsage("Low Memory Info"));
    }


}
