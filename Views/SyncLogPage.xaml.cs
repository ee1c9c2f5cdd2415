/*
 * Binds a new SyncLogViewModel to the page and disposes it when the page disappears. Toolbar taps
 * either close the page from the modal stack or email a diagnostics zip produced by the registered
 * IStorageService. Failures during emailing are logged and shown as a translated alert instead of
 * being thrown.
 */
using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Interfaces;
using MitaNex.Mobile.ViewModels;

namespace MitaNex.Mobile.Views;

/// <summary>
/// Shows all current sync log entries
/// </summary>
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class SyncLogPage : ContentPage
{
    /// <summary>
    /// The page owns this view model: it is created in the constructor and disposed in
    /// OnDisappearing.
    /// </summary>
    private SyncLogViewModel _viewModel;

    /// <summary>
    /// Create new sync log page
    /// </summary>
    public SyncLogPage()
    {
        InitializeComponent();

        _viewModel = new SyncLogViewModel();
        this.BindingContext = _viewModel;
    }

    /// <inheritdoc />
    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        _viewModel.Dispose();
    }

    private async void ToolbarItem_CloseClicked(object sender, EventArgs e)
    {
        // Pops only when some modal page is on the stack, so with an empty stack the tap does
        // nothing.
        if (this.Navigation.ModalStack.Count > 0)
            await this.Navigation.PopModalAsync();
    }

    private async void ToolbarItem_EmailClicked(object sender, EventArgs e)
    {
        try
        {
            // send email with diagnostic logs
            EmailMessage message = new EmailMessage()
            {
                Subject = $"MitaNex Mobile diagnostics for {ApplicationVariable.CurrentUserName}",
            };

            IStorageService? service = DependencyService.Get<IStorageService>();

            // If no IStorageService is registered, the null-forgiving call throws here, and the
            // catch below turns that into the error alert.
            string filepath = service!.ZipDiagnostics(ApplicationVariable.CurrentUserName);

            message.Attachments.Add(new EmailAttachment(filepath));

            await Email.Default.ComposeAsync(message);
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);

            await DisplayAlert(MitaNex.Mobile.Resources.Translations.AppResources.Error, MitaNex.Mobile.Resources.Translations.AppResources.EmailDiagnosticsError, MitaNex.Mobile.Resources.Translations.AppResources.OK);
        }
    }
}
