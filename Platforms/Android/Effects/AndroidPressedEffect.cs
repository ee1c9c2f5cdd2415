/*
 * Makes the native control long-clickable while the effect is attached, and on each long click
 * reads the command and parameter stored on the element through LongPressedEffect.
 */
using MitaNex.Mobile.Effects;
using Microsoft.Maui.Controls.Platform;

namespace MitaNex.Mobile.Droid.Effects;

/// <summary>
/// The Android side of <see cref="LongPressedEffect"/>: a long click on the view runs the element's command.
/// </summary>
public class AndroidPressedEffect : PlatformEffect
{
    protected override void OnAttached()
    {
        // Elements with no native control are left untouched, and detaching them does nothing
        // either.
        if (Control != null)
        {
            Control.LongClickable = true;
            Control.LongClick += Control_LongClick;
        }
    }

    protected override void OnDetached()
    {
        if (Control != null)
        {
            Control.LongClick -= Control_LongClick;
        }
    }

    private void Control_LongClick(object sender, Android.Views.View.LongClickEventArgs e)
    {
        var command = LongPressedEffect.GetCommand(Element);
        var parameter = LongPressedEffect.GetCommandParameter(Element);
        // A missing command, or one that refuses the parameter, leaves the long click unhandled.
        if (command?.CanExecute(parameter) == true)
        {
            command.Execute(parameter);
            e.Handled = true;
        }
    }
}
