// Stand-in for MAUI: {Binding Path, Mode=, Converter=, ConverterParameter=, StringFormat=, Source=, FallbackValue=, TargetNullValue=}.
namespace Microsoft.Maui.Controls.Xaml;

[ContentProperty(nameof(Path))]
public sealed class BindingExtension : IMarkupExtension<BindingBase>
{
    public string Path { get; set; } = Binding.SelfPath;

    public BindingMode Mode { get; set; } = BindingMode.Default;

    public IValueConverter Converter { get; set; }

    public object ConverterParameter { get; set; }

    public string StringFormat { get; set; }

    public object Source { get; set; }

    public object FallbackValue { get; set; }

    public object TargetNullValue { get; set; }

    public BindingBase ProvideValue(IServiceProvider serviceProvider)
    {
        return new Binding(Path, Mode, Converter, ConverterParameter, StringFormat, Source)
        {
            FallbackValue = FallbackValue,
            TargetNullValue = TargetNullValue,
        };
    }

    object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
}
