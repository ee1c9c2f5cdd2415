// Stand-in for MAUI: Element, a node of the element tree. It parents its logical children, passes its binding context
// down to them, resolves resources (static and dynamic) up the tree then in Application.Current, and answers the visual tree.
using Microsoft.Maui.Controls.Internals;

namespace Microsoft.Maui.Controls;

public class Element : BindableObject, IElement, IVisualTreeElement
{
    public static readonly BindableProperty AutomationIdProperty = BindableProperty.Create(nameof(AutomationId), typeof(string), typeof(Element));
    private readonly List<Element> _logicalChildren = new();
    private readonly Dictionary<BindableProperty, string> _dynamicResources = new();
    private readonly ObservableList<Effect> _effects = new();
    private Element _parent;

    public Element()
    {
        _effects.Added += (effect, _) => effect.Attach(this);
        _effects.Removed += (effect, _) => effect.Detach();
    }

    public string AutomationId
    {
        get => (string)GetValue(AutomationIdProperty);
        // A second set is accepted here, while MAUI's AutomationId throws
        // InvalidOperationException if it is set again.
        set => SetValue(AutomationIdProperty, value);
    }

    /// <summary>
    /// This is a plain auto-property that raises no property-change notification, while MAUI's
    /// StyleId raises PropertyChanging and PropertyChanged.
    /// </summary>
    public string StyleId { get; set; }

    public Element Parent
    {
        get => _parent;
        // MAUI's Parent setter also raises the ParentChanging and ParentChanged events, but this
        // stub raises neither.
        set
        {
            if (ReferenceEquals(_parent, value))
            {
                return;
            }
            OnPropertyChanging();
            _parent = value;
            if (value != null && !HasLocalValue(BindingContextProperty))
            {
                SetInheritedBindingContext(this, value.BindingContext);
            }
            OnParentSet();
            OnAttachedToTree();
            OnPropertyChanged();
        }
    }

    public IReadOnlyList<Element> LogicalChildren => _logicalChildren;

    public IList<Effect> Effects => _effects;

    public void AddLogicalChild(Element element)
    {
        InsertLogicalChild(_logicalChildren.Count, element);
    }

    public void InsertLogicalChild(int index, Element element)
    {
        if (element == null || _logicalChildren.Contains(element))
        {
            return;
        }
        _logicalChildren.Insert(Math.Clamp(index, 0, _logicalChildren.Count), element);
        element.Parent = this;
    }

    public bool RemoveLogicalChild(Element element)
    {
        if (element == null || !_logicalChildren.Remove(element))
        {
            return false;
        }
        if (ReferenceEquals(element.Parent, this))
        {
            element.Parent = null;
        }
        return true;
    }

    public void ClearLogicalChildren()
    {
        foreach (var child in _logicalChildren.ToArray())
        {
            RemoveLogicalChild(child);
        }
    }

    public virtual IReadOnlyList<IVisualTreeElement> GetVisualChildren()
    {
        return _logicalChildren.OfType<VisualElement>().Cast<IVisualTreeElement>().ToList();
    }

    public virtual IVisualTreeElement GetVisualParent() => Parent;

    public object FindByName(string name)
    {
        for (Element current = this; current != null; current = current.Parent)
        {
            if (NameScope.GetNameScope(current) is { } scope)
            {
                return scope.FindByName(name);
            }
        }
        return null;
    }

    public void SetDynamicResource(BindableProperty property, string key)
    {
        _dynamicResources[property] = key;
        ResolveDynamicResource(property, key);
    }

    public void RemoveDynamicResource(BindableProperty property)
    {
        _dynamicResources.Remove(property);
    }

    public bool TryGetResource(string key, out object value)
    {
        for (var current = this; current != null; current = current.Parent)
        {
            if (current.LocalResources is { } resources && resources.TryGetValue(key, out value))
            {
                return true;
            }
        }
        if (Application.Current is { } app && !ReferenceEquals(app, this) && app.TryGetResource(key, out value))
        {
            return true;
        }
        value = null;
        return false;
    }

    internal virtual ResourceDictionary LocalResources => null;

    internal override void OnLocalValueSetByCode(BindableProperty property)
    {
        _dynamicResources.Remove(property);
    }

    internal override void PropagateBindingContext()
    {
        var context = BindingContext;
        foreach (var child in _logicalChildren.ToArray())
        {
            SetInheritedBindingContext(child, context);
        }
        foreach (var other in GetBindingContextDependents())
        {
            SetInheritedBindingContext(other, context);
        }
    }

    internal virtual IEnumerable<BindableObject> GetBindingContextDependents() => Array.Empty<BindableObject>();

    internal void RefreshResources()
    {
        foreach (var entry in _dynamicResources.ToArray())
        {
            ResolveDynamicResource(entry.Key, entry.Value);
        }
        OnResourcesRefreshed();
        foreach (var child in _logicalChildren.ToArray())
        {
            child.RefreshResources();
        }
    }

    internal virtual void OnResourcesRefreshed()
    {
    }

    protected virtual void OnParentSet()
    {
    }

    private void OnAttachedToTree()
    {
        ReapplyRelativeExpressions();
        RefreshResources();
        foreach (var child in _logicalChildren.ToArray())
        {
            child.OnAncestorChanged();
        }
    }

    private void OnAncestorChanged()
    {
        ReapplyRelativeExpressions();
        foreach (var child in _logicalChildren.ToArray())
        {
            child.OnAncestorChanged();
        }
    }

    private void ResolveDynamicResource(BindableProperty property, string key)
    {
        if (TryGetResource(key, out var value))
        {
            SetValueFromResource(property, value);
        }
    }
}
