/*
 * Shows an action sheet with no destructive button, and a non-empty message goes on a new line
 * below the title.
 */
using MitaNex.Mobile.Interfaces;

namespace MitaNex.Mobile.Droid.Services;

public class ActionSheet : IActionSheet
{
    public Task<string> UseActionSheet(Page p, string title, string message, string cancel, params string[] buttons)
    {
        var heading = string.IsNullOrEmpty(message) ? title : $"{title}\n{message}";

        return p.DisplayActionSheet(heading, cancel, null, buttons);
    }
}
