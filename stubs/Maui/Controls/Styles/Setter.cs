// Stand-in for MAUI: Setter, a property and the value a style or trigger gives it.
using Microsoft.Maui.Controls.Internals;

namespace Microsoft.Maui.Controls;

[ContentProperty(nameof(Value))]
public sealed class Setter
{
    public BindableProperty Property { get; set; }

    public object Value { get; set; }

    public string TargetName { get; set; }

    internal void ApplyAsStyle(BindableObject target)
    {
        if (Property == null)
        {
            return;
        }
        // The key is looked up once here, and a missing key leaves the property unset. MAUI ties
        // the property to the key instead, so later resource changes reach it.
        if (Value is DynamicResource dynamic && target is Element element)
        {
            if (element.TryGetResource(dynamic.Key, out var resolved))
            {
                target.SetStyleValue(Property, resolved);
            }
            return;
        }
        target.SetStyleValue(Property, Value);
    }

    internal void ApplyAsTrigger(BindableObject target, object owner)
    {
        if (Property != null)
        {
            target.SetTriggerValue(Property, owner, Value);
        }
    }

    internal void UnapplyAsTrigger(BindableObject target, object owner)
    {
        if (Property != null)
        {
            target.ClearTriggerValue(Property, owner);
        }
    }
}
