// Stand-in for Android.Views.ViewGroup: a view that holds child views.
using Android.Content;

namespace Android.Views;

/// <summary>
/// Children sit in a list; unlike Android, AddView accepts a child that already has a parent.
/// </summary>
public class ViewGroup : View
{
    private readonly List<View> _children = new();

    public ViewGroup(Context context)
        : base(context)
    {
    }

    public int ChildCount => _children.Count;

    public void AddView(View child)
    {
        _children.Add(child);
    }

    public View GetChildAt(int index)
    {
        return index >= 0 && index < _children.Count ? _children[index] : null;
    }

    protected override View FindViewTraversal(int id)
    {
        var found = base.FindViewTraversal(id);

        if (found != null)
        {
            return found;
        }

        foreach (var child in _children)
        {
            found = child.FindViewById<View>(id);

            if (found != null)
            {
                return found;
            }
        }

        return null;
    }
}
