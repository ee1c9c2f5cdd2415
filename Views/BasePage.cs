using MitaNex.Mobile.Services.Interfaces;

namespace MitaNex.Mobile.Views;

/// <summary>
/// The base of the pages that show toasts themselves.
/// </summary>
public class BasePage : ContentPage
{
    /// <summary>
    /// Resolved from the DependencyService on every access, not cached.
    /// </summary>
    protected IToastService ToastService => DependencyService.Get<IToastService>();
}
