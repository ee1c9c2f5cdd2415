namespace MitaNex.Mobile.Interfaces;

/// <summary>
/// Interface for field control that allow <see cref="Telerik.Maui.MauiPopup"/> to appear when are tapped
/// </summary>
internal interface IDateFieldControl
{
    /// <summary>
    /// Returns a Task so the caller can await the popup.
    /// </summary>
    Task OnTapped();
}

/// <summary>
/// Separate type from IDateFieldControl despite the identical member.
/// </summary>
internal interface IDateTimeFieldControl
{
    Task OnTapped();
}
