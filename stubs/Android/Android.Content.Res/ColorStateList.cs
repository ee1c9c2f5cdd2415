// Stand-in for Android.Content.Res.ColorStateList: colours by view state (here one colour for every state).
using Android.Graphics;

namespace Android.Content.Res;

public class ColorStateList
{
    private ColorStateList(Color defaultColor)
    {
        DefaultColor = defaultColor;
    }

    public Color DefaultColor { get; }

    public static ColorStateList ValueOf(Color color) => new(color);
}
