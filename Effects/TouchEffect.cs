/*
 * Declares the handler signature for touch events carrying TouchActionEventArgs.
 */
using MitaNex.Mobile.Constants;
using MitaNex.Mobile.CustomEventArgs;
using Microsoft.Maui.Controls;

namespace MitaNex.Mobile.Effects
{
    public delegate void TouchActionEventHandler(object sender, TouchActionEventArgs args);
}
