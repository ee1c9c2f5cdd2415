/*
 * Contract for a time field control whose tap handling runs asynchronously.
 */
using CommunityToolkit.Mvvm.Input;

namespace MitaNex.Mobile.Interfaces;

internal interface ITimeFieldControl
{
    Task OnTapped();
}
