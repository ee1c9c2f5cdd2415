// Stand-in for MAUI: Effect, platform behaviour attached to an element through its Effects.
namespace Microsoft.Maui.Controls;

public abstract class Effect
{
    public Element Element { get; internal set; }

    public bool IsAttached { get; private set; }

    internal virtual void Attach(Element element)
    {
        Element = element;
        IsAttached = true;
        OnAttached();
    }

    internal virtual void Detach()
    {
        OnDetached();
        IsAttached = false;
        Element = null;
    }

    protected abstract void OnAttached();

    protected abstract void OnDetached();
}
