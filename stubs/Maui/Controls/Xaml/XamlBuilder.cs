// Stand-in for MAUI: builds the objects of one name scope (a file's root, or one instance of a DataTemplate) from XAML.
// First every object element is created and its x:Name registered (so x:Reference can look forward), then each element
// gets its resources, attributes, property elements and content, children before parents, as MAUI's runtime loader does.
using System.Collections;
using System.Collections.Immutable;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Xml.Linq;
using Microsoft.Maui.Controls.Internals;

namespace Microsoft.Maui.Controls.Xaml;

internal sealed class XamlBuilder
{
    private static readonly XNamespace X = XamlTypeCatalog.XamlNamespace;
    private static readonly XName ArgumentsName = X + "Arguments";
    private static readonly XName IgnorableName = XName.Get("Ignorable", XamlTypeCatalog.CompatibilityNamespace);

    private readonly XamlFile _file;
    private readonly XamlScope _scope;
    private readonly Dictionary<XElement, object> _objects = new();
    private readonly HashSet<XElement> _values = new();

    public XamlBuilder(XamlFile file, XamlScope scope)
    {
        _file = file;
        _scope = scope;
    }

    public void BuildRoot(XElement element)
    {
        var type = ResolveElementType(element);
        if (!type.IsInstanceOfType(_file.Root))
        {
            throw Error(element, $"The root element {type.FullName} does not match the object being loaded ({_file.Root.GetType().FullName}).");
        }
        if (element.Element(ArgumentsName) != null)
        {
            throw Error(element, "The root element cannot have x:Arguments.");
        }
        Create(element, ImmutableStack<object>.Empty, _file.Root);
        Apply(element, ImmutableStack<object>.Empty);
    }

    private object BuildTemplateContent(XElement element, ImmutableStack<object> parents)
    {
        var content = Build(element, parents);
        if (content is BindableObject bindable)
        {
            NameScope.SetNameScope(bindable, _scope.NameScope);
        }
        return content;
    }

    private object Build(XElement element, ImmutableStack<object> parents)
    {
        Create(element, parents, null);
        return Apply(element, parents);
    }

    private void Create(XElement element, ImmutableStack<object> parents, object existing)
    {
        if (IsPropertyElement(element))
        {
            throw Error(element, $"The property element {element.Name.LocalName} is not directly inside the element it belongs to.");
        }
        var obj = existing ?? CreateObject(element, parents);
        _objects[element] = obj;
        RegisterName(element, obj);
        if (_values.Contains(element) || IsTemplate(obj))
        {
            return;
        }
        var here = parents.Push(obj);
        foreach (var child in Children(element))
        {
            if (!IsPropertyElement(child))
            {
                Create(child, here, null);
                continue;
            }
            foreach (var value in Children(child))
            {
                Create(value, here, null);
            }
        }
    }

    private object CreateObject(XElement element, ImmutableStack<object> parents)
    {
        var type = ResolveElementType(element);
        var arguments = element.Element(ArgumentsName);
        var text = TextOf(element);
        if (arguments == null && !element.HasElements && (XamlTypeCatalog.IsPrimitive(element.Name) || (text != null && ContentPropertyName(type) == null)))
        {
            _values.Add(element);
            return XamlValueConverter.Convert(text ?? string.Empty, type, null, Context(element, element, parents, null, null));
        }
        if (arguments != null)
        {
            return Construct(element, type, arguments, parents);
        }
        try
        {
            return Activator.CreateInstance(type);
        }
        catch (TargetInvocationException ex) when (ex.InnerException is XamlParseException inner)
        {
            ExceptionDispatchInfo.Throw(inner);
            throw;
        }
        catch (Exception ex) when (ex is not XamlParseException)
        {
            var cause = ex is TargetInvocationException { InnerException: { } inner } ? inner : ex;
            throw Error(element, $"Cannot create {type.FullName}: {cause.Message}", cause);
        }
    }

    private object Construct(XElement element, Type type, XElement arguments, ImmutableStack<object> parents)
    {
        var values = Children(arguments).Select(argument => Build(argument, parents)).ToList();
        foreach (var constructor in type.GetConstructors())
        {
            var parameters = constructor.GetParameters();
            if (parameters.Length != values.Count)
            {
                continue;
            }
            var converted = new object[values.Count];
            var matches = true;
            for (var i = 0; i < values.Count && matches; i++)
            {
                matches = XamlValueConverter.TryConvert(values[i], parameters[i].ParameterType, out converted[i]);
            }
            if (!matches)
            {
                continue;
            }
            try
            {
                return constructor.Invoke(converted);
            }
            catch (TargetInvocationException ex) when (ex.InnerException is XamlParseException inner)
            {
                ExceptionDispatchInfo.Throw(inner);
            }
            catch (TargetInvocationException ex)
            {
                throw Error(element, $"Cannot create {type.FullName}: {ex.InnerException?.Message}", ex.InnerException);
            }
        }
        var types = string.Join(", ", values.Select(v => v?.GetType().Name ?? "null"));
        throw Error(arguments, $"{type.FullName} has no public constructor taking ({types}).");
    }

    private object Apply(XElement element, ImmutableStack<object> parents)
    {
        var obj = _objects[element];
        if (_values.Contains(element))
        {
            return obj;
        }
        var here = parents.Push(obj);
        if (IsTemplate(obj))
        {
            ApplyAttributes(element, obj, here);
            SetUpTemplate((DataTemplate)obj, element, here);
            return obj;
        }
        var children = Children(element).ToList();
        foreach (var resources in children.Where(IsResourcesElement))
        {
            ApplyPropertyElement(obj, resources, here);
        }
        ApplyAttributes(element, obj, here);
        foreach (var propertyElement in children.Where(c => IsPropertyElement(c) && !IsResourcesElement(c)))
        {
            ApplyPropertyElement(obj, propertyElement, here);
        }
        var content = children.Where(c => !IsPropertyElement(c)).ToList();
        var text = TextOf(element);
        if (content.Count > 0 || text != null)
        {
            SetContent(element, obj, content, text, here);
        }
        return obj;
    }

    private void ApplyAttributes(XElement element, object obj, ImmutableStack<object> here)
    {
        foreach (var attribute in element.Attributes().OrderBy(a => a.Name.LocalName is "TargetType" or "Property" ? 0 : 1))
        {
            if (attribute.IsNamespaceDeclaration || IsIgnorable(attribute.Name, element))
            {
                continue;
            }
            if (attribute.Name.Namespace == X)
            {
                CheckDirective(element, attribute);
                continue;
            }
            var ns = attribute.Name.Namespace == XNamespace.None ? element.GetDefaultNamespace() : attribute.Name.Namespace;
            var member = FindMember(attribute, obj.GetType(), ns, attribute.Name.LocalName);
            var context = Context(element, attribute, here, obj, member.TargetProperty);
            object value = attribute.Value;
            if (attribute.Value.StartsWith("{}", StringComparison.Ordinal))
            {
                value = attribute.Value[2..];
            }
            else if (MarkupExpression.IsMarkup(attribute.Value))
            {
                value = Evaluate(Parse(attribute.Value, context), context);
            }
            member.SetValue(obj, value, context);
        }
    }

    private void CheckDirective(XElement element, XAttribute attribute)
    {
        switch (attribute.Name.LocalName)
        {
            case "Name":
            case "Key":
            case "FieldModifier":
            case "ClassModifier":
            case "DataType":
            case "TypeArguments":
                return;
            case "Class" when element.Parent == null:
                return;
            case "Class":
                throw Error(attribute, "x:Class is only allowed on the root element.");
            // x:FactoryMethod reaches this default case and throws here, whereas MAUI's XAML
            // supports it, together with x:Arguments, to build an object through a static method.
            default:
                throw Error(attribute, $"The directive x:{attribute.Name.LocalName} is not supported.");
        }
    }

    private void ApplyPropertyElement(object obj, XElement propertyElement, ImmutableStack<object> here)
    {
        var member = FindMember(propertyElement, obj.GetType(), propertyElement.Name.Namespace, propertyElement.Name.LocalName);
        Assign(obj, member, Children(propertyElement).ToList(), TextOf(propertyElement), propertyElement, here);
    }

    private void SetContent(XElement element, object obj, List<XElement> content, string text, ImmutableStack<object> here)
    {
        var name = ContentPropertyName(obj.GetType());
        if (name != null)
        {
            var member = XamlMember.Find(obj.GetType(), name) ?? throw Error(element, $"The content property {name} of {obj.GetType().FullName} was not found.");
            Assign(obj, member, content, text, element, here);
            return;
        }
        if (text != null)
        {
            throw Error(element, $"{obj.GetType().FullName} has no content property to take the text \"{text}\".");
        }
        foreach (var child in content)
        {
            var context = Context(child, child, here, obj, null);
            Add(obj, Provide(Apply(child, here), context), child, context);
        }
    }

    private void Assign(object obj, XamlMember member, List<XElement> children, string text, XElement element, ImmutableStack<object> here)
    {
        if (children.Count == 0)
        {
            if (text != null)
            {
                member.SetValue(obj, text, Context(element, element, here, obj, member.TargetProperty));
            }
            return;
        }
        if (children.Count == 1 && member.CanSet && (_objects[children[0]] is IMarkupExtension || member.Accepts(_objects[children[0]])))
        {
            var context = Context(children[0], children[0], here, obj, member.TargetProperty);
            member.SetValue(obj, Provide(Apply(children[0], here), context), context);
            return;
        }
        var collection = member.GetValue(obj)
            ?? throw Error(element, $"The property {member.Name} of {obj.GetType().FullName} is not set and cannot take {children.Count} item(s).");
        foreach (var child in children)
        {
            var context = Context(child, child, here, obj, member.TargetProperty);
            Add(collection, Provide(Apply(child, here), context), child, context);
        }
    }

    private static void Add(object collection, object value, XElement child, XamlValueContext context)
    {
        var key = child.Attribute(X + "Key")?.Value;
        try
        {
            if (collection is ResourceDictionary dictionary)
            {
                AddResource(dictionary, key, value, context);
                return;
            }
            var add = collection.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => m.Name == "Add" && m.GetParameters() is { Length: 1 } parameters && Fits(parameters[0].ParameterType, value));
            if (add == null)
            {
                add = collection.GetType().GetInterfaces()
                    .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICollection<>) && Fits(i.GetGenericArguments()[0], value))
                    .Select(i => i.GetMethod(nameof(ICollection<object>.Add)))
                    .FirstOrDefault();
            }
            if (add != null)
            {
                add.Invoke(collection, new[] { value });
            }
            else if (collection is IList list)
            {
                list.Add(value);
            }
            else
            {
                throw context.Error($"Cannot add a {value?.GetType().FullName ?? "null"} to {collection.GetType().FullName}: it has no content property or Add method taking it.");
            }
        }
        catch (TargetInvocationException ex) when (ex.InnerException is XamlParseException inner)
        {
            ExceptionDispatchInfo.Throw(inner);
        }
        catch (Exception ex) when (ex is not XamlParseException)
        {
            var cause = ex is TargetInvocationException { InnerException: { } inner } ? inner : ex;
            throw context.Error($"Cannot add a {value?.GetType().FullName ?? "null"} to {collection.GetType().FullName}: {cause.Message}", cause);
        }
    }

    private static void AddResource(ResourceDictionary dictionary, string key, object value, XamlValueContext context)
    {
        if (key != null)
        {
            if (dictionary.ContainsKey(key))
            {
                throw context.Error($"A resource with the key \"{key}\" is already in this ResourceDictionary.");
            }
            dictionary.Add(key, value);
        }
        else if (value is Style style)
        {
            if (style.TargetType == null)
            {
                throw context.Error("An implicit Style (without x:Key) needs a TargetType.");
            }
            dictionary.Add(style);
        }
        else if (value is ResourceDictionary merged)
        {
            dictionary.MergedDictionaries.Add(merged);
        }
        else
        {
            throw context.Error($"A {value?.GetType().Name ?? "null"} in a ResourceDictionary needs an x:Key.");
        }
    }

    private void SetUpTemplate(DataTemplate template, XElement element, ImmutableStack<object> here)
    {
        var content = Children(element).ToList();
        if (content.FirstOrDefault(IsPropertyElement) is { } propertyElement)
        {
            throw Error(propertyElement, $"{propertyElement.Name.LocalName} is not supported inside a DataTemplate.");
        }
        if (content.Count > 1)
        {
            throw Error(content[1], "A DataTemplate holds a single element.");
        }
        if (content.Count == 0)
        {
            return;
        }
        var file = _file;
        var outer = _scope;
        var root = content[0];
        template.LoadTemplate = () => new XamlBuilder(file, new XamlScope(new NameScope(), outer)).BuildTemplateContent(root, here);
    }

    private object Evaluate(MarkupExpression expression, XamlValueContext context)
    {
        var type = XamlTypeCatalog.ResolveQualified(expression.TypeName, context.Element, true, _file.Assembly)
            ?? throw context.Error($"Markup extension {expression.TypeName} not found.");
        object extension;
        try
        {
            extension = Activator.CreateInstance(type);
        }
        catch (Exception ex)
        {
            throw context.Error($"Cannot create the markup extension {type.FullName}: {ex.Message}", ex);
        }
        foreach (var (name, raw) in expression.Arguments)
        {
            var propertyName = name ?? ContentPropertyName(type) ?? throw context.Error($"{type.Name} takes no positional argument.");
            var property = XamlMember.FindProperty(type, propertyName);
            if (property?.SetMethod?.IsPublic != true)
            {
                throw context.Error($"{type.Name} has no settable property {propertyName}.");
            }
            var propertyContext = context.For(extension, property);
            var value = raw is MarkupExpression nested ? Evaluate(nested, propertyContext) : raw;
            try
            {
                property.SetValue(extension, propertyContext.Convert(value, property.PropertyType, property));
            }
            catch (TargetInvocationException ex)
            {
                throw context.Error($"Cannot set {propertyName} on {type.Name}: {ex.InnerException?.Message}", ex.InnerException);
            }
        }
        return Provide(extension, context);
    }

    private static object Provide(object value, XamlValueContext context)
    {
        if (value is not IMarkupExtension extension)
        {
            return value;
        }
        try
        {
            return extension.ProvideValue(context.ToServiceProvider());
        }
        catch (Exception ex) when (ex is not XamlParseException)
        {
            throw context.Error($"{value.GetType().Name}: {ex.Message}", ex);
        }
    }

    private static MarkupExpression Parse(string text, XamlValueContext context)
    {
        try
        {
            return MarkupExpression.Parse(text);
        }
        catch (FormatException ex)
        {
            throw context.Error(ex.Message, ex);
        }
    }

    private XamlMember FindMember(XObject node, Type targetType, XNamespace ns, string name)
    {
        var dot = name.LastIndexOf('.');
        XamlMember member;
        if (dot < 0)
        {
            member = XamlMember.Find(targetType, name);
        }
        else
        {
            var ownerName = name[..dot];
            var propertyName = name[(dot + 1)..];
            var owner = XamlTypeCatalog.Resolve(ns, ownerName, Array.Empty<Type>(), false, _file.Assembly)
                ?? throw Error(node, $"Type {ownerName} not found in xmlns {ns.NamespaceName}.");
            member = owner.IsAssignableFrom(targetType) ? XamlMember.Find(targetType, propertyName) : XamlMember.FindAttached(owner, propertyName);
        }
        return member ?? throw Error(node, $"No property, BindableProperty, or event found for \"{name}\" on {targetType.FullName}.");
    }

    private void RegisterName(XElement element, object obj)
    {
        var name = element.Attribute(X + "Name")?.Value;
        if (name == null)
        {
            return;
        }
        try
        {
            _scope.NameScope.RegisterName(name, obj);
        }
        catch (ArgumentException ex)
        {
            throw Error(element, $"The x:Name \"{name}\" is used twice in one name scope.", ex);
        }
        if (obj is Element named && named.StyleId == null)
        {
            named.StyleId = name;
        }
    }

    private Type ResolveElementType(XElement element)
    {
        var typeArguments = element.Attribute(X + "TypeArguments")?.Value.Split(',')
            .Select(n => XamlTypeCatalog.ResolveQualified(n.Trim(), element, false, _file.Assembly) ?? throw Error(element, $"Type {n.Trim()} not found."))
            .ToList() ?? new List<Type>();
        return XamlTypeCatalog.Resolve(element.Name.Namespace, element.Name.LocalName, typeArguments, false, _file.Assembly)
            ?? throw Error(element, $"Type {element.Name.LocalName} not found in xmlns {element.Name.NamespaceName}.");
    }

    private XamlValueContext Context(XElement element, XObject lineInfo, ImmutableStack<object> parents, object targetObject, object targetProperty)
    {
        return new XamlValueContext(_file, _scope, element, lineInfo, parents, targetObject, targetProperty);
    }

    private XamlParseException Error(XObject node, string message, Exception innerException = null)
    {
        return _file.Error(node, message, innerException);
    }

    private static IEnumerable<XElement> Children(XElement element)
    {
        return element.Elements().Where(child => !IsIgnorable(child.Name, child) && child.Name != ArgumentsName);
    }

    private static bool IsIgnorable(XName name, XElement scope)
    {
        if (name.NamespaceName == XamlTypeCatalog.CompatibilityNamespace)
        {
            return true;
        }
        if (name.Namespace == XNamespace.None)
        {
            return false;
        }
        for (var current = scope; current != null; current = current.Parent)
        {
            var prefixes = current.Attribute(IgnorableName)?.Value.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (prefixes != null && prefixes.Any(prefix => current.GetNamespaceOfPrefix(prefix) == name.Namespace))
            {
                return true;
            }
        }
        return false;
    }

    private static bool IsPropertyElement(XElement element) => element.Name.LocalName.Contains('.');

    private static bool IsResourcesElement(XElement element) => IsPropertyElement(element) && element.Name.LocalName.EndsWith(".Resources", StringComparison.Ordinal);

    private static bool IsTemplate(object obj) => obj is DataTemplate and not DataTemplateSelector;

    private static bool Fits(Type type, object value) => value == null ? !type.IsValueType : type.IsInstanceOfType(value);

    private static string ContentPropertyName(Type type) => type.GetCustomAttribute<ContentPropertyAttribute>(true)?.Name;

    private static string TextOf(XElement element)
    {
        var text = string.Concat(element.Nodes().OfType<XText>().Select(t => t.Value)).Trim();
        return text.Length == 0 ? null : text;
    }
}
