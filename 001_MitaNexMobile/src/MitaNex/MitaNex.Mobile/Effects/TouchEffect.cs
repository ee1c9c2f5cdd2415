using MitaNex.Mobile.Constants;
using MitaNex.Mobile.CustomEventArgs;
using Xamarin.Forms;

namespace MitaNex.Mobile.Effects
{
    public delegate void TouchActionEventHandler(object sender, TouchActionEventArgs args);
}
