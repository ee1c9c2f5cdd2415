/*
 * Shows short or long toasts through the toolkit's Toast, always run on the main thread so that
 * background callers can use it. The returned task completes once Show does.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using MitaNex.Mobile.Services.Interfaces;

namespace MitaNex.Mobile.Services;

public class ToastService : IToastService
{
    public Task ShowShortToastAsync(string message)
    {
        return ShowToastAsync(message, ToastDuration.Short);
    }

    public Task ShowLongToastAsync(string message)
    {
        return ShowToastAsync(message, ToastDuration.Long);
    }

    private static Task ShowToastAsync(string message, ToastDuration duration)
    {
        return MainThread.InvokeOnMainThreadAsync(() => Toast.Make(message, duration).Show());
    }
}
