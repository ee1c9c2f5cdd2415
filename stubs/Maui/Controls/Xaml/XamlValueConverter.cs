// Stand-in for MAUI: turns XAML text (and values from markup extensions or elements) into the type a property wants:
// the property's or the type's [TypeConverter], enums (flags "A, B"), primitives in the invariant culture, Type names,
// BindableProperty names, implicit operators (ImageSource from a file name) and OnPlatform/OnIdiom values.
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace Microsoft.Maui.Controls.Xaml;

internal static class XamlValueConverter
{
    public static object Convert(object value, Type type, ICustomAttributeProvider converterSource, XamlValueContext context)
    {
        if (value is string text)
        {
            return FromString(text, type, converterSource, context);
        }
        if (TryConvert(value, type, out var result))
        {
            return result;
        }
        throw context.Error($"Cannot convert a value of type {Describe(value.GetType())} to {Describe(type)}.");
    }

    public static bool TryConvert(object value, Type type, out object result)
    {
        result = value;
        if (value == null || type.IsInstanceOfType(value))
        {
            return true;
        }
        if (value is string)
        {
            return false;
        }
        if (TryUnwrap(value, out var unwrapped))
        {
            return TryConvert(unwrapped, type, out result);
        }
        return ValueConversion.TryConvert(value, type, out result);
    }

    private static object FromString(string text, Type type, ICustomAttributeProvider converterSource, XamlValueContext context)
    {
        try
        {
            if (ConverterOf(converterSource) is { } propertyConverter)
            {
                return propertyConverter.ConvertFromInvariantString(text);
            }
            if (type == typeof(string) || type == typeof(object))
            {
                return text;
            }
            var underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null && text.Trim().Length == 0)
            {
                return null;
            }
            type = underlying ?? type;
            if (type == typeof(Type))
            {
                return context.Resolve(text);
            }
            if (type == typeof(BindableProperty))
            {
                return context.ResolveBindableProperty(text.Trim());
            }
            if (TryFromString(text, type, out var result))
            {
                return result;
            }
        }
        catch (Exception ex) when (ex is not XamlParseException)
        {
            throw context.Error($"Cannot convert \"{text}\" into {Describe(type)}: {(ex as TargetInvocationException)?.InnerException?.Message ?? ex.Message}", ex);
        }
        throw context.Error($"Cannot convert \"{text}\" into {Describe(type)}: no type converter found.");
    }

    private static string Describe(Type type)
    {
        if (!type.IsGenericType)
        {
            return type.FullName ?? type.Name;
        }
        var name = type.GetGenericTypeDefinition().FullName;
        return $"{name[..name.IndexOf('`')]}<{string.Join(", ", type.GetGenericArguments().Select(Describe))}>";
    }

    private static bool TryFromString(string text, Type type, out object result)
    {
        var trimmed = text.Trim();
        result = null;
        if (type.IsEnum)
        {
            result = Enum.Parse(type, trimmed, ignoreCase: true);
            return true;
        }
        if (type == typeof(bool))
        {
            result = bool.Parse(trimmed);
            return true;
        }
        if (type.IsPrimitive || type == typeof(decimal))
        {
            result = System.Convert.ChangeType(trimmed, type, CultureInfo.InvariantCulture);
            return true;
        }
        if (type == typeof(TimeSpan))
        {
            result = TimeSpan.Parse(trimmed, CultureInfo.InvariantCulture);
            return true;
        }
        if (type == typeof(DateTime))
        {
            result = DateTime.Parse(trimmed, CultureInfo.InvariantCulture);
            return true;
        }
        if (type == typeof(Uri))
        {
            result = new Uri(trimmed, UriKind.RelativeOrAbsolute);
            return true;
        }
        var converter = TypeDescriptor.GetConverter(type);
        if (converter.GetType() != typeof(TypeConverter) && converter.CanConvertFrom(typeof(string)))
        {
            result = converter.ConvertFromInvariantString(trimmed);
            return true;
        }
        foreach (var method in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
        {
            if (method.Name is "op_Implicit" or "op_Explicit" or "Parse" && method.ReturnType == type
                && method.GetParameters() is { Length: 1 } parameters && parameters[0].ParameterType == typeof(string))
            {
                result = method.Invoke(null, new object[] { trimmed });
                return true;
            }
        }
        return false;
    }

    private static TypeConverter ConverterOf(ICustomAttributeProvider source)
    {
        var attribute = source?.GetCustomAttributes(typeof(TypeConverterAttribute), true).OfType<TypeConverterAttribute>().FirstOrDefault();
        var converterType = attribute == null ? null : Type.GetType(attribute.ConverterTypeName);
        return converterType == null ? null : (TypeConverter)Activator.CreateInstance(converterType);
    }

    private static bool TryUnwrap(object value, out object unwrapped)
    {
        unwrapped = null;
        var type = value.GetType();
        if (!type.IsGenericType || type.GetGenericTypeDefinition() != typeof(OnPlatform<>) && type.GetGenericTypeDefinition() != typeof(OnIdiom<>))
        {
            return false;
        }
        var valueType = type.GetGenericArguments()[0];
        var op = type.GetMethods(BindingFlags.Public | BindingFlags.Static).First(m => m.Name == "op_Implicit" && m.ReturnType == valueType);
        unwrapped = op.Invoke(null, new[] { value });
        return true;
    }
}
