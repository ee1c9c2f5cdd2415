/*
 * Renders a send section with a header, a tappable row showing the chosen user and a send button
 * enabled from the view model's AllowFurtherUpdate. InitialiseControl loads the data collector's
 * app users, drops deleted ones and the current user, sorts by first name then surname, and
 * preselects the submission's assignee. Tapping the row opens a single-choice option page over
 * that list; the send button requires a selected user and then awaits the ConfirmPressed handler.
 * A shared busy flag stops the picker and the send from running at the same time.
 */
using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Models.Domain.Forms;
using MitaNex.Mobile.Resources.Translations;
using MitaNex.Mobile.ViewModels;
using MitaNex.Mobile.Views;
using Page = Microsoft.Maui.Controls.Page;

namespace MitaNex.Mobile.Controls.DataCollector;

public class SendToControl : StackLayout
{
    #region Fields

    private readonly DataCollectorSubmissionViewModel _viewModel;
    private readonly Label _selectedUserLabel;
    private readonly Button _sendButton;
    private List<SelectOption> _users = new List<SelectOption>();
    private bool _isBusy;

    #endregion

    /// <summary>
    /// A Task-returning delegate lets the send handler await the subscriber, keeping the busy flag
    /// set until it finishes.
    /// </summary>
    public delegate Task ConfirmPressedEventHandler(object sender, EventArgs e);

    public event ConfirmPressedEventHandler ConfirmPressed;

    #region Construction

    public SendToControl(DataCollectorSubmissionViewModel viewModel)
    {
        _viewModel = viewModel;

        Spacing = 0;
        Padding = 0;

        Children.Add(new Label
        {
            Text = AppResources.Send,
            Style = Application.Current.Resources["FormSectionHeaderText"] as Style,
            Padding = new Thickness(10, 12),
            BackgroundColor = Application.Current.Resources["MitaNexBackgroundGrey"] as Color
        });

        _selectedUserLabel = new Label
        {
            Text = AppResources.TapToSelect,
            Style = Application.Current.Resources["FormFieldRowInputTextLabel"] as Style,
            LineBreakMode = LineBreakMode.WordWrap
        };

        var userRow = new StackLayout
        {
            AutomationId = AppResources.SelectUserName,
            Style = Application.Current.Resources["FormFieldRow"] as Style,
            Children =
            {
                new Label
                {
                    Text = AppResources.SelectUserName + ":",
                    Style = Application.Current.Resources["FormFieldRowLabel"] as Style
                },
                _selectedUserLabel
            }
        };

        userRow.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(async () => await SelectUserAsync()) });

        _sendButton = new Button
        {
            Text = AppResources.Send,
            Style = Application.Current.Resources["RedButton"] as Style,
            Margin = new Thickness(10),
            IsEnabled = viewModel.AllowFurtherUpdate
        };

        _sendButton.Clicked += SendButton_Clicked;

        Children.Add(userRow);
        Children.Add(_sendButton);
    }

    #endregion

    public int? SelectedUserId { get; private set; }

    public async Task InitialiseControl()
    {
        try
        {
            var users = await _viewModel.UserDatabase.GetAppUsersAsync(_viewModel.DataCollectorReference);

            _users = users
                .Where(u => !u.IsDeleted && u.UserId != ApplicationVariable.CurrentUserID)
                .OrderBy(u => u.Firstname)
                .ThenBy(u => u.Surname)
                .Select(u => new SelectOption { ID = u.UserId, Title = $"{u.Firstname} {u.Surname}".Trim() })
                .ToList();

            var assignedTo = _viewModel.DataCollectorSubmission.AssignedTo;

            // An AssignedTo of zero or less means no assignee; if the assignee is not in the
            // filtered list, SetSelectedUser gets null and the row shows the tap prompt.
            if (assignedTo > 0)
            {
                SetSelectedUser(_users.FirstOrDefault(u => u.ID == assignedTo));
            }
        }
        catch (Exception ex)
        {
            // A load failure is logged and leaves the previous user list in place, so the picker
            // may offer no users.
            Logging.LogException(ex);
        }
    }

    private async Task SelectUserAsync()
    {
        if (_isBusy || !_viewModel.AllowFurtherUpdate)
        {
            return;
        }

        _isBusy = true;

        try
        {
            var selectOptionViewModel = new SelectOptionViewModel
            {
                AllowMultiSelect = false,
                FieldName = AppResources.SelectUserName,
                ToolTipText = string.Empty,
                SelectOptions = new ObservableCollection<SelectableData<SelectOption>>(_users.Select(u => new SelectableData<SelectOption>
                {
                    Data = u,
                    IsSelected = u.ID == SelectedUserId
                }))
            };

            var page = new SelectOptionPage(selectOptionViewModel) { Title = AppResources.SelectUserName };
            await Navigation.PushModalAsync(page);

            var result = await page.GetFieldValue();

            if (Navigation.ModalStack.Count > 0)
            {
                await Navigation.PopModalAsync();
            }

            // A null or empty result clears the selection and restores the tap prompt.
            SetSelectedUser(result?.FirstOrDefault());
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
        }
        finally
        {
            _isBusy = false;
        }
    }

    private void SetSelectedUser(SelectOption user)
    {
        SelectedUserId = user?.ID;
        _selectedUserLabel.Text = user?.Title ?? AppResources.TapToSelect;
    }

    /// <summary>
    /// async void as an event handler, so every exception is caught inside rather than left to
    /// escape.
    /// </summary>
    private async void SendButton_Clicked(object sender, EventArgs e)
    {
        if (_isBusy)
        {
            return;
        }

        _isBusy = true;

        try
        {
            if (SelectedUserId == null)
            {
                // The alert needs a page, found by walking up the parents; with none found the
                // send stops without an alert.
                if (GetParentPage() is Page page)
                {
                    await page.DisplayAlert(AppResources.Alert, AppResources.SelectUserName, AppResources.OK);
                }

                return;
            }

            LocalDiagnostics.LogEvent($"Send linked record to user {SelectedUserId}");

            // With no subscriber a send with a user selected only logs the event.
            if (ConfirmPressed != null)
            {
                await ConfirmPressed(this, EventArgs.Empty);
            }
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
        }
        finally
        {
            _isBusy = false;
        }
    }

    private Page GetParentPage()
    {
        var parent = Parent;

        while (parent != null && parent is not Page)
        {
            parent = parent.Parent;
        }

        return parent as Page;
    }

    /// <summary>
    /// A plain method, not an override, so the owner has to call it to unhook the button handler.
    /// </summary>
    public void Dispose()
    {
        _sendButton.Clicked -= SendButton_Clicked;
        Children.Clear();
    }
}
