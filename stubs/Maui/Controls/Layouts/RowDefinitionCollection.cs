// Stand-in for MAUI: the row definitions of a Grid, readable from XAML text ("Auto,*,2*").
using System.ComponentModel;
using System.Globalization;

namespace Microsoft.Maui.Controls;

[TypeConverter(typeof(RowDefinitionCollectionTypeConverter))]
public sealed class RowDefinitionCollection : DefinitionCollection<RowDefinition>
{
    public RowDefinitionCollection()
    {
    }

    public RowDefinitionCollection(params RowDefinition[] definitions)
        : base(definitions)
    {
    }
}

public sealed class RowDefinitionCollectionTypeConverter : TypeConverter
{
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string);

    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
        if (value is not string text)
        {
            return base.ConvertFrom(context, culture, value);
        }
        return new RowDefinitionCollection(text.Split(',').Select(p => new RowDefinition(Converters.GridLengthTypeConverter.Parse(p))).ToArray());
    }
}
