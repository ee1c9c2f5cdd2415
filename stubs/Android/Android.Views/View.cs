// Stand-in for Android.Views.View: a platform view with an id, background, padding, enabled and focus state, and clicks.
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Views;

/// <summary>
/// Keeps id, background, padding, enabled and focus state as plain properties, and raises click,
/// long-click and focus events only when the matching method is called.
/// </summary>
public class View
{
    public View(Context context)
    {
        Context = context;
    }

    public event EventHandler Click;

    public event EventHandler<LongClickEventArgs> LongClick;

    public event EventHandler<FocusChangeEventArgs> FocusChange;

    public Context Context { get; }

    /// <summary>
    /// Id starts at 0 here, and 0 never matches in FindViewTraversal, where Android's unset id is
    /// View.NO_ID (-1).
    /// </summary>
    public int Id { get; set; }

    public Drawable Background { get; set; }

    public ColorStateList BackgroundTintList { get; set; }

    public bool Enabled { get; set; } = true;

    public bool IsFocused { get; private set; }

    public int PaddingLeft { get; private set; }

    public int PaddingTop { get; private set; }

    public int PaddingRight { get; private set; }

    public int PaddingBottom { get; private set; }

    public void SetBackgroundColor(Color color)
    {
        Background = new ColorDrawable(color);
    }

    public void SetBackgroundResource(int resid)
    {
        Background = resid == 0 ? null : new ResourceDrawable(resid);
    }

    public void SetPadding(int left, int top, int right, int bottom)
    {
        PaddingLeft = left;
        PaddingTop = top;
        PaddingRight = right;
        PaddingBottom = bottom;
    }

    public virtual bool PerformClick()
    {
        var click = Click;

        if (click == null)
        {
            return false;
        }

        click(this, EventArgs.Empty);

        return true;
    }

    public bool LongClickable { get; set; }

    /// <summary>A press held on the view; true when a listener handled it.</summary>
    public bool PerformLongClick()
    {
        var args = new LongClickEventArgs(true);
        LongClick?.Invoke(this, args);
        return LongClick != null && args.Handled;
    }

    public bool RequestFocus()
    {
        // Only Enabled is checked, where Android also refuses focus to a view that isn't focusable
        // or visible.
        if (!Enabled)
        {
            return false;
        }

        if (!IsFocused)
        {
            IsFocused = true;
            FocusChange?.Invoke(this, new FocusChangeEventArgs(true));
        }

        return true;
    }

    public void ClearFocus()
    {
        if (IsFocused)
        {
            IsFocused = false;
            FocusChange?.Invoke(this, new FocusChangeEventArgs(false));
        }
    }

    public T FindViewById<T>(int id)
        where T : View
    {
        return FindViewTraversal(id) as T;
    }

    protected virtual View FindViewTraversal(int id)
    {
        return id != 0 && Id == id ? this : null;
    }

    public class LongClickEventArgs : EventArgs
    {
        public LongClickEventArgs(bool handled)
        {
            Handled = handled;
        }

        public bool Handled { get; set; }
    }

    public class FocusChangeEventArgs : EventArgs
    {
        public FocusChangeEventArgs(bool hasFocus)
        {
            HasFocus = hasFocus;
        }

        public bool HasFocus { get; }
    }
}
