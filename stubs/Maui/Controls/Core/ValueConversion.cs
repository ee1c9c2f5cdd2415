// Stand-in for MAUI: the value conversion bindings, setters and bindable properties apply (string to number, enums, type converters, implicit operators).
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace Microsoft.Maui.Controls;

internal static class ValueConversion
{
    public static bool TryConvert(object value, Type targetType, out object result)
    {
        result = value;
        if (targetType == null || targetType == typeof(object))
        {
            return true;
        }
        if (value == null)
        {
            if (targetType.IsValueType && Nullable.GetUnderlyingType(targetType) == null)
            {
                result = Activator.CreateInstance(targetType);
            }
            return true;
        }
        if (targetType.IsInstanceOfType(value))
        {
            return true;
        }

        var type = Nullable.GetUnderlyingType(targetType) ?? targetType;
        if (type.IsInstanceOfType(value))
        {
            return true;
        }

        try
        {
            if (type == typeof(string))
            {
                result = value is IFormattable formattable ? formattable.ToString(null, CultureInfo.InvariantCulture) : value.ToString();
                return true;
            }

            if (type.IsEnum)
            {
                if (value is string name)
                {
                    result = Enum.Parse(type, name.Trim(), true);
                    return true;
                }
                if (value is IConvertible)
                {
                    result = Enum.ToObject(type, System.Convert.ChangeType(value, Enum.GetUnderlyingType(type), CultureInfo.InvariantCulture));
                    return true;
                }
            }

            if (FindOperator(type, value.GetType(), type) is { } op)
            {
                result = op.Invoke(null, new[] { value });
                return true;
            }

            if (value is string text)
            {
                var converter = TypeDescriptor.GetConverter(type);
                if (converter.CanConvertFrom(typeof(string)) && converter.GetType() != typeof(TypeConverter))
                {
                    if (type.IsPrimitive || type == typeof(decimal))
                    {
                        if (string.IsNullOrWhiteSpace(text))
                        {
                            return false;
                        }
                        result = System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
                        return true;
                    }
                    result = converter.ConvertFromInvariantString(text);
                    return true;
                }
            }

            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
            {
                result = System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                return true;
            }

            var typeConverter = TypeDescriptor.GetConverter(type);
            if (typeConverter.CanConvertFrom(value.GetType()))
            {
                result = typeConverter.ConvertFrom(null, CultureInfo.InvariantCulture, value);
                return true;
            }
        }
        catch (Exception ex) when (ex is FormatException or InvalidCastException or OverflowException or ArgumentException or NotSupportedException or TargetInvocationException)
        {
        }

        result = value;
        return false;
    }

    private static MethodInfo FindOperator(Type owner, Type from, Type to)
    {
        foreach (var candidate in new[] { owner, from })
        {
            foreach (var method in candidate.GetMethods(BindingFlags.Public | BindingFlags.Static))
            {
                if ((method.Name == "op_Implicit" || method.Name == "op_Explicit") && method.ReturnType == to)
                {
                    var parameters = method.GetParameters();
                    if (parameters.Length == 1 && parameters[0].ParameterType.IsAssignableFrom(from))
                    {
                        return method;
                    }
                }
            }
        }
        return null;
    }
}
