// Stand-in for Android.Graphics.Drawables.Drawable: what a view shows as its background.
namespace Android.Graphics.Drawables;

public class Drawable
{
}
