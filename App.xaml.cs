/*
 * Sets up the application: registers the component licence, starts field timers, fixes the light
 * theme, logs battery changes and unhandled exceptions, and opens on the login page. On start it
 * fetches the server UTC time, retrying every 30 seconds until that succeeds. Going to sleep saves
 * the corrected sleep time to the database. On resume, CheckAndActionDeviceLogout compares that
 * time with a configured daily logout time of day, then either logs out at once or arms
 * _logoutTimer for the next occurrence. Logout goes through the AppListViewModel found on the
 * current main page, then clears the saved sleep time and stops the timer.
 */
using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Messages;
using MitaNex.Mobile.Repository;
using MitaNex.Mobile.Timers;
using MitaNex.Mobile.ViewModels;
using MitaNex.Mobile.Views;
using CommunityToolkit.Mvvm.Messaging;
using Syncfusion.Licensing;

namespace MitaNex.Mobile
{
    public partial class App : Application
    {
        /// <summary>
        /// Created once in the constructor and reused; its Tick handler is attached and its
        /// Interval is set only by CheckAndActionDeviceLogout.
        /// </summary>
        private readonly IDispatcherTimer _logoutTimer;

        public static bool IsInBackground { get; private set; }
        public App()
        {
            SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");

            InitializeComponent();

            _logoutTimer = Dispatcher.CreateTimer();
            TimerFieldTimer.Current.StartAllTimers();

            Application.Current.UserAppTheme = AppTheme.Light;
            Battery.BatteryInfoChanged += OnBatteryInfoChanged;

            AppDomain.CurrentDomain.UnhandledException += (s, e) => Logging.LogException(e.ExceptionObject as Exception);

            // GetAppListViewModel returns null while the login page is shown, so the warning is
            // dropped there.
            WeakReferenceMessenger.Default.Register<LowMemoryWarningMessage>(this, (r, m) =>
            {
                GetAppListViewModel()?.ShowLowMemoryWarning();
            });

            MainPage = new LoginPage(null);
        }

        protected override void OnStart()
        {
            InitServerUTCTimeStamp();
            DeviceInfoHelper.LogDeviceAndAppInfo("OnStart");
        }

        protected override async void OnSleep()
        {
            try
            {
                IsInBackground = true;
                LocalDiagnostics.LogEvent($"Application - On Sleep {DateTimeHelper.NowCorrected()}");
                // Unsubscribed while in the background and resubscribed in OnResume.
                Battery.BatteryInfoChanged -= OnBatteryInfoChanged;

                var database = DependencyService.Get<IDatabaseService>().Database;
                if (database != null)
                {
                    await database.SetOnSleepDateTimeAsync(DateTimeHelper.NowCorrected());
                    // The timer is stopped only when a database exists; otherwise it keeps running
                    // while asleep.
                    _logoutTimer.Stop();
                }
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
            }
        }

        protected override async void OnResume()
        {
            try
            {
                IsInBackground = false;
                DeviceInfoHelper.LogDeviceAndAppInfo("OnResume");
                Battery.BatteryInfoChanged += OnBatteryInfoChanged;

                await CheckAndActionDeviceLogout();
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
            }
        }

        private void InitServerUTCTimeStamp()
        {
            try
            {
                bool getUtcTimeSuccess = false;
                Task.Factory.StartNew(async () =>
                {
                    getUtcTimeSuccess = await DateTimeHelper.RefreshServerUTCDateTime();
                });

                // The first check runs 30 seconds after start. Returning true repeats the timer,
                // so it keeps retrying until a refresh reports success.
                Dispatcher.StartTimer(TimeSpan.FromSeconds(30), () =>
                {
                    if (!getUtcTimeSuccess)
                    {
                        Task.Factory.StartNew(async () =>
                        {
                            getUtcTimeSuccess = await DateTimeHelper.RefreshServerUTCDateTime();
                        });
                    }
                    return !getUtcTimeSuccess;
                });
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
            }
        }

        public async Task CheckAndActionDeviceLogout()
        {
            try
            {
                if (DependencyService.Get<IDatabaseService>().Database != null)
                {
                    // DeviceLogoutTimeMinutes is read as minutes after midnight of the current
                    // day; a null configuration or value skips all logout handling.
                    var timeInMinutes = (await DependencyService.Get<IDatabaseService>().Database.ReadConfigurationAsync())?.DeviceLogoutTimeMinutes;
                    if (timeInMinutes.HasValue)
                    {
                        var now = DateTimeHelper.NowCorrected();
                        // For example, 1080 minutes gives 18:00 today.
                        var dateTimeToLogOut = now.Date.Add(TimeSpan.FromMinutes(timeInMinutes.Value));

                        var onSleepDate = (await DependencyService.Get<IDatabaseService>().Database.ReadConfigurationAsync())?.OnSleepDateTime;
                        if (onSleepDate.HasValue && onSleepDate != DateTime.MinValue)
                        {
                            // Logs out only if today's logout time has already passed and the
                            // device went to sleep before it. With logout at 18:00, sleeping at
                            // 17:30 and resuming at 19:00 logs out; sleeping at 18:30 does not. A
                            // MinValue sleep time means it was cleared by ResetLogoutTimer.
                            if (dateTimeToLogOut < now && onSleepDate < dateTimeToLogOut)
                            {
                                //Time to loggout now.
                                Logging.LogEvent("Application - Auto Logout", null);
                                await DoLogout();
                                return;
                            }
                        }

                        // A logout time already passed today is moved to tomorrow, so the interval
                        // stays positive. Resuming at 19:00 with an 18:00 setting gives 23 hours;
                        // resuming at 10:00 gives 8 hours.
                        if (dateTimeToLogOut < now)
                        {
                            dateTimeToLogOut = dateTimeToLogOut.AddDays(1);
                        }

                        _logoutTimer.Interval = dateTimeToLogOut - now;
                        // Removing the handler before adding it keeps repeated resumes from
                        // attaching it more than once.
                        _logoutTimer.Tick -= LogoutTimer_Tick;
                        _logoutTimer.Tick += LogoutTimer_Tick;
                        _logoutTimer.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
            }
        }

        private async void LogoutTimer_Tick(object sender, EventArgs e)
        {
            await DoLogout();
        }

        /// <summary>
        /// Nothing happens, and the timer is left as it is, when no AppListViewModel can be found.
        /// </summary>
        private async Task DoLogout()
        {
            try
            {
                var viewModel = GetAppListViewModel();
                if (viewModel != null)
                {
                    LocalDiagnostics.LogEvent("Application - Device Logout");
                    // Page changes run on the main thread, because this can be reached from the
                    // timer tick or a background continuation.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        viewModel.Logout();
                        Application.Current.MainPage = new LoginPage(null);
                    });
                    // Clearing the sleep time stops a later resume from triggering a second logout
                    // for the same passed deadline.
                    await ResetLogoutTimer();
                }
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
            }
        }

        /// <summary>
        /// Handles the two layouts: on phone, a NavigationPage rooted at MainPagePhone; on tablet,
        /// an AppListPage in the flyout, which may be wrapped in a NavigationPage. Any other main
        /// page gives null.
        /// </summary>
        internal static AppListViewModel GetAppListViewModel()
        {
            AppListViewModel viewModel = null;
            if (Application.Current.MainPage is NavigationPage navigationPage && navigationPage.RootPage is MainPagePhone)
            {
                viewModel = ((Application.Current.MainPage as NavigationPage)?.RootPage as MainPagePhone)?.viewModel;
            }
            else if (Application.Current.MainPage is MainPageTablet tablet)
            {
                viewModel = (((tablet.Flyout as NavigationPage)?.RootPage ?? tablet.Flyout) as AppListPage)?.AppListViewModel;
            }

            return viewModel;
        }

        public async Task ResetLogoutTimer()
        {
            try
            {
                // DateTime.MinValue is the marker that CheckAndActionDeviceLogout treats as no
                // recorded sleep.
                await DependencyService.Get<IDatabaseService>().Database?.SetOnSleepDateTimeAsync(DateTime.MinValue);
                _logoutTimer.Stop();
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
            }
        }

        private void OnBatteryInfoChanged(object sender, BatteryInfoChangedEventArgs e)
        {
            LocalDiagnostics.LogEvent($"Battery {e.ChargeLevel:P}, {e.State}, {e.PowerSource}");
        }
    }
}
