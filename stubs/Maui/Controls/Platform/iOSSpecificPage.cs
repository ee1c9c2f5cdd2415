// Stand-in for MAUI: the iOS-specific page settings XAML sets (ios:Page.UseSafeArea); nothing uses them on Android.
namespace Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;

public static class Page
{
    public static readonly BindableProperty UseSafeAreaProperty = BindableProperty.CreateAttached("UseSafeArea", typeof(bool), typeof(Page), false);

    public static bool GetUseSafeArea(BindableObject element) => (bool)element.GetValue(UseSafeAreaProperty);

    public static void SetUseSafeArea(BindableObject element, bool value) => element.SetValue(UseSafeAreaProperty, value);
}
