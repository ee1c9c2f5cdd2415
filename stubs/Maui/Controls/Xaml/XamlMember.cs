// Stand-in for MAUI: a property, bindable property, attached property or event named in XAML, and how a value is given
// to it: bindings and dynamic resources go to the bindable property, events bind to a method of the x:Class instance,
// anything else is converted to the property's type.
using System.Reflection;
using System.Runtime.ExceptionServices;
using Microsoft.Maui.Controls.Internals;

namespace Microsoft.Maui.Controls.Xaml;

/// <summary>
/// Find looks a name up on a type as a public event, as a public non-indexer property (searching
/// from the most derived class to the base), and, on bindable types, as a public static
/// NameProperty field. FindAttached looks for that field and for static GetName and SetName
/// methods. SetValue tries these in order: an event takes the name of a method on the root object,
/// a bindable property keeps bindings and dynamic resources as they are, and an attached setter or
/// public CLR setter gets the converted value and rejects bindings. Reflection errors are rethrown
/// as XamlParseException.
/// </summary>
internal sealed class XamlMember
{
    private XamlMember(string name)
    {
        Name = name;
    }

    public string Name { get; }

    public BindableProperty Property { get; private set; }

    public PropertyInfo Clr { get; private set; }

    public EventInfo Event { get; private set; }

    public MethodInfo AttachedGetter { get; private set; }

    public MethodInfo AttachedSetter { get; private set; }

    public object TargetProperty => (object)Property ?? Clr;

    public Type ValueType => Property?.ReturnType ?? AttachedSetter?.GetParameters()[1].ParameterType ?? Clr?.PropertyType;

    public bool CanSet => Property != null ? !Property.IsReadOnly : AttachedSetter != null || Clr?.SetMethod?.IsPublic == true;

    private ICustomAttributeProvider ConverterSource => (ICustomAttributeProvider)Clr ?? AttachedGetter;

    public static XamlMember Find(Type targetType, string name)
    {
        var member = new XamlMember(name)
        {
            Event = targetType.GetEvent(name, BindingFlags.Public | BindingFlags.Instance),
            Clr = FindProperty(targetType, name),
        };
        if (typeof(BindableObject).IsAssignableFrom(targetType))
        {
            member.Property = targetType.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)?.GetValue(null) as BindableProperty;
        }
        return member.Event != null || member.Property != null || member.Clr != null ? member : null;
    }

    public static XamlMember FindAttached(Type owner, string name)
    {
        var methods = owner.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
        var member = new XamlMember(name)
        {
            Property = owner.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)?.GetValue(null) as BindableProperty,
            AttachedGetter = methods.FirstOrDefault(m => m.Name == "Get" + name && m.GetParameters().Length == 1),
            AttachedSetter = methods.FirstOrDefault(m => m.Name == "Set" + name && m.GetParameters().Length == 2),
        };
        return member.Property != null || member.AttachedSetter != null ? member : null;
    }

    public static PropertyInfo FindProperty(Type type, string name)
    {
        for (var current = type; current != null; current = current.BaseType)
        {
            var property = current.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            if (property != null && property.GetIndexParameters().Length == 0)
            {
                return property;
            }
        }
        return null;
    }

    public bool Accepts(object value)
    {
        if (value == null || ValueType == null)
        {
            return value == null;
        }
        if (Property != null && value is BindingBase or DynamicResource)
        {
            return true;
        }
        return ValueType.IsInstanceOfType(value) || (value is not string && XamlValueConverter.TryConvert(value, ValueType, out _));
    }

    public object GetValue(object target)
    {
        if (Property != null && target is BindableObject bindable)
        {
            return bindable.GetValue(Property);
        }
        return AttachedGetter != null ? AttachedGetter.Invoke(null, new[] { target }) : Clr?.GetValue(target);
    }

    public void SetValue(object target, object value, XamlValueContext context)
    {
        try
        {
            if (Event != null)
            {
                Connect(target, value as string ?? throw context.Error($"The event {Name} takes the name of a method."), context);
                return;
            }
            if (target is Setter { Property: { } setterProperty } && Name == nameof(Setter.Value) && value is string text)
            {
                value = context.Convert(text, setterProperty.ReturnType, FindProperty(setterProperty.DeclaringType, setterProperty.PropertyName));
            }
            if (Property != null && target is BindableObject bindable)
            {
                SetBindable(bindable, value, context);
            }
            else if (AttachedSetter != null)
            {
                CheckNotBinding(value, context);
                AttachedSetter.Invoke(null, new[] { target, context.Convert(value, ValueType, ConverterSource) });
            }
            else if (Clr != null && Clr.SetMethod?.IsPublic == true)
            {
                if (!Clr.PropertyType.IsInstanceOfType(value))
                {
                    CheckNotBinding(value, context);
                }
                Clr.SetValue(target, context.Convert(value, Clr.PropertyType, ConverterSource));
            }
            else
            {
                throw context.Error($"The property {Name} of {target.GetType().FullName} is read-only.");
            }
        }
        catch (TargetInvocationException ex) when (ex.InnerException is XamlParseException inner)
        {
            ExceptionDispatchInfo.Throw(inner);
        }
        catch (Exception ex) when (ex is not XamlParseException)
        {
            var cause = ex is TargetInvocationException { InnerException: { } inner } ? inner : ex;
            throw context.Error($"Cannot set {Name} on {target.GetType().FullName}: {cause.Message}", cause);
        }
    }

    private void SetBindable(BindableObject bindable, object value, XamlValueContext context)
    {
        switch (value)
        {
            case BindingBase binding:
                bindable.SetBinding(Property, binding);
                return;
            case DynamicResource dynamic:
                if (bindable is not Element element)
                {
                    throw context.Error($"A DynamicResource needs an element; {bindable.GetType().FullName} is not one.");
                }
                element.SetDynamicResource(Property, dynamic.Key);
                return;
        }
        if (Property.IsReadOnly)
        {
            throw context.Error($"The property {Name} of {bindable.GetType().FullName} is read-only.");
        }
        bindable.SetValue(Property, context.Convert(value, Property.ReturnType, ConverterSource));
    }

    private void CheckNotBinding(object value, XamlValueContext context)
    {
        if (value is BindingBase or DynamicResource)
        {
            throw context.Error($"{Name} is not a bindable property: it cannot take a {value.GetType().Name}.");
        }
    }

    private void Connect(object target, string handlerName, XamlValueContext context)
    {
        var root = context.RootObject;
        for (var type = root.GetType(); type != null; type = type.BaseType)
        {
            foreach (var method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // Only a method whose signature fits the event's delegate type is bound; the first
                // fit found from the root's own class toward its bases wins.
                if (method.Name == handlerName && Delegate.CreateDelegate(Event.EventHandlerType, root, method, false) is { } handler)
                {
                    Event.AddEventHandler(target, handler);
                    return;
                }
            }
        }
        throw context.Error($"No method {handlerName} matching the {Name} event ({Event.EventHandlerType.Name}) was found on {root.GetType().FullName}.");
    }
}
