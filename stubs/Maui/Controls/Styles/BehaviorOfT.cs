// Stand-in for MAUI: Behavior<T>, a behavior for one kind of element.
namespace Microsoft.Maui.Controls;

public abstract class Behavior<T> : Behavior
    where T : BindableObject
{
    protected Behavior()
        : base(typeof(T))
    {
    }

    protected override void OnAttachedTo(BindableObject bindable)
    {
        base.OnAttachedTo(bindable);
        OnAttachedTo((T)bindable);
    }

    protected override void OnDetachingFrom(BindableObject bindable)
    {
        OnDetachingFrom((T)bindable);
        base.OnDetachingFrom(bindable);
    }

    protected virtual void OnAttachedTo(T bindable)
    {
    }

    protected virtual void OnDetachingFrom(T bindable)
    {
    }
}
