// Stand-in for MAUI: {OnIdiom Phone=..., Tablet=..., Default=...}, the value for this device's idiom (DeviceInfo.Idiom),
// converted to the type of the property it is set on.
using Microsoft.Maui.Devices;

namespace Microsoft.Maui.Controls.Xaml;

[ContentProperty(nameof(Default))]
public sealed class OnIdiomExtension : IMarkupExtension
{
    public object Default { get; set; }

    public object Phone { get; set; }

    public object Tablet { get; set; }

    public object Desktop { get; set; }

    public object TV { get; set; }

    public object Watch { get; set; }

    public object ProvideValue(IServiceProvider serviceProvider)
    {
        var context = XamlValueContext.From(serviceProvider);
        var idiom = DeviceInfo.Idiom;
        var value = idiom == DeviceIdiom.Phone ? Phone
            : idiom == DeviceIdiom.Tablet ? Tablet
            : idiom == DeviceIdiom.Desktop ? Desktop
            : idiom == DeviceIdiom.TV ? TV
            : idiom == DeviceIdiom.Watch ? Watch
            : null;
        value ??= Default;
        if (value == null)
        {
            return (context.TargetProperty as BindableProperty)?.DefaultValue;
        }
        var type = context.TargetPropertyType;
        return type == null ? value : context.Convert(value, type, context.TargetProperty as System.Reflection.ICustomAttributeProvider);
    }
}
