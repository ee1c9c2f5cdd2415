/*
 * Runs the sign-in screen. The constructor makes an AuthenticationViewModel the binding context
 * and picks a logo. OnAppearing refreshes labels, checks permission status and asks the server
 * about the app version. SignInButton_Clicked passes the entered credentials to the view model and
 * replaces the app's main page on success. OnAppearing may clear _currentVersionIsSupported, and
 * the sign-in and password-reset handlers read it to refuse work. Five logo taps, counted in
 * _numberOfImageTaps, open admin settings for certain user name suffixes.
 */
using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.ViewModels;
using Microsoft.Maui.ApplicationModel;
using CommunityToolkit.Maui.Extensions;
using MitaNex.Mobile.Repository;
using MitaNex.Mobile.Interfaces;

namespace MitaNex.Mobile.Views
{
    public partial class LoginPage : BasePage
    {
        /// <summary>
        /// Counts logo taps toward the five-tap gesture, and is reset on each appearance and
        /// whenever it reaches five.
        /// </summary>
        private int _numberOfImageTaps = 0;
        /// <summary>
        /// User name passed in by navigation; when set, it takes priority over the last login name
        /// and can replace the logo.
        /// </summary>
        private string _defaultUserName;
        private AuthenticationViewModel viewModel;
        /// <summary>
        /// Starts true and is only ever set to false, by the version check in OnAppearing, after
        /// which it stays false for this page instance.
        /// </summary>
        private bool _currentVersionIsSupported = true;

        public LoginPage(string defaultUserName = null)
        {
            InitializeComponent();

            _defaultUserName = defaultUserName;
            // The same instance is kept in viewModel so handlers can call it directly while
            // bindings reach it through BindingContext.
            BindingContext = viewModel = new AuthenticationViewModel();

            // Order matters: the last-login logo is applied first so that a user-specific logo
            // found for _defaultUserName below overwrites it.
            SetLogoImageSource();

            // overwrite picture if set by navigation
            if (!String.IsNullOrEmpty(_defaultUserName))
            {
                string userLogoUrl = viewModel.GetUserLogoUrl(_defaultUserName);
                if (!string.IsNullOrEmpty(userLogoUrl))
                {
                    LogoImage.Source = userLogoUrl;
                }
            }
        }

        /// <summary>
        /// Sets Logo Image Source
        /// </summary>
        private void SetLogoImageSource()
        {
            // The lower-cased "http" prefix test accepts both http and https addresses; an empty
            // or relative value leaves the current logo in place.
            if (!String.IsNullOrEmpty(viewModel.LastLoginLogoUrl) && viewModel.LastLoginLogoUrl.ToLower().StartsWith("http"))
            {
                LogoImage.Source = new UriImageSource
                {
                    Uri = new Uri(viewModel.LastLoginLogoUrl),
                    CachingEnabled = true,
                    CacheValidity = TimeSpan.FromDays(100)
                };
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Disposes the view model's UserDatabase, if there is one, each time the page appears;
            // the null-conditional call skips it when it is null.
            viewModel.UserDatabase?.Dispose();

            APIInstanceLabel.Text = Helpers.ApplicationVariable.APIDisplayNameOnLoginPage;

             // The queued work runs after OnAppearing returns, so the tap counter and labels below
             // are set first, and a sign-in tap can arrive before _currentVersionIsSupported is
             // cleared.
             MainThread.BeginInvokeOnMainThread(async () =>
            {
                // re-check location permission if it is unknown or denied
                var locationPermissionStatus = await Microsoft.Maui.ApplicationModel.Permissions.CheckStatusAsync<Microsoft.Maui.ApplicationModel.Permissions.LocationWhenInUse>();
                if (locationPermissionStatus == PermissionStatus.Denied || locationPermissionStatus == PermissionStatus.Unknown)
                {
                    await Microsoft.Maui.ApplicationModel.Permissions.CheckStatusAsync<Microsoft.Maui.ApplicationModel.Permissions.LocationWhenInUse>();
                }

                // re-check camera permission if it is unknown or denied
                var cameraAccess = await Microsoft.Maui.ApplicationModel.Permissions.CheckStatusAsync<Microsoft.Maui.ApplicationModel.Permissions.Camera>();
                if (cameraAccess == PermissionStatus.Denied || cameraAccess == PermissionStatus.Unknown)
                {
                    await Microsoft.Maui.ApplicationModel.Permissions.CheckStatusAsync<Microsoft.Maui.ApplicationModel.Permissions.Camera>();
                }

                // Without internet access the version check is skipped and
                // _currentVersionIsSupported keeps its current value.
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    // check the API app version, and get upgrade message if app requires upgrade
                    var (upgradeAvailableMessage, isSupported) = await viewModel.GetAppVersionUpgradeMessageAsync();

                    // An unsupported result only blocks sign-in when it comes with a message; an
                    // empty message with isSupported false leaves signing in allowed.
                    if (!String.IsNullOrEmpty(upgradeAvailableMessage))
                    {
                        // display the popup message in an alert
                        await DisplayAlert(MitaNex.Mobile.Resources.Translations.AppResources.AppVersion_Notice,
                            upgradeAvailableMessage,
                            MitaNex.Mobile.Resources.Translations.AppResources.OK);

                        // if the API app says this version may break connectivity, block signing in
                        if (!isSupported)
                        {
                            _currentVersionIsSupported = false;
                        }
                    }
                }
            });

            _numberOfImageTaps = 0;

            VersionLabel.Text = $"{MitaNex.Mobile.Resources.Translations.AppResources.MobileVersionLabel} v{AppInfo.VersionString} ({AppInfo.BuildString})";
            // A name given by navigation wins over the stored last login name.
            UsernameEntry.Text = _defaultUserName ?? viewModel.LastLoginUsername;
        }

        private async void SignInButton_Clicked(object sender, EventArgs e)
        {
            if (_currentVersionIsSupported)
            {
                if (!String.IsNullOrEmpty(UsernameEntry.Text) && !String.IsNullOrEmpty(PasswordEntry.Text))
                {
                    // result could be an error message, or a login id if successful login
                    var result = await viewModel.SignIn(UsernameEntry.Text, PasswordEntry.Text);

                    // A result that parses as a Guid means success; any other string is treated as
                    // a message to show the user.
                    if (Guid.TryParse(result, out Guid ssoLoginId))
                    {
                        // Reapplies the logo from LastLoginLogoUrl before the page is replaced.
                        SetLogoImageSource();

                        // Phones get MainPagePhone inside a navigation stack; every other idiom
                        // gets MainPageTablet directly.
                        if (DeviceInfo.Idiom == DeviceIdiom.Phone)
                        {
                            Application.Current.MainPage = new NavigationPage(new MainPagePhone());
                        }
                        else
                        {
                            Application.Current.MainPage = new MainPageTablet();
                        }

                        // reset on sleep date now that we are logged in
                        await DependencyService.Get<IDatabaseService>().Database.SetOnSleepDateTimeAsync(DateTime.MinValue);

                        // ensure periodic logout setting is respected (if user had to log in before the expiry was reached)
                        await (Microsoft.Maui.Controls.Application.Current as App).CheckAndActionDeviceLogout();
                    }
                    else
                    {
                        // Only this exact unreachable-server text gets a modal alert; any other
                        // failure text is shown as a long toast.
                        if (result == MitaNex.Mobile.Resources.Translations.AppResources.UnableToReachAuthenticationServer)
                        {
                            await DisplayAlert(MitaNex.Mobile.Resources.Translations.AppResources.Alert, MitaNex.Mobile.Resources.Translations.AppResources.UnableToReachAuthenticationServer, MitaNex.Mobile.Resources.Translations.AppResources.OK);
                        }
                        else
                        {
                            // display Toaster
                            await ToastService.ShowLongToastAsync(result);
                        }

                        // The password is cleared after every failed attempt, while the user name
                        // is kept for retrying.
                        PasswordEntry.Text = string.Empty;
                    }
                }
                else
                {
                    // Reached when either field is null or empty; a value of only spaces passes
                    // the check above.
                    await DisplayAlert(MitaNex.Mobile.Resources.Translations.AppResources.UserAuthentication, MitaNex.Mobile.Resources.Translations.AppResources.MissingCredentials, MitaNex.Mobile.Resources.Translations.AppResources.Dismiss);
                }
            }
            else
            {
                await DisplayAlert(MitaNex.Mobile.Resources.Translations.AppResources.Alert, MitaNex.Mobile.Resources.Translations.AppResources.CurrentVersionNotSupported, MitaNex.Mobile.Resources.Translations.AppResources.OK);
            }
        }

        private async void PasswordResetButton_Clicked(object sender, EventArgs e)
        {
            // When the version is unsupported, password help does nothing and shows no message,
            // unlike sign-in, which shows an alert.
            if (_currentVersionIsSupported)
            {
                await Navigation.PushModalAsync(new NavigationPage(new PasswordHelpOptionsPage()));
            }
        }

        private void Entry_Focused(object sender, FocusEventArgs e)
        {
            // on iPad / Android, scroll to the logo when the entry is selected so the entry is viewable above the keyboard
            if (Height < Width || DeviceInfo.Current.Platform == DevicePlatform.Android)
            {
                // Runs in landscape (Height < Width) on any platform, or in any orientation on
                // Android. It keeps the horizontal offset and scrolls vertically to the logo's Y
                // position, without awaiting the scroll.
                scrollView.ScrollToAsync(scrollView.ScrollX, LogoImage.Y, true);
            }
        }

        private void OnTapGestureRecognizerTapped(object sender, EventArgs args)
        {
            _numberOfImageTaps++;

            try
            {
                // Only an exact count of five triggers; the counter then restarts, so the tenth,
                // fifteenth and later multiples of five taps trigger again.
                if (_numberOfImageTaps == 5)
                {
                    _numberOfImageTaps = 0;

                    // enable the user to configure the app if logging in as an admin
                    if (UsernameEntry.Text.ToLower().EndsWith("@mitanex") || UsernameEntry.Text.ToLower().EndsWith("@mytest"))
                    {
                        // The suffix test is case-insensitive because the name is lower-cased
                        // first.
                        Navigation.PushModalAsync(new NavigationPage(new AdminSettingsPage()));
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and not rethrown, so it does not leave this event
                // handler.
                MitaNex.Mobile.Diagnostics.Logging.LogException(ex);
            }
        }
    }
}
