// Stand-in for a drawable inflated from the app's resources: it keeps the resource id it came from.
namespace Android.Graphics.Drawables;

public class ResourceDrawable : Drawable
{
    public ResourceDrawable(int resourceId)
    {
        ResourceId = resourceId;
    }

    public int ResourceId { get; }
}
