/*
 * Matches trimmed text to an enum member name, ignoring case; blank text, unknown text and numeric
 * text such as "2" all yield null.
 */
namespace MitaNex.Mobile.Extensions;

public static class StringExtensions
{
    public static T? ToEnum<T>(this string value) where T : struct, Enum
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        string name = Enum.GetNames<T>().FirstOrDefault(n => string.Equals(n, value.Trim(), StringComparison.OrdinalIgnoreCase));
        return name is null ? null : Enum.Parse<T>(name);
    }
}
