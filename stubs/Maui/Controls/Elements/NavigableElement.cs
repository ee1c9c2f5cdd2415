// Stand-in for MAUI: NavigableElement, an element that can reach the navigation of the page it is on.
namespace Microsoft.Maui.Controls;

/// <summary>
/// Only the implicit style and Style are merged here, while MAUI's NavigableElement also applies
/// styles chosen through StyleClass, which this stub does not have.
/// </summary>
public class NavigableElement : Element
{
    private INavigation _navigation;

    public INavigation Navigation => _navigation ??= new PageNavigation(this);

    public Style Style
    {
        get => (Style)GetValue(StyleProperty);
        set => SetValue(StyleProperty, value);
    }

    public static readonly BindableProperty StyleProperty = BindableProperty.Create(nameof(Style), typeof(Style), typeof(NavigableElement), null,
        propertyChanged: (b, o, n) => ((NavigableElement)b).ApplyStyles());

    private readonly List<Setter> _appliedSetters = new();
    private readonly List<TriggerBase> _appliedStyleTriggers = new();
    private Style _implicitStyle;

    internal override void OnResourcesRefreshed()
    {
        var implicitStyle = FindImplicitStyle();
        if (!ReferenceEquals(implicitStyle, _implicitStyle))
        {
            _implicitStyle = implicitStyle;
            ApplyStyles();
        }
    }

    private Style FindImplicitStyle()
    {
        for (var type = GetType(); type != null && type != typeof(NavigableElement); type = type.BaseType)
        {
            if (TryGetResource(type.FullName, out var value) && value is Style style)
            {
                if (type == GetType() || style.ApplyToDerivedTypes)
                {
                    return style;
                }
            }
        }
        return null;
    }

    private void ApplyStyles()
    {
        var setters = new List<Setter>();
        var triggers = new List<TriggerBase>();
        if (_implicitStyle != null && (Style == null || Style.CanCascade))
        {
            _implicitStyle.Collect(setters, triggers);
        }
        Style?.Collect(setters, triggers);

        foreach (var trigger in _appliedStyleTriggers)
        {
            if (!triggers.Contains(trigger))
            {
                trigger.DetachFrom(this);
            }
        }
        var stillSet = setters.Select(s => s.Property).ToHashSet();
        foreach (var old in _appliedSetters)
        {
            if (old.Property != null && !stillSet.Contains(old.Property))
            {
                ClearStyleValue(old.Property);
            }
        }
        foreach (var setter in setters)
        {
            setter.ApplyAsStyle(this);
        }
        foreach (var trigger in triggers)
        {
            if (!_appliedStyleTriggers.Contains(trigger))
            {
                trigger.AttachTo(this);
            }
        }
        _appliedSetters.Clear();
        _appliedSetters.AddRange(setters);
        _appliedStyleTriggers.Clear();
        _appliedStyleTriggers.AddRange(triggers);
    }
}
