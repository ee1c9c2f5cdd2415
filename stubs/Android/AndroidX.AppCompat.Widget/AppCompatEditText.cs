// Stand-in for AndroidX.AppCompat.Widget.AppCompatEditText: the EditText that MAUI's Entry is drawn with.
using Android.Content;
using Android.Widget;

namespace AndroidX.AppCompat.Widget;

public class AppCompatEditText : EditText
{
    public AppCompatEditText(Context context)
        : base(context)
    {
    }
}
