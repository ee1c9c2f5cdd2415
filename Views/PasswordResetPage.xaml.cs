/*
 * Code-behind for a password change form that checks its four entry fields locally, then sends the
 * change to the cloud API client resolved through DependencyService. Validation failures show an
 * alert and stop before any busy state or network call. Otherwise the page sets IsBusy, calls
 * ResetPassword only when internet access is reported, and writes the result into Message. The
 * minimum-length hint is shown when the response carries a length, and hidden on failure or when
 * offline.
 */
using MitaNex.Mobile.Converters;
using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Interfaces;
using MitaNex.Mobile.Models.API.RequestModel;
using MitaNex.Mobile.Models.API.ResponseModel;
using MitaNex.Mobile.Resources.Translations;

namespace MitaNex.Mobile.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class PasswordResetPage
{
    public PasswordResetPage()
    {
        InitializeComponent();
        // Bindings in the page's markup resolve against the page's own properties.
        BindingContext = this;
    }

    private async void SubmitButton_Clicked(object sender, EventArgs e)
    {
        // Clears the previous attempt's result before validating again.
        Message.Text = string.Empty;

        // Trim is used only for the emptiness test, so whitespace-only fields count as missing.
        var validated = !string.IsNullOrEmpty(UsernameEntry.Text?.Trim()) &&
                        !string.IsNullOrEmpty(OldPasswordEntry.Text?.Trim()) &&
                        !string.IsNullOrEmpty(NewPasswordEntry.Text?.Trim()) &&
                        !string.IsNullOrEmpty(NewPasswordConfirmEntry.Text?.Trim());

        if (!validated)
        {
            await DisplayAlert(AppResources.ChangePassword, AppResources.MissingResetDetails, AppResources.Dismiss);
            return;
        }

        // Compares the raw, untrimmed text, so "abc " and "abc" are treated as a mismatch.
        if (NewPasswordEntry.Text != NewPasswordConfirmEntry.Text)
        {
            await DisplayAlert(AppResources.ChangePassword, AppResources.PasswordMismatch, AppResources.Dismiss);
            return;
        }

        IsBusy = true;

        try
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                //has internet access, conduct call
                try
                {
                    // Only the username is lowercased and trimmed; the passwords are sent exactly
                    // as typed.
                    var phoneNumberChange = await DependencyService.Get<ICloudAPIClient>()
                        .ResetPassword(UsernameEntry.Text.ToLower().Trim(), OldPasswordEntry.Text,
                            NewPasswordEntry.Text);

                    Message.Text = phoneNumberChange.Message;
                    UpdatePasswordLengthMessage(phoneNumberChange.MinimumPasswordLength);
                }
                catch (Exception exception)
                {
                    Logging.LogException(exception);
                    Message.Text = AppResources.PasswordChangeFailedGeneric;
                    UpdatePasswordLengthMessage(null);
                }
            }
            else
            {
                Message.Text = AppResources.PasswordChangeFailedNoNetwork;
                UpdatePasswordLengthMessage(null);
            }
        }
        catch (Exception ex)
        {
            // Swallows the error after logging it, so the IsBusy reset below still runs.
            Logging.LogException(ex);
        }

        IsBusy = false;
    }

    private void UpdatePasswordLengthMessage(int? minPasswordLength)
    {
        if (minPasswordLength.HasValue)
        {
            // For example, a length of 8 turns every "[x]" in the resource text into "8".
            PasswordLengthMessage.Text = AppResources.PasswordLengthMessage.Replace("[x]",
                minPasswordLength.Value.ToString());
            PasswordLengthMessage.IsVisible = true;
        }
        else
        {
            PasswordLengthMessage.Text = string.Empty;
            PasswordLengthMessage.IsVisible = false;
        }
    }
}
