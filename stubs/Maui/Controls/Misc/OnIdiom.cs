// Stand-in for MAUI: OnIdiom<T>, a value per device idiom (Phone or Tablet, from Essentials' DeviceInfo).
using Microsoft.Maui.Devices;

namespace Microsoft.Maui.Controls;

public class OnIdiom<T>
{
    public T Phone { get; set; }

    public T Tablet { get; set; }

    public T Desktop { get; set; }

    public T TV { get; set; }

    public T Watch { get; set; }

    public T Default { get; set; }

    public static implicit operator T(OnIdiom<T> onIdiom)
    {
        var idiom = DeviceInfo.Idiom;
        // An unset idiom gives default(T) here, where MAUI falls back to Default.
        if (idiom == DeviceIdiom.Phone)
        {
            return onIdiom.Phone;
        }
        if (idiom == DeviceIdiom.Tablet)
        {
            return onIdiom.Tablet;
        }
        if (idiom == DeviceIdiom.Desktop)
        {
            return onIdiom.Desktop;
        }
        if (idiom == DeviceIdiom.TV)
        {
            return onIdiom.TV;
        }
        return idiom == DeviceIdiom.Watch ? onIdiom.Watch : onIdiom.Default;
    }
}
