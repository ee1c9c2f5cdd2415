/*
 * Lets an admin pick which API the app uses, toggle the memory-usage display, delete a user's
 * local storage, or email that user's diagnostics. The API choice is held in the page's
 * selectedApi field and is written to ApplicationVariable only by the confirm button, while both
 * confirm and close write the memory flag. The storage and email actions both read the username
 * from the entry through the UserName property and call IStorageService.
 */
using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Interfaces;
using MitaNex.Mobile.Models;
using Microsoft.Maui.ApplicationModel.Communication;

namespace MitaNex.Mobile.Views;

public partial class AdminSettingsPage : ContentPage
{
    /// <summary>
    /// Seeded once when the page is built, so reopening the same page instance shows the last
    /// picked API, not the saved one.
    /// </summary>
    private string selectedApi = ApplicationVariable.UseAPI;

    public AdminSettingsPage()
    {
        InitializeComponent();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        LocalDiagnostics.LogEvent("Opening Admin Settings page");

        // Reload options in case theyre changed in the background
        APIPicker.Items.Clear();
        foreach (KeyValuePair<string, string> api in ApplicationVariable.AvailableAPIs)
        {
            APIPicker.Items.Add(api.Key);
        }

        APIPicker.SelectedItem = selectedApi;
        ShowMemoryUsageCheckBox.IsChecked = ApplicationVariable.ShowMemoryUse;
    }

    private void APIPicker_SelectedIndexChanged(object sender, EventArgs e)
    {
        // A null selection, such as the one left by clearing the items, is ignored so the last
        // real pick survives.
        if (APIPicker.SelectedItem != null)
        {
            selectedApi = APIPicker.SelectedItem.ToString();
        }
    }

    private async void ConfirmButton_Clicked(object sender, EventArgs e)
    {
        ApplicationVariable.UseAPI = selectedApi;
        ApplicationVariable.ShowMemoryUse = ShowMemoryUsageCheckBox.IsChecked;

        // Pops only when something is on the modal stack, so the page does not assume it was shown
        // modally.
        if (Navigation.ModalStack.Count > 0)
        {
            await Navigation.PopModalAsync();
        }
    }

    private async void DeleteProfile_Clicked(object sender, EventArgs e)
    {
        if (!string.IsNullOrEmpty(UserName))
        {
            IStorageService iSS = DependencyService.Get<IStorageService>();
            iSS.DeleteStorageForUser(UserName);

            await DisplayAlert("Deleted", "Storage for user has been deleted", "Ok");
        }
        else
        {
            await DisplayAlert("Missing Username", "Please enter a username", "Ok");
        }
    }

    private async void EmailDiag_Clicked(object sender, EventArgs e)
    {
        if (!string.IsNullOrEmpty(UserName))
        {
            IStorageService iSS = DependencyService.Get<IStorageService>();

            // With no database file for the user, nothing is sent and no alert is shown.
            if (File.Exists(iSS.GetDatabasePath(UserName)))
            {
                IEnumerable<string> docs = iSS.GetAllDocumentFilenames(UserName);
                IEnumerable<string> media = iSS.GetAllMediaFilenames(UserName);
                // Builds an HTML body with "<br />" breaks, such as "Documents:<br />a.pdf<br
                // /><br />Media:<br />b.jpg".
                string body = "Documents:" + NewLineChar() + string.Join(NewLineChar(), docs.Select(d => { return TrimPathFormFilename(d); })) + NewLineChar() + NewLineChar()
                    + "Media:" + NewLineChar() + string.Join(NewLineChar(), media.Select(m => { return TrimPathFormFilename(m); }));

                EmailMessage message = new()
                {
                    Subject = "MitaNex Mobile diagnostics for " + UserName,
                    Body = body,
                    BodyFormat = EmailBodyFormat.Html,
                };

                string filePath = iSS.ZipDiagnostics(UserName);

                message.Attachments.Add(new EmailAttachment(filePath));
                await Email.Default.ComposeAsync(message);
            }
        }
        else
        {
            await DisplayAlert("Missing Username", "Please enter a username", "Ok");
        }
    }
    private string NewLineChar()
    {
        return "<br />";
    }

    private string TrimPathFormFilename(string filename)
    {
        string trimmedUserName = UserNameHelper.CleanUserName(UserName);
        // Keeps the path from the first match of the cleaned name, so "/x/alice/a.pdf" becomes
        // "alice/a.pdf" if the cleaned name is "alice".
        return filename[filename.IndexOf(trimmedUserName)..];
    }

    private string UserName
    {
        get
        {
            // Null when the entry is empty, otherwise lowercased and trimmed, so callers check it
            // with IsNullOrEmpty.
            return UserNameEntry.Text?.ToLower().Trim();
        }
    }

    private async void ToolbarItem_CloseClicked(object sender, EventArgs e)
    {
        // Closing saves the memory flag but not the API choice.
        ApplicationVariable.ShowMemoryUse = ShowMemoryUsageCheckBox.IsChecked;

        if (Navigation.ModalStack.Count > 0)
        {
            await Navigation.PopModalAsync();
        }
    }
}
