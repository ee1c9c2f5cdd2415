// Stand-in for MAUI: the column definitions of a Grid, readable from XAML text ("Auto,*,2*").
using System.ComponentModel;
using System.Globalization;

namespace Microsoft.Maui.Controls;

[TypeConverter(typeof(ColumnDefinitionCollectionTypeConverter))]
public sealed class ColumnDefinitionCollection : DefinitionCollection<ColumnDefinition>
{
    public ColumnDefinitionCollection()
    {
    }

    public ColumnDefinitionCollection(params ColumnDefinition[] definitions)
        : base(definitions)
    {
    }
}

public sealed class ColumnDefinitionCollectionTypeConverter : TypeConverter
{
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string);

    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
        if (value is not string text)
        {
            return base.ConvertFrom(context, culture, value);
        }
        return new ColumnDefinitionCollection(text.Split(',').Select(p => new ColumnDefinition(Converters.GridLengthTypeConverter.Parse(p))).ToArray());
    }
}
