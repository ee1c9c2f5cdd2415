/*
 * Handles a password-reset request from the page's username and mobile-number entries. The page
 * binds to itself, checks that both fields have text, then, if the device has internet access,
 * sends the trimmed, lowercased values to the cloud client service. The service's reply, or a
 * failure message, is shown in the Message label while IsBusy marks the request in progress.
 */
using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Interfaces;
using MitaNex.Mobile.Resources.Translations;
using System;

namespace MitaNex.Mobile.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class PasswordForgottenPage : ContentPage
{
    public PasswordForgottenPage()
    {
        InitializeComponent();
        // Binding to the page itself lets the XAML bind to page properties such as IsBusy.
        BindingContext = this;
        IsBusy = false;
    }

    private async void SubmitButton_Clicked(object sender, EventArgs e)
    {
        Message.Text = string.Empty;
        // Whitespace-only input trims to empty, so "  " counts as missing and raises the alert.
        if (string.IsNullOrEmpty(UsernameEntry.Text?.Trim()) || string.IsNullOrEmpty(MobileNoEntry.Text?.Trim()))
            await DisplayAlert(AppResources.ForgottenPassword, AppResources.MissingForgottenDetails, AppResources.Dismiss);
        else
        {
            IsBusy = true;

            try
            {
                //Check Connectivity
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    try
                    {
                        // Both values are lowercased and trimmed before sending, so " Bob " goes
                        // out as "bob".
                        var response = await DependencyService.Get<ICloudAPIClient>().ForgottenPassword(UsernameEntry.Text.ToLower().Trim(), MobileNoEntry.Text.ToLower().Trim());
                        Message.Text = response.Message;
                    }
                    catch (Exception ex)
                    {
                        Logging.LogException(ex);
                        // Request failures show a generic message in the label instead of an
                        // alert.
                        Message.Text = AppResources.PasswordForgottonFailedGeneric;
                    }
                }
                else
                    Message.Text = AppResources.PasswordForgottonFailedNoNetwork; 

            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
            }
            // This sits after the outer try/catch, so the busy state clears whether the request
            // succeeded or threw.
            IsBusy = false;
        }
    }
}
