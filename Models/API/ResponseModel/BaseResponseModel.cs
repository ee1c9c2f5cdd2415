/*
 * Abstract base that gives response models a PropertyChanged event and a protected way to raise
 * it.
 */
using System.ComponentModel;

namespace MitaNex.Mobile.Models.API.ResponseModel;

public abstract class BaseResponseModel : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    protected void RaisePropertyChanged(string propertyName)
    {
        // Nothing happens when no handler has subscribed.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
