// Stand-in for MAUI: DataTrigger, applies its setters while a binding (against the target's binding context) equals Value.
namespace Microsoft.Maui.Controls;

[ContentProperty(nameof(Setters))]
public sealed class DataTrigger : TriggerBase
{
    private readonly Dictionary<BindableObject, BindingExpression> _expressions = new();

    public DataTrigger()
        : base(null)
    {
    }

    public DataTrigger(Type targetType)
        : base(targetType)
    {
    }

    public BindingBase Binding { get; set; }

    public object Value { get; set; }

    internal override void AttachTo(BindableObject target)
    {
        // Only a plain Binding drives the trigger: a MultiBinding leaves it inactive here, while
        // MAUI evaluates it.
        if (Binding is not Binding binding || _expressions.ContainsKey(target))
        {
            return;
        }
        var expression = new BindingExpression(binding, target, null, typeof(object), value => SetActive(target, ValueMatches(value, Value)));
        _expressions[target] = expression;
        expression.Apply();
    }

    internal override void DetachFrom(BindableObject target)
    {
        if (_expressions.Remove(target, out var expression))
        {
            expression.Unapply();
        }
        SetActive(target, false);
    }
}
