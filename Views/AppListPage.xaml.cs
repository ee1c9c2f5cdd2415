/*
 * Code-behind for the page that lists the user's apps and hosts an options popup whose menu
 * commands sort the list, show or hide data collectors, switch user, log out, toggle the
 * memory-use display, flip the tablet orientation and flag a support log. Its AppListViewModel is
 * both the binding context and the target of most commands. Each command does its work and then
 * closes optionsPopUp. Each time the page appears it offers to recover a saved draft submission.
 * It also reacts to the view model's download-confirmation event. Logging out or changing user
 * replaces Application.Current.MainPage with a new LoginPage.
 */
using MitaNex.Mobile.CustomEventArgs;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Resources.Translations;
using MitaNex.Mobile.ViewModels;
using System.Windows.Input;
using static MitaNex.Mobile.Diagnostics.Logging;

namespace MitaNex.Mobile.Views;

public partial class AppListPage : ContentPage
{
    /// <summary>
    /// One settings page is built in the constructor and reused by every manual-sort request, so
    /// its state persists between openings.
    /// </summary>
    private AppListSettingsPage appListSettingsPage;

    public static readonly BindableProperty ManualSortCommandProperty =
                BindableProperty.Create(propertyName: nameof(ManualSortCommand), returnType: typeof(Command), declaringType: typeof(AppListPage),
                          defaultValue: null);

    public static readonly BindableProperty AtoZSortCommandProperty =
                BindableProperty.Create(propertyName: nameof(AtoZSortCommand), returnType: typeof(Command), declaringType: typeof(AppListPage),
                          defaultValue: null);

    public static readonly BindableProperty ToggleDataCollectorsCommandProperty =
                BindableProperty.Create(propertyName: nameof(ToggleDataCollectorsCommand), returnType: typeof(Command), declaringType: typeof(AppListPage),
                          defaultValue: null);

    public static readonly BindableProperty ChangeUserCommandProperty =
                BindableProperty.Create(propertyName: nameof(ChangeUserCommand), returnType: typeof(Command), declaringType: typeof(AppListPage),
                          defaultValue: null);

    public static readonly BindableProperty LogOutCommandProperty =
                BindableProperty.Create(propertyName: nameof(LogOutCommand), returnType: typeof(Command), declaringType: typeof(AppListPage),
                          defaultValue: null);

    public static readonly BindableProperty ToggleMemoryUseCommandProperty =
                BindableProperty.Create(propertyName: nameof(ToggleMemoryUseCommand), returnType: typeof(Command), declaringType: typeof(MainPagePhone),
                          defaultValue: null);

    public static readonly BindableProperty ToggleOrientationCommandProperty =
                BindableProperty.Create(propertyName: nameof(ToggleOrientationCommand), returnType: typeof(Command), declaringType: typeof(MainPagePhone),
                          defaultValue: null);

    public static readonly BindableProperty SendSupportLogCommandProperty =
                BindableProperty.Create(propertyName: nameof(SendSupportLogCommand), returnType: typeof(Command), declaringType: typeof(MainPagePhone),
                          defaultValue: null);

    /// <summary>
    /// Backed by bindable properties so that assigning these from code updates any view bound to
    /// them. ShowChangeUser defaults to false until the constructor finds other users.
    /// </summary>
    public static readonly BindableProperty ShowChangeUserProperty =
                BindableProperty.Create(nameof(ShowChangeUser), typeof(bool), typeof(AppListPage), defaultValue: false);
    public static readonly BindableProperty ToggleDataCollectorTextProperty =
                BindableProperty.Create(nameof(ToggleDataCollectorText), typeof(string), typeof(AppListPage), defaultValue: null);

    public static readonly BindableProperty ToggleMemoryUseTextProperty =
                BindableProperty.Create(nameof(ToggleMemoryUseText), typeof(string), typeof(MainPagePhone), defaultValue: null);

    public static readonly BindableProperty ToggleOrientationTextProperty =
                BindableProperty.Create(nameof(ToggleOrientationText), typeof(string), typeof(MainPagePhone), defaultValue: null);
    /// <summary>
    /// Plain auto-properties with no change notification. They are therefore assigned in the
    /// constructor before InitializeComponent, so bindings created there read the finished
    /// commands.
    /// </summary>
    public ICommand ManualSortCommand { get; private set; }
    public ICommand AtoZSortCommand { get; private set; }
    public ICommand ToggleDataCollectorsCommand { get; private set; }
    public ICommand ChangeUserCommand { get; private set; }
    public ICommand LogOutCommand { get; private set; }
    public ICommand ToggleMemoryUseCommand { get; private set; }
    public ICommand ToggleOrientationCommand { get; private set; }
    public ICommand SendSupportLogCommand { get; private set; }
    public bool ShowChangeUser
    {
        get => (bool)GetValue(ShowChangeUserProperty);
        set => SetValue(ShowChangeUserProperty, value);
    }

    public string ToggleDataCollectorText
    {
        get => (string)GetValue(ToggleDataCollectorTextProperty);
        set => SetValue(ToggleDataCollectorTextProperty, value);
    }

    public string ToggleMemoryUseText
    {
        get => (string)GetValue(ToggleMemoryUseTextProperty);
        set => SetValue(ToggleMemoryUseTextProperty, value);
    }

    public string ToggleOrientationText
    {
        get => (string)GetValue(ToggleOrientationTextProperty);
        set => SetValue(ToggleOrientationTextProperty, value);
    }

    /// <summary>
    /// Public field that is also the page's BindingContext, set once in the constructor.
    /// </summary>
    public AppListViewModel AppListViewModel;
    public AppListPage()
    {

        appListSettingsPage = new AppListSettingsPage
        {
            Title = AppResources.Settings
        };

        ManualSortCommand = new Command(() => DoManualSort());
        AtoZSortCommand = new Command(async () => await DoAtoZSortAsync());
        ToggleDataCollectorsCommand = new Command(async () => await DoToggleDataCollectorsAsync());
        ChangeUserCommand = new Command(() => DoChangeUser());
        LogOutCommand = new Command(async () => await DoLogOut());
        ToggleMemoryUseCommand = new Command(() => DoToggleMemoryUse());
        ToggleOrientationCommand = new Command(() => DoToggleOrientation());
        SendSupportLogCommand = new Command(async () => await SendSupportLogAsync());

        InitializeComponent();
        this.BindingContext = AppListViewModel = new AppListViewModel();
        // The initial menu labels are taken from the stored settings. The orientation label offers
        // the opposite of the current value: "Landscape" gives SwitchToPortrait, and any other
        // value, including unset, gives SwitchToLandscape.
        ToggleMemoryUseText = ApplicationVariable.ShowMemoryUse ? AppResources.HideMemoryUse : AppResources.ShowMemoryUse;
        ToggleOrientationText = ApplicationVariable.AndroidTabletScreenOrientation == "Landscape" ? AppResources.SwitchToPortrait : AppResources.SwitchToLandscape;
        AppListViewModel.OnConfirmDownload += ViewModel_OnConfirmDownload;

        // The Change User option is enabled only when, at construction, the view model reports at
        // least one other user name to switch to.
        if (AppListViewModel.GetUserNamesToChangeTo().Count > 0)
        {
            ShowChangeUser = true;
        }
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Queued on the main thread because CheckForDraft shows alerts and may push a modal page.
        // It runs on every appearance, so a draft that was neither loaded nor deleted is offered
        // again.
        MainThread.BeginInvokeOnMainThread(async () => await CheckForDraft());
    }

    /// <summary>
    /// If a draft exists, the user chooses Load or Abandon. Load rebuilds a
    /// DataCollectorSubmissionViewModel for the draft and looks for a DataCollector item in the
    /// list with the same AppID. If one is found, it is selected and the detail page opens modally.
    /// If none is found, the draft is deleted. Abandon deletes the draft. Any exception is logged
    /// rather than rethrown, so a failed recovery does not break the page.
    /// </summary>
    async Task CheckForDraft()
    {
        try
        {
            if (await AppListViewModel.HasDraftSubmission())
            {
                Diagnostics.LocalDiagnostics.LogEvent("Draft submission found");
                var ret = await DisplayAlert(AppResources.DataRecovery_Heading, AppResources.DataRecovery_Warning, AppResources.Load, AppResources.Abandon);

                if (ret)
                {
                    Diagnostics.LocalDiagnostics.LogEvent("Draft submission loaded");

                    var dataCollectorPageViewModel = new DataCollectorSubmissionViewModel(true);
                    await dataCollectorPageViewModel.ExecuteLoadItemsCommand();

                    // The item must match on both AppID and AppType DataCollector. An app with the
                    // same ID but another type does not count, and the draft is then deleted
                    // below.
                    var item = AppListViewModel.Items.Where(i => i.AppID == dataCollectorPageViewModel.AppId && i.AppType == Enums.AppType.DataCollector).FirstOrDefault();

                    if (item != null)
                    {
                        AppList.ItemSelected(item);
                        var dp = DataCollectorSubmissionDetailPage.CreatePage(dataCollectorPageViewModel.Title, dataCollectorPageViewModel);
                        await Navigation.PushModalAsync(dp);
                    }
                    else
                    {
                        await AppListViewModel.DeleteDraftSubmission();
                    }
                }
                else
                {
                    Diagnostics.LocalDiagnostics.LogEvent("Draft submission abandoned");
                    await AppListViewModel.DeleteDraftSubmission();
                }
            }
        }
        catch (Exception ex)
        {
            Diagnostics.Logging.LogException(ex);
        }
    }

    async Task DoLogOut()
    {
        var ret = await DisplayAlert(AppResources.Logout, AppResources.LogoutConfirm, AppResources.Confirm, AppResources.Cancel);
        if (ret)
        {
            await Logout();
        }
        // The popup is closed whether the user confirms or cancels.
        optionsPopUp.IsOpen = false;
    }

    void DoToggleMemoryUse()
    {

        // Flips the stored flag, relabels the menu item to offer the opposite action, and lets the
        // view model start or stop its memory-use timer.
        ApplicationVariable.ShowMemoryUse = !ApplicationVariable.ShowMemoryUse;
        ToggleMemoryUseText = ApplicationVariable.ShowMemoryUse ? AppResources.HideMemoryUse : AppResources.ShowMemoryUse;
        AppListViewModel.ToggleMemoryUseTimer();
        optionsPopUp.IsOpen = false;
    }

    /// <summary>
    /// Only after the user confirms does this flip the stored orientation: "Landscape" becomes
    /// "Portrait", and any other value becomes "Landscape". It then logs out and quits the
    /// application, so the new setting takes effect on the next launch.
    /// </summary>
    async void DoToggleOrientation()
    {

        var ret = await DisplayAlert(AppResources.Alert, AppResources.OrientationRestart, AppResources.OK, AppResources.Cancel);
        if (ret)
        {
            optionsPopUp.IsOpen = false;

            if (ApplicationVariable.AndroidTabletScreenOrientation == "Landscape")
            {
                ApplicationVariable.AndroidTabletScreenOrientation = "Portrait";
            }
            else
            {
                ApplicationVariable.AndroidTabletScreenOrientation = "Landscape";
            }
            await Logout();

            Application.Current.Quit();
        }
        optionsPopUp.IsOpen = false;
    }

    void ViewModel_OnConfirmDownload(object source, DocumentDownloadConfirmationEventArgs e)
    {
        // Events with zero documents are ignored. For 1 document, the singular title and message
        // are used. For 3, the plural strings are used and the message is formatted with 3. The
        // alert is marshalled to the main thread, and documents are synced only after the user
        // dismisses it.
        if (e.NumberOfDocuments > 0)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                string title = e.NumberOfDocuments == 1 ? AppResources.NewDocument : AppResources.NewDocuments;
                string message = e.NumberOfDocuments == 1 ? AppResources.DocumentAvailable : AppResources.DocumentsAvailable;

                await DisplayAlert(title, string.Format(message, e.NumberOfDocuments), AppResources.OK);

                await AppListViewModel.SyncDocuments();
            });
        }
    }

    async void Logout_Clicked(object sender, EventArgs e)
    {
        var ret = await DisplayAlert(AppResources.Logout, AppResources.LogoutConfirm, AppResources.Confirm, AppResources.Cancel);
        if (ret)
        {
            await Logout();
        }
        optionsPopUp.IsOpen = false;
    }

    /// <summary>
    /// Shared by log out, change user and orientation change. It awaits the App's logout-timer
    /// reset, logs the view model out, and then replaces the whole main page with a LoginPage. A
    /// user name, when given, is passed to the LoginPage; null is passed otherwise.
    /// </summary>
    async Task Logout(string loginUserName = null)
    {
        await (Application.Current as App).ResetLogoutTimer();
        AppListViewModel.Logout();
        Application.Current.MainPage = new LoginPage(loginUserName);
    }

    void DoManualSort()
    {
        // The settings page is bound to the same view model, so the manual order edited there
        // applies to this list.
        appListSettingsPage.BindingContext = AppListViewModel;

        // When the app's main page is a FlyoutPage, the settings page becomes its flyout.
        // Otherwise it is pushed onto this page's navigation stack.
        if (Application.Current.MainPage is FlyoutPage fp)
        {
            appListSettingsPage.ShowFlyoutControl();
            fp.Flyout = appListSettingsPage;
        }
        else
            Navigation.PushAsync(appListSettingsPage);
        optionsPopUp.IsOpen = false;
    }

    async Task DoAtoZSortAsync()
    {
        await AppListViewModel.SortAtoZAsync();
        optionsPopUp.IsOpen = false;
    }

    async Task DoToggleDataCollectorsAsync()
    {
        // The current label is passed to the view model, which toggles the list and returns the
        // label to show next.
        ToggleDataCollectorText = await AppListViewModel.ToggleDataCollectorsInListAsync(ToggleDataCollectorText);
        optionsPopUp.IsOpen = false;

    }

    void DoChangeUser()
    {
        Diagnostics.LocalDiagnostics.LogEvent("Change User invoked");

        // The user names are read again here rather than cached, so the sheet reflects the users
        // known at the time of the click.
        var items = AppListViewModel.GetUserNamesToChangeTo();

        Diagnostics.LocalDiagnostics.LogEvent($"Change User: {items.Count} other users found");
        if (items.Count > 0)
        {
            Diagnostics.LocalDiagnostics.LogEvent("Presenting change User Action sheet");
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                string action = await DisplayActionSheet(AppResources.SelectUserName, AppResources.Cancel, null, items.ToArray());
                Diagnostics.LocalDiagnostics.LogEvent($"Change User: {action} selected");
                // Dismissing the sheet can yield Cancel or null/empty. In those cases nothing
                // happens. Any other choice logs out and opens the login page for the chosen user.
                if (action != AppResources.Cancel && !string.IsNullOrEmpty(action))
                {
                    Diagnostics.LocalDiagnostics.LogEvent($"Logging out {action}");
                    await Logout(action);
                }
            });
        }
        // This runs immediately, without waiting for the action sheet queued above to be answered.
        optionsPopUp.IsOpen = false;
    }

    void OptionsClicked(object sender, EventArgs e)
    {
        // The data-collector label is recomputed from the view model each time the menu opens, so
        // it matches the current hide state.
        ToggleDataCollectorText = AppListViewModel.HideDataCollectors ? AppResources.ShowDataCollectors : AppResources.HideDataCollectors;
        if (DeviceInfo.Current.Platform == DevicePlatform.Android)
        {
            double dp = DeviceDisplay.Current.MainDisplayInfo.Density;
            // On Android the popup width is multiplied by the display density before it is used as
            // the horizontal offset. For example, a width of 200 at density 2.5 gives an offset of
            // -500. Other platforms use -Width directly.
            optionsPopUp.ShowRelativeToView(AppList, Syncfusion.Maui.Popup.PopupRelativePosition.AlignToRightOf, -optionsPopUp.Width * dp, 0);
        }
        else
        {
            optionsPopUp.ShowRelativeToView(AppList, Syncfusion.Maui.Popup.PopupRelativePosition.AlignToRightOf, -optionsPopUp.Width, 0);
        }
    }

    async Task SendSupportLogAsync()
    {
        // This only stores a flag in the user database. The alert tells the user the log goes out
        // on the next sync.
        await AppListViewModel.UserDatabase.SetSendSupportLog(true);
        await Application.Current.MainPage.DisplayAlert("Support Log", "Support Log will be sent next time the App is Synced", AppResources.OK);
        optionsPopUp.IsOpen = false;

    }
}
