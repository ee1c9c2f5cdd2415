// Stand-in for MAUI: the text layout enums (line breaking, alignment, font attributes, transform).
namespace Microsoft.Maui
{
    public enum LineBreakMode
    {
        NoWrap,
        WordWrap,
        CharacterWrap,
        HeadTruncation,
        TailTruncation,
        MiddleTruncation,
    }

    public enum TextAlignment
    {
        Start,
        Center,
        End,
        Justify,
    }

    public enum TextTransform
    {
        None,
        Default,
        Lowercase,
        Uppercase,
    }

    /// <summary>
    /// Declared without the Flags attribute, unlike MAUI, so Underline | Strikethrough prints as 3
    /// rather than both names.
    /// </summary>
    public enum TextDecorations
    {
        None = 0,
        Underline = 1,
        Strikethrough = 2,
    }

    public enum ReturnType
    {
        Default,
        Done,
        Go,
        Next,
        Search,
        Send,
    }
}

namespace Microsoft.Maui.Controls
{
    [Flags]
    public enum FontAttributes
    {
        None = 0,
        Bold = 1,
        Italic = 2,
    }
}
