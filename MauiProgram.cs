/*
 * Configures and starts the Android MAUI app. MainApplication hands startup to
 * MauiProgram.CreateMauiApp, which sets the App type, fonts, a pressed-effect mapping, custom
 * Editor and WebView handlers, maps and the Community Toolkit. It then registers services and
 * builds the app. RegisterServices puts services into MAUI's DependencyService rather than the
 * builder's container, and most are single instances created at once. Resource exposes the
 * generated Android resource constants.
 */
using MitaNex.Mobile.API;
using MitaNex.Mobile.Effects;
using MitaNex.Mobile.Interfaces;
using MitaNex.Mobile.Repository;
using MitaNex.Mobile.Services;
using MitaNex.Mobile.Services.Interfaces;
using MitaNex.Mobile.Sync;
using CommunityToolkit.Maui;
using MitaNex.Mobile.Handlers;
using MitaNex.Mobile.Droid.Services;

namespace MitaNex.Mobile;

/// <summary>
/// Hosting the app builder and registering services.
/// </summary>
internal static class MauiAppBuilderExtensions
{
    public static MauiAppBuilder RegisterServices(this MauiAppBuilder mauiAppBuilder)
    {
        DependencyService.RegisterSingleton<IDatabaseService>(new DatabaseService());

        // Registered by type, not by instance, so DependencyService creates the instance itself
        // when it is first requested.
        DependencyService.Register<SynchroniseService>();

        //Sync
        DependencyService.RegisterSingleton<IMediaSyncProgressTracker>(new MediaSyncProgressTracker());
        DependencyService.RegisterSingleton<ISyncProgressTracker>(new SyncProgressTracker());
        DependencyService.RegisterSingleton<ICloudAPIClient>(new CloudAPIClient());

        //Services
        DependencyService.RegisterSingleton<IGeoLocationService>(new GeoLocationService());
        DependencyService.RegisterSingleton<IDatabaseVersionUpgrader>(new DatabaseVersionUpgrader());
        DependencyService.RegisterSingleton<IToastService>(new ToastService());

        // The Android-specific implementation backs the shared IActionSheet interface.
        DependencyService.RegisterSingleton<IActionSheet>(new Droid.Services.ActionSheet());

        DependencyService.RegisterSingleton<IStorageService>(new StorageService());
        DependencyService.RegisterSingleton<ISystemUptimeService>(new SystemUptimeService());
        DependencyService.RegisterSingleton<IPhotoService>(new PhotoService());
        DependencyService.RegisterSingleton<IBackgroundSyncService>(new BackgroundSyncService());

        DependencyService.RegisterSingleton<IControlFactory>(new ControlFactory());

        // Returns the same builder so the call can be chained with other configuration.
        return mauiAppBuilder;
    }
}
/// <summary>
/// The main program for the MAUI application.
/// </summary>
public static class MauiProgram
{
    #region Methods

    /// <summary>
    /// Creates and configures the MAUI application.
    /// </summary>
    /// <returns>An instance of the MauiApp class that represents the configured application.</returns>
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();

        builder
            .UseMauiApp<App>()
            .ConfigureFonts(fonts =>
            {
                fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
            })
            .ConfigureEffects(effects =>
            {
                // Runs the shared LongPressedEffect through its Android implementation.
                effects.Add<LongPressedEffect, Droid.Effects.AndroidPressedEffect>();
            })
            .ConfigureMauiHandlers(handlers =>
            {
                // These handlers replace MAUI's default platform handlers for every Editor and
                // WebView in the app.
                handlers.AddHandler(typeof(Editor), typeof(EditorHandler));

                handlers.AddHandler(typeof(WebView), typeof(WebViewHandler));
            })
            .UseMauiMaps()
            .UseMauiCommunityToolkit();


        // Runs after the builder is configured; the registrations go to DependencyService, not to
        // builder.Services.
        builder.RegisterServices();

        return builder.Build();
    }

    #endregion
}




/// <summary>
/// Marks this class as the Android application that the runtime starts.
/// </summary>
[Android.App.ApplicationAttribute]
public class MainApplication : MauiApplication
{
    public MainApplication(IntPtr handle, Android.Runtime.JniHandleOwnership ownership)
        : base(handle, ownership)
    {
    }

    /// <summary>
    /// Android calls this at startup, so all app configuration comes from MauiProgram.
    /// </summary>
    protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
}


/// <summary>
/// More code info can be found <a href="https://learn.microsoft.com/en-us/xamarin/android/app-fundamentals/project-structure?tabs=windows#adding-resourceweb">here</a>
/// </summary>
public class Resource : _Microsoft.Android.Resource.Designer.ResourceConstant
{
}
