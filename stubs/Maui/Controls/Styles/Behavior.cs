// Stand-in for MAUI: Behavior, code attached to an element while it sits in the element's Behaviors.
namespace Microsoft.Maui.Controls;

public abstract class Behavior : BindableObject
{
    protected Behavior()
        : this(typeof(BindableObject))
    {
    }

    internal Behavior(Type associatedType)
    {
        AssociatedType = associatedType;
    }

    protected Type AssociatedType { get; }

    internal void AttachTo(BindableObject bindable)
    {
        if (!AssociatedType.IsInstanceOfType(bindable))
        {
            throw new InvalidOperationException($"A {GetType().Name} can only be attached to a {AssociatedType.Name}.");
        }
        OnAttachedTo(bindable);
    }

    internal void DetachFrom(BindableObject bindable)
    {
        OnDetachingFrom(bindable);
    }

    protected virtual void OnAttachedTo(BindableObject bindable)
    {
    }

    protected virtual void OnDetachingFrom(BindableObject bindable)
    {
    }
}
