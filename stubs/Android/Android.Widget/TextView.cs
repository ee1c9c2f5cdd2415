// Stand-in for Android.Widget.TextView: a view that shows text.
using Android.Content;
using Android.Views;

namespace Android.Widget;

public class TextView : View
{
    public TextView(Context context)
        : base(context)
    {
    }

    public string Text { get; set; } = string.Empty;
}
