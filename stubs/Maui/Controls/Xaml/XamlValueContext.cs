// Stand-in for MAUI: where a XAML value is being produced: the file, the element (for xmlns prefixes and line numbers),
// the objects being built around it (for StaticResource), the name scope (for x:Reference) and the target object and
// property. It is the service provider's IProvideValueTarget, IXamlTypeResolver and IRootObjectProvider.
using System.Collections.Immutable;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Maui.Controls.Xaml.Internals;

namespace Microsoft.Maui.Controls.Xaml;

internal sealed class XamlValueContext : IProvideValueTarget, IXamlTypeResolver, IRootObjectProvider
{
    private readonly XamlFile _file;
    private readonly XamlScope _scope;
    private readonly IXmlLineInfo _lineInfo;

    public XamlValueContext(XamlFile file, XamlScope scope, XElement element, IXmlLineInfo lineInfo, ImmutableStack<object> parents,
        object targetObject, object targetProperty)
    {
        _file = file;
        _scope = scope;
        _lineInfo = lineInfo;
        Element = element;
        Parents = parents;
        TargetObject = targetObject;
        TargetProperty = targetProperty;
    }

    public XElement Element { get; }

    public ImmutableStack<object> Parents { get; }

    public object TargetObject { get; }

    public object TargetProperty { get; }

    public object RootObject => _file.Root;

    public Type TargetPropertyType => TargetProperty switch
    {
        BindableProperty property => property.ReturnType,
        PropertyInfo property => property.PropertyType,
        _ => null,
    };

    public static XamlValueContext From(IServiceProvider serviceProvider)
    {
        return serviceProvider?.GetService(typeof(XamlValueContext)) as XamlValueContext
            ?? throw new ArgumentException("This markup extension is provided by the XAML loader only.", nameof(serviceProvider));
    }

    public XamlValueContext For(object targetObject, object targetProperty)
    {
        return new XamlValueContext(_file, _scope, Element, _lineInfo, Parents, targetObject, targetProperty);
    }

    public IServiceProvider ToServiceProvider()
    {
        var provider = new XamlServiceProvider();
        provider.Add(typeof(IProvideValueTarget), this);
        provider.Add(typeof(IXamlTypeResolver), this);
        provider.Add(typeof(IRootObjectProvider), this);
        provider.Add(typeof(XamlValueContext), this);
        return provider;
    }

    public Type Resolve(string qualifiedTypeName)
    {
        var name = qualifiedTypeName?.Trim() ?? string.Empty;
        return XamlTypeCatalog.ResolveQualified(name, Element, false, _file.Assembly)
            ?? throw Error($"Type {name} not found (is its xmlns prefix declared?).");
    }

    public object FindResource(string key)
    {
        foreach (var parent in Parents)
        {
            var resources = parent as ResourceDictionary ?? (parent as Element)?.LocalResources;
            if (resources != null && resources.TryGetValue(key, out var value))
            {
                return value;
            }
        }
        if (Application.Current is { } application && application.TryGetResource(key, out var global))
        {
            return global;
        }
        throw Error($"StaticResource not found for key {key}.");
    }

    public object FindByName(string name)
    {
        return _scope.Find(name) ?? throw Error($"Can not find the object referenced by \"{name}\".");
    }

    public BindableProperty ResolveBindableProperty(string text)
    {
        var dot = text.LastIndexOf('.');
        var owner = dot < 0 ? StyleTargetType() : Resolve(text[..dot]);
        var name = text[(dot + 1)..];
        if (owner == null)
        {
            throw Error($"The property \"{text}\" needs a TargetType on its Style or trigger.");
        }
        return owner.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)?.GetValue(null) as BindableProperty
            ?? throw Error($"No BindableProperty \"{name}\" found on {owner.FullName}.");
    }

    public object Convert(object value, Type type, ICustomAttributeProvider converterSource)
    {
        return XamlValueConverter.Convert(value, type, converterSource, this);
    }

    public XamlParseException Error(string message, Exception innerException = null)
    {
        return _file.Error(_lineInfo, message, innerException);
    }

    private Type StyleTargetType()
    {
        foreach (var parent in Parents)
        {
            switch (parent)
            {
                case Style { TargetType: { } styleTarget }:
                    return styleTarget;
                case TriggerBase { TargetType: { } triggerTarget }:
                    return triggerTarget;
            }
        }
        return null;
    }
}
