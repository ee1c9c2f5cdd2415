/*
 * Runs the phone main page that shows the app list, and a popup of options that act on that list
 * and on the session. The constructor builds a command for each option, makes a new
 * AppListViewModel the binding context, and creates one settings page that is reused. Each option
 * handler does its work and then closes optionsPopUp. Whenever the page appears it checks for a
 * saved draft submission and offers to reopen or discard it. Every logout path calls
 * viewModel.Logout and then replaces Application.Current.MainPage with a LoginPage, passing a user
 * name only when switching users.
 */
using System.Windows.Input;
using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Messages;
using MitaNex.Mobile.Resources.Translations;
using MitaNex.Mobile.ViewModels;
using MitaNex.Mobile.Models.Domain;
using Syncfusion.Maui.Popup;

namespace MitaNex.Mobile.Views
{
    public partial class MainPagePhone : ContentPage
    {
        /// <summary>
        /// Created once in the constructor and reused. Settings_Clicked and DoManualSort set its
        /// BindingContext to viewModel before each push.
        /// </summary>
        private AppListSettingsPage settingsPage;
        /// <summary>
        /// The same instance serves as the page's BindingContext and is the source of the
        /// OnConfirmDownload event that the constructor subscribes to.
        /// </summary>
        public AppListViewModel viewModel;

        #region binding
        /// <summary>
        /// These command properties raise no change notification. They are set only in the
        /// constructor, before InitializeComponent runs.
        /// </summary>
        public ICommand ManualSortCommand { private set; get; }

        public ICommand AtoZSortCommand { private set; get; }

        public ICommand ToggleDataCollectorsCommand { private set; get; }

        public ICommand ToggleMemoryUseCommand { private set; get; }

        public ICommand ChangeUserCommand { private set; get; }

        public ICommand LogOutCommand { private set; get; }

        public ICommand SendSupportLogCommand { private set; get; }

        public static readonly BindableProperty ManualSortCommandProperty
            = BindableProperty.Create(propertyName: "ManualSortCommand", returnType: typeof(Command), declaringType: typeof(MainPagePhone), defaultValue: default(Command), propertyChanged: null);

        public static readonly BindableProperty AtoZSortCommandProperty
            = BindableProperty.Create(propertyName: "AtoZSortCommand", returnType: typeof(Command), declaringType: typeof(MainPagePhone), defaultValue: default(Command), propertyChanged: null);

        public static readonly BindableProperty ToggleDataCollectorsCommandProperty
            = BindableProperty.Create(propertyName: "ToggleDataCollectorsCommand", returnType: typeof(Command), declaringType: typeof(MainPagePhone), defaultValue: default(Command), propertyChanged: null);

        public static readonly BindableProperty ToggleMemoryUseCommandProperty
            = BindableProperty.Create(propertyName: "ToggleMemoryUseCommand", returnType: typeof(Command), declaringType: typeof(MainPagePhone), defaultValue: default(Command), propertyChanged: null);

        public static readonly BindableProperty ChangeUserCommandProperty
            = BindableProperty.Create(propertyName: "ChangeUserCommand", returnType: typeof(Command), declaringType: typeof(MainPagePhone), defaultValue: default(Command), propertyChanged: null);

        public static readonly BindableProperty LogOutCommandProperty
            = BindableProperty.Create(propertyName: "LogOutCommand", returnType: typeof(Command), declaringType: typeof(MainPagePhone), defaultValue: default(Command), propertyChanged: null);

        public static readonly BindableProperty SendSupportLogCommandProperty
            = BindableProperty.Create(propertyName: "SendSupportLogCommand", returnType: typeof(Command), declaringType: typeof(MainPagePhone), defaultValue: default(Command), propertyChanged: null);

        /// <summary>
        /// The three properties from here on are backed by BindableProperty. Setting them through
        /// SetValue notifies any views bound to them.
        /// </summary>
        public static readonly BindableProperty ShowChangeUserProperty
            = BindableProperty.Create(propertyName: "ShowChangeUser", returnType: typeof(bool), declaringType: typeof(MainPagePhone), defaultValue: default(bool), propertyChanged: null);

        public static readonly BindableProperty ToggleDataCollectorTextProperty
            = BindableProperty.Create(propertyName: "ToggleDataCollectorText", returnType: typeof(string), declaringType: typeof(MainPagePhone), defaultValue: default(string), propertyChanged: null);

        public static readonly BindableProperty ToggleMemoryUseTextProperty
            = BindableProperty.Create(propertyName: "ToggleMemoryUseText", returnType: typeof(string), declaringType: typeof(MainPagePhone), defaultValue: default(string), propertyChanged: null);

        /// <summary>
        /// Defaults to false. It is set to true only in the constructor, when there are other user
        /// names to switch to.
        /// </summary>
        public bool ShowChangeUser
        {
            get
            {
                return (bool)base.GetValue(MainPagePhone.ShowChangeUserProperty);
            }
            set
            {
                base.SetValue(MainPagePhone.ShowChangeUserProperty, value);
            }
        }

        /// <summary>
        /// Holds the label for the next toggle action. OptionsClicked recomputes it from
        /// HideDataCollectors, and DoToggleDataCollectorsAsync replaces it with the string the view
        /// model returns.
        /// </summary>
        public string ToggleDataCollectorText
        {
            get
            {
                return (string)base.GetValue(MainPagePhone.ToggleDataCollectorTextProperty);
            }
            set
            {
                base.SetValue(MainPagePhone.ToggleDataCollectorTextProperty, value);
            }
        }

        /// <summary>
        /// Shows the opposite of the current state. When ShowMemoryUse is true the text is
        /// HideMemoryUse, and when it is false the text is ShowMemoryUse.
        /// </summary>
        public string ToggleMemoryUseText
        {
            get
            {
                return (string)base.GetValue(MainPagePhone.ToggleMemoryUseTextProperty);
            }
            set
            {
                base.SetValue(MainPagePhone.ToggleMemoryUseTextProperty, value);
            }
        }

        #endregion

        public MainPagePhone()
        {
            settingsPage = new AppListSettingsPage() { Title = AppResources.Settings };

            ManualSortCommand = new Command(DoManualSort);
            // Command takes an Action, so each async lambda runs as an async void delegate. The
            // command call returns before the awaited work finishes.
            AtoZSortCommand = new Command(async () => await DoAtoZSortAsync());
            ToggleDataCollectorsCommand = new Command(async () => await DoToggleDataCollectorsAsync());
            ChangeUserCommand = new Command(DoChangeUser);
            LogOutCommand = new Command(async () => await DoLogOut());
            ToggleMemoryUseCommand = new Command(DoToggleMemoryUse);
            SendSupportLogCommand = new Command(async () => await SendSupportLogAsync());

            InitializeComponent();
            // A single assignment sets both the field and BindingContext to the same new view
            // model.
            BindingContext = viewModel = new AppListViewModel();
            ToggleMemoryUseText = Helpers.ApplicationVariable.ShowMemoryUse ? AppResources.HideMemoryUse : AppResources.ShowMemoryUse;

            viewModel.OnConfirmDownload += ViewModel_OnConfirmDownload;
            // The user list is read only once here, so ShowChangeUser keeps this value.
            // DoChangeUser queries the list again each time it runs.
            if (viewModel.GetUserNamesToChangeTo().Any())
            {
                ShowChangeUser = true;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // OnAppearing also runs when returning from pages pushed on top, so the draft check
            // repeats on each appearance. Queuing the check lets OnAppearing return without
            // waiting for the alert.
            MainThread.BeginInvokeOnMainThread(async () => await CheckForDraft());
        }

        private async Task CheckForDraft()
        {
            try
            {
                // Handles three outcomes: with no draft nothing happens, Load reopens the draft in
                // a modal detail page, and Abandon deletes it.
                if (await viewModel.HasDraftSubmission())
                {
                    LocalDiagnostics.LogEvent("Draft submission found");
                    if (await DisplayAlert(AppResources.DataRecovery_Heading, AppResources.DataRecovery_Warning, AppResources.Load, AppResources.Abandon))
                    {
                        LocalDiagnostics.LogEvent("Draft submission loaded");
                        // Load detail page
                        var dataCollectorSubmissionViewModel = new DataCollectorSubmissionViewModel(true);
                        // The draft is loaded before its AppId and Title are read in the lines
                        // below.
                        await dataCollectorSubmissionViewModel.ExecuteLoadItemsCommand();
                        // The match needs both the AppID and the DataCollector type. If the
                        // draft's app is no longer in viewModel.Items, the draft is deleted
                        // instead of opened.
                        var app = viewModel.Items.Where(i => i.AppID == dataCollectorSubmissionViewModel.AppId && i.AppType == Enums.AppType.DataCollector).FirstOrDefault();
                        if (app != null)
                        {
                            AppList.ItemSelected(app);
                            DataCollectorSubmissionDetailPage dataCollectorSubmissionDetailPage = DataCollectorSubmissionDetailPage.CreatePage(dataCollectorSubmissionViewModel.Title, dataCollectorSubmissionViewModel);

                            await Navigation.PushModalAsync(dataCollectorSubmissionDetailPage);
                        }
                        else
                        {
                            await viewModel.DeleteDraftSubmission();
                        }
                    }
                    else
                    {
                        LocalDiagnostics.LogEvent("Draft submission abandoned");
                        await viewModel.DeleteDraftSubmission();
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure is logged and not rethrown, so the page stays where it is.
                Logging.LogException(e);
            }
        }

        private async Task DoLogOut()
        {

            // Logout() with no argument passes a null user name to LoginPage.
            if (await DisplayAlert(@AppResources.Logout, AppResources.LogoutConfirm, AppResources.Confirm, AppResources.Cancel))
            {
                Logout();
            }
            // The popup closes whether the user confirms or cancels.
            optionsPopUp.IsOpen = false;
        }

        private void DoToggleMemoryUse()
        {
            // The flag is global, so it persists beyond this page. The label is updated to the
            // opposite action before the view model's timer is toggled.
            Helpers.ApplicationVariable.ShowMemoryUse = !Helpers.ApplicationVariable.ShowMemoryUse;
            ToggleMemoryUseText = Helpers.ApplicationVariable.ShowMemoryUse ? AppResources.HideMemoryUse : AppResources.ShowMemoryUse;
            viewModel.ToggleMemoryUseTimer();
            optionsPopUp.IsOpen = false;
        }

        private void ViewModel_OnConfirmDownload(object source, CustomEventArgs.DocumentDownloadConfirmationEventArgs e)
        {
            // For a count of zero or less, nothing is shown and no sync starts.
            if (e.NumberOfDocuments > 0)
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    string heading = "Alert ";
                    // A count of 1 uses the singular resource. A count of 3 formats
                    // DocumentsAvailable with 3.
                    string message = e.NumberOfDocuments == 1 ? AppResources.DocumentAvailable : AppResources.DocumentsAvailable;

                    await DisplayAlert(heading, string.Format(message, e.NumberOfDocuments), AppResources.OK);

                    // The sync starts only after the user dismisses the alert.
                    await viewModel.SyncDocuments();
                });
            }
        }

        private void ViewModel_OnConfirmAssigned(object source, CustomEventArgs.DocumentAssignedConfirmationEventArgs e)
        {
            if (e.NumberOfDocuments > 0)
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    string heading = "Alert ";
                    string message = $"You have recieved {e.NumberOfDocuments} record(s).";

                    await DisplayAlert(heading, string.Format(message, e.NumberOfDocuments), AppResources.OK);

                    await viewModel.SyncDocuments();
                });
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // DisplayAlert is not awaited here. The answer is handled in a continuation that may
            // run off the UI thread, so the logout is marshalled back to the main thread.
            // GetResult does not block because the task has already completed.
            DisplayAlert(AppResources.Logout, AppResources.LogoutConfirm, AppResources.Confirm, AppResources.Cancel).ContinueWith(task =>
            {
                if (task.GetAwaiter().GetResult())
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        viewModel.Logout();
                        Application.Current.MainPage = new LoginPage(null);
                    });
                }
            });
            // Returning true consumes the back press, so the system does not pop or close the
            // page, whatever the user answers.
            return true;
        }

        private async void Logout_Clicked(object sender, EventArgs e)
        {
            if (await DisplayAlert(AppResources.Logout, AppResources.LogoutConfirm, AppResources.Confirm, AppResources.Cancel))
            {
                Logout(null);
            }
            optionsPopUp.IsOpen = false;
        }

        /// <summary>
        /// Replacing MainPage discards this page. loginUserName is null for a plain logout and
        /// holds the chosen name for a user change.
        /// </summary>
        private void Logout(string loginUserName = null)
        {
            viewModel.Logout();
            Application.Current.MainPage = new LoginPage(loginUserName);
        }

        private void Settings_Clicked(object sender, EventArgs e)
        {
            // When alerts are unread, this goes to AlertsPage instead of settings. For example, 1
            // unread uses UnreadAlertMessage, and 4 formats UnreadAlertMessages with 4.
            if (viewModel.NumberOfUnreadAlerts > 0)
            {
                string unreadAlertMessage = viewModel.NumberOfUnreadAlerts == 1 ? AppResources.UnreadAlertMessage : string.Format(AppResources.UnreadAlertMessages, viewModel.NumberOfUnreadAlerts);
                // The alert is only queued, so the push to AlertsPage below is started before the
                // alert appears.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert(AppResources.Alerts, unreadAlertMessage, AppResources.OK);
                });
                // Marks the alerts view as the currently open app before navigating.
                viewModel.CurrentOpenApp = new AppListItem() { AppType = Enums.AppType.Alert };
                Navigation.PushAsync(new AlertsPage());
                return;
            }
            settingsPage.BindingContext = viewModel;
            Navigation.PushAsync(settingsPage);
        }

        private void DoManualSort()
        {
            // Opens the same settings page as Settings_Clicked, but without the unread-alert
            // check.
            settingsPage.BindingContext = viewModel;
            Navigation.PushAsync(settingsPage);
            optionsPopUp.IsOpen = false;
        }

        private async Task DoAtoZSortAsync()
        {
            await viewModel.SortAtoZAsync();
            optionsPopUp.IsOpen = false;
        }

        private async Task DoToggleDataCollectorsAsync()
        {
            // The current label is passed in, and the returned string becomes the new label.
            ToggleDataCollectorText = await viewModel.ToggleDataCollectorsInListAsync(ToggleDataCollectorText);
            optionsPopUp.IsOpen = false;
        }

        private void DoChangeUser()
        {
            LocalDiagnostics.LogEvent("Change User invoked");
            // Queried afresh, so users added or removed since construction are reflected here.
            List<string> userNames = viewModel.GetUserNamesToChangeTo();
            LocalDiagnostics.LogEvent($"Change User: {userNames.Count} other users found");
            if (userNames.Count != 0)
            {
                LocalDiagnostics.LogEvent("Presenting change User Action sheet");
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    string selectedUserName = await DisplayActionSheet(AppResources.SelectUserName, AppResources.Cancel, null, userNames.ToArray());
                    LocalDiagnostics.LogEvent("Change User: " + selectedUserName + " selected");
                    // Both the Cancel text and a null or empty result are ignored. Any other name
                    // logs out and opens the login page with that name.
                    if (selectedUserName != AppResources.Cancel && !string.IsNullOrEmpty(selectedUserName))
                    {
                        LocalDiagnostics.LogEvent("Logging out " + selectedUserName);
                        Logout(selectedUserName);
                    }
                });
            }
            optionsPopUp.IsOpen = false;
        }

        private void OptionsClicked(object sender, EventArgs e)
        {
            // Refreshed just before opening, so the label matches the current HideDataCollectors
            // state even if it was changed elsewhere.
            ToggleDataCollectorText = viewModel.HideDataCollectors ? AppResources.ShowDataCollectors : AppResources.HideDataCollectors;
            // The popup is anchored to AppList and aligned to its right edge.
            optionsPopUp.ShowRelativeToView(AppList, PopupRelativePosition.AlignRight, double.NaN, double.NaN);
        }

        private async Task SendSupportLogAsync()
        {
            // Only a flag is stored in the user database here. Sending happens during a later
            // sync, as the alert text tells the user.
            await viewModel.UserDatabase.SetSendSupportLog(true);
            await Application.Current.MainPage.DisplayAlert("Support Log", "Support Log will be sent next time the App is Synced", AppResources.OK);
            optionsPopUp.IsOpen = false;
        }
    }
}
