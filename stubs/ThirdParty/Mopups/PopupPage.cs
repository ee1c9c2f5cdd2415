// Stand-in for Mopups: PopupPage, a page shown over the current page by MopupService. The page underneath stays on screen
// (it gets no Disappearing); a tap on the dimmed background or the back button closes the popup unless the page says otherwise.
using Microsoft.Maui.Controls;
using Mopups.Services;

namespace Mopups.Pages;

public class PopupPage : ContentPage
{
    public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty = BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool),
        typeof(PopupPage), true);

    /// <summary>
    /// Both offsets are stored only; nothing here shifts for the keyboard or pads for system bars
    /// as Mopups does.
    /// </summary>
    public static readonly BindableProperty HasKeyboardOffsetProperty = BindableProperty.Create(nameof(HasKeyboardOffset), typeof(bool), typeof(PopupPage), true);

    public static readonly BindableProperty HasSystemPaddingProperty = BindableProperty.Create(nameof(HasSystemPadding), typeof(bool), typeof(PopupPage), true);

    public event EventHandler BackgroundClicked;

    public bool CloseWhenBackgroundIsClicked
    {
        get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty);
        set => SetValue(CloseWhenBackgroundIsClickedProperty, value);
    }

    public bool HasKeyboardOffset
    {
        get => (bool)GetValue(HasKeyboardOffsetProperty);
        set => SetValue(HasKeyboardOffsetProperty, value);
    }

    public bool HasSystemPadding
    {
        get => (bool)GetValue(HasSystemPaddingProperty);
        set => SetValue(HasSystemPaddingProperty, value);
    }

    public bool IsShown { get; private set; }

    public async Task SendBackgroundClick()
    {
        BackgroundClicked?.Invoke(this, EventArgs.Empty);
        if (OnBackgroundClicked() && MopupService.Instance.PopupStack.Contains(this))
        {
            await MopupService.Instance.RemovePageAsync(this);
        }
    }

    protected virtual bool OnBackgroundClicked() => CloseWhenBackgroundIsClicked;

    protected override bool OnBackButtonPressed()
    {
        if (MopupService.Instance.PopupStack.Contains(this))
        {
            _ = MopupService.Instance.RemovePageAsync(this);
        }
        return true;
    }

    internal void SendShown()
    {
        if (!IsShown)
        {
            IsShown = true;
            OnAppearing();
        }
    }

    internal void SendHidden()
    {
        if (IsShown)
        {
            IsShown = false;
            OnDisappearing();
        }
    }
}
