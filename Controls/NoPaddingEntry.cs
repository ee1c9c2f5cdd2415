/*
 * An Android Entry drawn without background, tint or padding that also manages focus. Completing
 * input drops focus, and losing focus hides the soft keyboard, so Completed leads to Unfocused and
 * then to the keyboard closing. The handler customisation is appended to the shared EntryHandler
 * mapper on each construction and applied only to NoPaddingEntry views. Dispose detaches both
 * event handlers.
 */
using Android.Graphics.Drawables;
using Microsoft.Maui.Handlers;

namespace MitaNex.Mobile.Controls;

public class NoPaddingEntry : Entry, IDisposable
{
    public NoPaddingEntry()
    {
        SetupPlatformHandler();
        Unfocused += NoPaddingEntry_Unfocused;
        Completed += NoPaddingEntry_Completed;
    }

    private void NoPaddingEntry_Completed(object? sender, EventArgs e)
    {
        Unfocus();

    }

    private void NoPaddingEntry_Unfocused(object? sender, FocusEventArgs e)
    {
        this.HideSoftInputAsync(CancellationToken.None);

    }

    private static void SetupPlatformHandler()
    {
            EntryHandler.Mapper.AppendToMapping("NoPaddingEntryCustomization", (handler, view) =>
            {
                if (view is NoPaddingEntry)
                {
                    // The background is cleared, set transparent and given a transparent tint
                    // together so that no native underline or fill shows.
                    handler.PlatformView.Background = null;
                    handler.PlatformView.SetPadding(0, 0, 0, 0);
                    handler.PlatformView.SetBackgroundColor(Android.Graphics.Color.Transparent);
                    handler.PlatformView.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(Android.Graphics.Color.Transparent);
                }
            });
        

    }

    public void Dispose()
    {
        Unfocused -= NoPaddingEntry_Unfocused;
        Completed -= NoPaddingEntry_Completed;
    }
}
