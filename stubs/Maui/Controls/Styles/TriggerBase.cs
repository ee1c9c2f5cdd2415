// Stand-in for MAUI: TriggerBase, setters applied to a target while a condition holds.
namespace Microsoft.Maui.Controls;

public abstract class TriggerBase : BindableObject
{
    private readonly HashSet<BindableObject> _active = new();

    protected TriggerBase(Type targetType)
    {
        TargetType = targetType;
    }

    public Type TargetType { get; set; }

    public IList<Setter> Setters { get; } = new List<Setter>();

    internal abstract void AttachTo(BindableObject target);

    internal abstract void DetachFrom(BindableObject target);

    /// <summary>
    /// Only Setters change here; MAUI's TriggerBase also runs EnterActions and ExitActions, which
    /// this stub does not have.
    /// </summary>
    internal void SetActive(BindableObject target, bool active)
    {
        if (active && _active.Add(target))
        {
            foreach (var setter in Setters)
            {
                setter.ApplyAsTrigger(target, this);
            }
        }
        else if (!active && _active.Remove(target))
        {
            foreach (var setter in Setters)
            {
                setter.UnapplyAsTrigger(target, this);
            }
        }
    }

    internal static bool ValueMatches(object actual, object expected)
    {
        if (Equals(actual, expected))
        {
            return true;
        }
        if (actual == null || expected == null)
        {
            return false;
        }
        return ValueConversion.TryConvert(expected, actual.GetType(), out var converted) && Equals(actual, converted);
    }
}
