// Stand-in for CommunityToolkit.Maui.Alerts: Toast. Showing it puts its text on the headless screen's message list.
using CommunityToolkit.Maui.Core;
using Microsoft.Maui.Controls;

namespace CommunityToolkit.Maui.Alerts;

public sealed class Toast : IToast
{
    private Toast(string text, ToastDuration duration)
    {
        Text = text;
        Duration = duration;
    }

    public string Text { get; }

    public ToastDuration Duration { get; }

    public static IToast Make(string message, ToastDuration duration = ToastDuration.Short)
    {
        ArgumentNullException.ThrowIfNull(message);
        return new Toast(message, duration);
    }

    public Task Show(CancellationToken token = default)
    {
        token.ThrowIfCancellationRequested();
        // Duration is ignored here; the text only joins the headless message list.
        HeadlessScreen.ShowMessage(Text);
        return Task.CompletedTask;
    }
}
