// Stand-in for MAUI: BindableObject, the holder of bindable property values with their precedence
// (trigger setter > local value or binding > inherited binding context > style setter > default), bindings and change notification.
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Dispatching;

namespace Microsoft.Maui.Controls;

/// <summary>
/// Keeps one slot per property with a layer for trigger values (the last one added wins), the local
/// value, the inherited context, the style value and a lazily created default. Every change goes
/// through ChangeLayer, which compares the effective value before and after, and only when they
/// differ raises the callbacks and events and passes the value back to the property's binding,
/// which ignores it unless the mode is two-way or to-source. A BindingContext change reapplies the
/// registered context expressions, then calls PropagateBindingContext.
/// </summary>
public abstract class BindableObject : INotifyPropertyChanged
{
    public static readonly BindableProperty BindingContextProperty = BindableProperty.Create(nameof(BindingContext), typeof(object),
        typeof(BindableObject), null, propertyChanged: (b, o, n) => b.BindingContextChangedCore());

    private readonly Dictionary<BindableProperty, PropertySlot> _slots = new();
    private readonly List<BindingExpression> _contextExpressions = new();

    public event PropertyChangedEventHandler PropertyChanged;

    public event PropertyChangingEventHandler PropertyChanging;

    public event EventHandler BindingContextChanged;

    public object BindingContext
    {
        get => GetValue(BindingContextProperty);
        set => SetValue(BindingContextProperty, value);
    }

    public IDispatcher Dispatcher => Dispatching.Dispatcher.GetForCurrentThread() ?? Dispatching.Dispatcher.Main;

    public object GetValue(BindableProperty property)
    {
        if (property == null)
        {
            throw new ArgumentNullException(nameof(property));
        }
        return _slots.TryGetValue(property, out var slot) ? Effective(property, slot) : DefaultOf(property);
    }

    public void SetValue(BindableProperty property, object value)
    {
        if (property == null)
        {
            throw new ArgumentNullException(nameof(property));
        }
        if (property.IsReadOnly)
        {
            throw new InvalidOperationException($"The property {property.PropertyName} is read-only.");
        }
        OnLocalValueSetByCode(property);
        SetLocalValue(property, value, fromBinding: false);
    }

    public void SetValue(BindablePropertyKey propertyKey, object value)
    {
        SetLocalValue(propertyKey.BindableProperty, value, fromBinding: false);
    }

    public void ClearValue(BindableProperty property)
    {
        if (property.IsReadOnly)
        {
            throw new InvalidOperationException($"The property {property.PropertyName} is read-only.");
        }
        ChangeLayer(property, slot =>
        {
            slot.HasLocal = false;
            slot.Local = null;
        }, pushToSource: true);
    }

    public void ClearValue(BindablePropertyKey propertyKey)
    {
        ChangeLayer(propertyKey.BindableProperty, slot =>
        {
            slot.HasLocal = false;
            slot.Local = null;
        }, pushToSource: true);
    }

    public bool IsSet(BindableProperty property)
    {
        return _slots.TryGetValue(property, out var slot) && (slot.HasLocal || slot.HasStyle || slot.Triggers.Count > 0 || slot.Binding != null);
    }

    public void SetBinding(BindableProperty property, BindingBase binding)
    {
        if (property == null)
        {
            throw new ArgumentNullException(nameof(property));
        }
        if (binding == null)
        {
            throw new ArgumentNullException(nameof(binding));
        }
        RemoveBinding(property);
        var slot = Slot(property);
        // Any BindingBase that is not a Binding fails this cast with InvalidCastException, where
        // MAUI also accepts other kinds such as MultiBinding.
        var expression = new BindingExpression((Binding)binding, this, property);
        slot.Binding = expression;
        expression.Apply();
    }

    public void RemoveBinding(BindableProperty property)
    {
        if (_slots.TryGetValue(property, out var slot) && slot.Binding != null)
        {
            var expression = slot.Binding;
            slot.Binding = null;
            expression.Unapply();
        }
    }

    public static void SetInheritedBindingContext(BindableObject bindable, object value)
    {
        var slot = bindable.Slot(BindingContextProperty);
        if (slot.HasInherited && ReferenceEquals(slot.Inherited, value))
        {
            return;
        }
        bindable.ChangeLayer(BindingContextProperty, s =>
        {
            s.Inherited = value;
            s.HasInherited = true;
        }, pushToSource: false);
        if (slot.Binding != null)
        {
            slot.Binding.Apply();
        }
    }

    protected virtual void OnBindingContextChanged()
    {
        BindingContextChanged?.Invoke(this, EventArgs.Empty);
    }

    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    protected virtual void OnPropertyChanging([CallerMemberName] string propertyName = null)
    {
        PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));
    }

    internal virtual void PropagateBindingContext()
    {
    }

    internal object InheritedBindingContext => _slots.TryGetValue(BindingContextProperty, out var slot) && slot.HasInherited ? slot.Inherited : null;

    internal void AddContextExpression(BindingExpression expression)
    {
        if (!_contextExpressions.Contains(expression))
        {
            _contextExpressions.Add(expression);
        }
    }

    internal void RemoveContextExpression(BindingExpression expression)
    {
        _contextExpressions.Remove(expression);
    }

    internal void ReapplyRelativeExpressions()
    {
        foreach (var expression in _contextExpressions.ToArray())
        {
            if (expression.DependsOnAncestors)
            {
                expression.Apply();
            }
        }
    }

    internal void SetValueFromBinding(BindableProperty property, object value)
    {
        SetLocalValue(property, value, fromBinding: true);
    }

    internal void SetValueFromResource(BindableProperty property, object value)
    {
        SetLocalValue(property, value, fromBinding: false);
    }

    internal virtual void OnLocalValueSetByCode(BindableProperty property)
    {
    }

    internal void SetStyleValue(BindableProperty property, object value)
    {
        var converted = Convert(property, value);
        ChangeLayer(property, slot =>
        {
            slot.StyleValue = converted;
            slot.HasStyle = true;
        }, pushToSource: true);
    }

    internal void ClearStyleValue(BindableProperty property)
    {
        if (_slots.TryGetValue(property, out var existing) && existing.HasStyle)
        {
            ChangeLayer(property, slot =>
            {
                slot.StyleValue = null;
                slot.HasStyle = false;
            }, pushToSource: true);
        }
    }

    internal void SetTriggerValue(BindableProperty property, object owner, object value)
    {
        var converted = Convert(property, value);
        ChangeLayer(property, slot =>
        {
            slot.Triggers.RemoveAll(t => ReferenceEquals(t.Key, owner));
            slot.Triggers.Add(new KeyValuePair<object, object>(owner, converted));
        }, pushToSource: true);
    }

    internal void ClearTriggerValue(BindableProperty property, object owner)
    {
        if (_slots.TryGetValue(property, out var existing) && existing.Triggers.Any(t => ReferenceEquals(t.Key, owner)))
        {
            ChangeLayer(property, slot => slot.Triggers.RemoveAll(t => ReferenceEquals(t.Key, owner)), pushToSource: true);
        }
    }

    internal bool HasLocalValue(BindableProperty property)
    {
        return _slots.TryGetValue(property, out var slot) && (slot.HasLocal || slot.Binding != null);
    }

    private void SetLocalValue(BindableProperty property, object value, bool fromBinding)
    {
        var converted = Convert(property, value);
        if (property.CoerceValue != null)
        {
            converted = property.CoerceValue(this, converted);
        }
        if (property.ValidateValue != null && !property.ValidateValue(this, converted))
        {
            throw new ArgumentException($"Value is an invalid value for {property.PropertyName}", nameof(value));
        }

        var slot = Slot(property);
        if (!fromBinding && slot.Binding != null && slot.Binding.Mode is BindingMode.OneWay or BindingMode.OneTime)
        {
            RemoveBinding(property);
        }
        ChangeLayer(property, s =>
        {
            s.Local = converted;
            s.HasLocal = true;
        }, pushToSource: !fromBinding);
    }

    private object Convert(BindableProperty property, object value)
    {
        if (value == BindableProperty.UnsetValue)
        {
            return DefaultOf(property);
        }
        if (ValueConversion.TryConvert(value, property.ReturnType, out var converted))
        {
            return converted;
        }
        throw new ArgumentException($"Value of type {value?.GetType().Name} does not match the type {property.ReturnType.Name} of {property}.", nameof(value));
    }

    private void ChangeLayer(BindableProperty property, Action<PropertySlot> change, bool pushToSource)
    {
        var slot = Slot(property);
        var oldValue = Effective(property, slot);
        change(slot);
        var newValue = Effective(property, slot);
        if (Equals(oldValue, newValue))
        {
            return;
        }

        // The new value is already stored when the PropertyChanging callbacks run, so GetValue
        // there returns it, where MAUI raises PropertyChanging before storing the value.
        property.PropertyChanging?.Invoke(this, oldValue, newValue);
        OnPropertyChanging(property.PropertyName);
        if (pushToSource && slot.Binding != null)
        {
            slot.Binding.ApplyToSource(newValue);
        }
        property.PropertyChanged?.Invoke(this, oldValue, newValue);
        OnPropertyChanged(property.PropertyName);
    }

    private void BindingContextChangedCore()
    {
        foreach (var expression in _contextExpressions.ToArray())
        {
            if (!expression.IsBindingContextBinding)
            {
                expression.Apply();
            }
        }
        PropagateBindingContext();
        OnBindingContextChanged();
    }

    private PropertySlot Slot(BindableProperty property)
    {
        if (!_slots.TryGetValue(property, out var slot))
        {
            slot = new PropertySlot();
            _slots[property] = slot;
        }
        return slot;
    }

    private object DefaultOf(BindableProperty property)
    {
        if (property.DefaultValueCreator == null)
        {
            return property.DefaultValue;
        }
        return Effective(property, Slot(property));
    }

    private object Effective(BindableProperty property, PropertySlot slot)
    {
        if (slot.Triggers.Count > 0)
        {
            return slot.Triggers[^1].Value;
        }
        if (slot.HasLocal)
        {
            return slot.Local;
        }
        if (slot.HasInherited)
        {
            return slot.Inherited;
        }
        if (slot.HasStyle)
        {
            return slot.StyleValue;
        }
        if (!slot.HasDefault)
        {
            slot.Default = property.CreateDefault(this);
            slot.HasDefault = true;
        }
        return slot.Default;
    }

    private sealed class PropertySlot
    {
        public object Local;
        public bool HasLocal;
        public object Inherited;
        public bool HasInherited;
        public object StyleValue;
        public bool HasStyle;
        public object Default;
        public bool HasDefault;
        public readonly List<KeyValuePair<object, object>> Triggers = new();
        public BindingExpression Binding;
    }
}
