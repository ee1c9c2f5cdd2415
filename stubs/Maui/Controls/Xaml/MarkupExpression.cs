// Stand-in for MAUI: the parsed form of a markup extension attribute, "{Type positional, Name=value, Other={Nested ...}, Quoted='a, b'}".
using System.Text;

namespace Microsoft.Maui.Controls.Xaml;

/// <summary>
/// Parses a markup extension attribute by recursive descent over one shared position: ParseMarkup
/// reads the type name and then each argument, and ParseValue calls back into ParseMarkup at a
/// nested brace. Only the first argument may be positional, and it is stored with a null key.
/// Quoted values keep their commas and spaces and drop the quotes. Unquoted values stop at a comma,
/// at a closing brace, or at an equals sign while a name may be read, and are then trimmed. A
/// backslash makes the next character literal in both kinds.
/// </summary>
internal sealed class MarkupExpression
{
    private MarkupExpression(string typeName)
    {
        TypeName = typeName;
    }

    public string TypeName { get; }

    public List<KeyValuePair<string, object>> Arguments { get; } = new();

    public static bool IsMarkup(string value) => value.StartsWith('{') && !value.StartsWith("{}", StringComparison.Ordinal);

    public static MarkupExpression Parse(string text)
    {
        var position = 0;
        var expression = ParseMarkup(text, ref position);
        SkipWhiteSpace(text, ref position);
        if (position != text.Length)
        {
            throw new FormatException($"Unexpected text \"{text[position..]}\" after the markup extension in \"{text}\".");
        }
        return expression;
    }

    private static MarkupExpression ParseMarkup(string text, ref int position)
    {
        position++;
        SkipWhiteSpace(text, ref position);
        var start = position;
        while (position < text.Length && !char.IsWhiteSpace(text[position]) && text[position] is not ('}' or ','))
        {
            position++;
        }
        if (position == start)
        {
            throw new FormatException($"A markup extension needs a type name: \"{text}\".");
        }
        var expression = new MarkupExpression(text[start..position]);
        while (true)
        {
            SkipWhiteSpace(text, ref position);
            if (position >= text.Length)
            {
                throw new FormatException($"Missing \"}}\" in \"{text}\".");
            }
            if (text[position] == '}')
            {
                position++;
                return expression;
            }
            var first = ParseValue(text, ref position, stopAtEquals: true);
            SkipWhiteSpace(text, ref position);
            if (position < text.Length && text[position] == '=')
            {
                if (first is not string name || name.Length == 0)
                {
                    throw new FormatException($"A property name is expected before \"=\" in \"{text}\".");
                }
                position++;
                SkipWhiteSpace(text, ref position);
                expression.Arguments.Add(new KeyValuePair<string, object>(name, ParseValue(text, ref position, stopAtEquals: false)));
            }
            else if (expression.Arguments.Count == 0)
            {
                expression.Arguments.Add(new KeyValuePair<string, object>(null, first));
            }
            else
            {
                throw new FormatException($"Only the first argument of a markup extension can be positional: \"{text}\".");
            }
            SkipWhiteSpace(text, ref position);
            if (position < text.Length && text[position] == ',')
            {
                position++;
            }
            else if (position < text.Length && text[position] != '}')
            {
                throw new FormatException($"\",\" or \"}}\" expected at \"{text[position..]}\" in \"{text}\".");
            }
        }
    }

    private static object ParseValue(string text, ref int position, bool stopAtEquals)
    {
        if (position < text.Length && text[position] == '{')
        {
            return ParseMarkup(text, ref position);
        }
        var value = new StringBuilder();
        if (position < text.Length && text[position] is '\'' or '"')
        {
            var quote = text[position++];
            while (position < text.Length && text[position] != quote)
            {
                if (text[position] == '\\' && position + 1 < text.Length)
                {
                    position++;
                }
                value.Append(text[position++]);
            }
            if (position >= text.Length)
            {
                throw new FormatException($"Missing closing {quote} in \"{text}\".");
            }
            position++;
            return value.ToString();
        }
        while (position < text.Length)
        {
            var c = text[position];
            if (c == '\\' && position + 1 < text.Length)
            {
                value.Append(text[position + 1]);
                position += 2;
                continue;
            }
            if (c is ',' or '}' || (stopAtEquals && c == '='))
            {
                break;
            }
            value.Append(c);
            position++;
        }
        return value.ToString().Trim();
    }

    private static void SkipWhiteSpace(string text, ref int position)
    {
        while (position < text.Length && char.IsWhiteSpace(text[position]))
        {
            position++;
        }
    }
}
