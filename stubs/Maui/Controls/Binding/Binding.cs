// Stand-in for MAUI: Binding, a path into a source object (the binding context, an element or a relative source).
namespace Microsoft.Maui.Controls;

public sealed class Binding : BindingBase
{
    public const string SelfPath = ".";

    public Binding()
    {
    }

    public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null,
        string stringFormat = null, object source = null)
    {
        Path = path;
        Mode = mode;
        Converter = converter;
        ConverterParameter = converterParameter;
        StringFormat = stringFormat;
        Source = source;
    }

    public string Path { get; set; } = SelfPath;

    public IValueConverter Converter { get; set; }

    public object ConverterParameter { get; set; }

    public object Source { get; set; }
}
