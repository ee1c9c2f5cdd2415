// Stand-in for MAUI: finds the CLR type a XAML element or type name stands for: x: primitives, URIs mapped by
// [assembly: XmlnsDefinition], clr-namespace:NS[;assembly=A] and using:NS. A type not in the named assembly is searched
// for in every loaded assembly (the stand-ins live in other assemblies than the vendors' packages).
using System.Reflection;
using System.Xml.Linq;

namespace Microsoft.Maui.Controls.Xaml;

/// <summary>
/// Resolve returns x: primitives directly. For any other name, it tries each candidate name against
/// every CLR namespace that the XML namespace maps to: Name and NameExtension in the order asked
/// for, or Name`n for a generic. Namespace mappings and found types, misses included, are cached
/// under a lock. These caches are dropped when the number of loaded assemblies changes or when a
/// clr-namespace assembly is loaded. The XAML assembly's non-framework references are loaded once
/// per assembly, so their XmlnsDefinition attributes can be seen.
/// </summary>
internal static class XamlTypeCatalog
{
    public const string XamlNamespace = "http://schemas.microsoft.com/winfx/2009/xaml";

    public const string CompatibilityNamespace = "http://schemas.openxmlformats.org/markup-compatibility/2006";

    private static readonly Dictionary<string, Type> _primitives = new()
    {
        ["Object"] = typeof(object),
        ["Boolean"] = typeof(bool),
        ["Byte"] = typeof(byte),
        ["Int16"] = typeof(short),
        ["Int32"] = typeof(int),
        ["Int64"] = typeof(long),
        ["Single"] = typeof(float),
        ["Double"] = typeof(double),
        ["Decimal"] = typeof(decimal),
        ["Char"] = typeof(char),
        ["String"] = typeof(string),
        ["TimeSpan"] = typeof(TimeSpan),
        ["DateTime"] = typeof(DateTime),
        ["Uri"] = typeof(Uri),
    };

    private static readonly object _lock = new();
    private static readonly Dictionary<string, Type> _types = new();
    private static readonly Dictionary<string, List<(string Namespace, string Assembly)>> _xmlns = new();
    private static readonly HashSet<Assembly> _expanded = new();
    private static Assembly[] _assemblies = Array.Empty<Assembly>();

    public static bool IsPrimitive(XName name) => name.NamespaceName == XamlNamespace && _primitives.ContainsKey(name.LocalName);

    public static Type Resolve(XNamespace ns, string name, IReadOnlyList<Type> typeArguments, bool extensionFirst, Assembly xamlAssembly)
    {
        var uri = ns.NamespaceName;
        if (uri == XamlNamespace && typeArguments.Count == 0 && _primitives.TryGetValue(name, out var primitive))
        {
            return primitive;
        }
        // With extensionFirst, the name Binding tries BindingExtension before Binding.
        string[] names = typeArguments.Count > 0
            ? new[] { $"{name}`{typeArguments.Count}" }
            : extensionFirst ? new[] { name + "Extension", name } : new[] { name, name + "Extension" };
        lock (_lock)
        {
            Refresh(xamlAssembly);
            var targets = Targets(uri);
            foreach (var candidate in names)
            {
                foreach (var target in targets)
                {
                    var type = FindType(target.Namespace, target.Assembly ?? xamlAssembly.GetName().Name, candidate);
                    if (type != null)
                    {
                        return typeArguments.Count > 0 ? type.MakeGenericType(typeArguments.ToArray()) : type;
                    }
                }
            }
        }
        return null;
    }

    public static Type ResolveQualified(string qualifiedName, XElement scope, bool extensionFirst, Assembly xamlAssembly)
    {
        var colon = qualifiedName.IndexOf(':');
        var prefix = colon < 0 ? null : qualifiedName[..colon];
        var name = colon < 0 ? qualifiedName : qualifiedName[(colon + 1)..];
        var ns = prefix == null ? scope.GetDefaultNamespace() : scope.GetNamespaceOfPrefix(prefix);
        return ns == null ? null : Resolve(ns, name, Array.Empty<Type>(), extensionFirst, xamlAssembly);
    }

    private static void Refresh(Assembly xamlAssembly)
    {
        if (_expanded.Add(xamlAssembly))
        {
            LoadReferences(xamlAssembly);
        }
        var loaded = AppDomain.CurrentDomain.GetAssemblies();
        if (loaded.Length != _assemblies.Length)
        {
            _assemblies = loaded;
            _types.Clear();
            _xmlns.Clear();
        }
    }

    private static void LoadReferences(Assembly assembly)
    {
        foreach (var reference in assembly.GetReferencedAssemblies())
        {
            if (IsFramework(reference.Name))
            {
                continue;
            }
            try
            {
                var loaded = Assembly.Load(reference);
                if (_expanded.Add(loaded))
                {
                    LoadReferences(loaded);
                }
            }
            catch (Exception ex) when (ex is FileNotFoundException or FileLoadException or BadImageFormatException)
            {
            }
        }
    }

    private static bool IsFramework(string name)
    {
        return name.StartsWith("System", StringComparison.Ordinal) || name.StartsWith("Microsoft.Win32", StringComparison.Ordinal)
            || name is "netstandard" or "mscorlib" or "Microsoft.CSharp" or "Microsoft.VisualBasic" or "WindowsBase";
    }

    private static void TryLoad(string assemblyName)
    {
        if (_assemblies.Any(a => a.GetName().Name == assemblyName))
        {
            return;
        }
        try
        {
            Assembly.Load(new AssemblyName(assemblyName));
        }
        catch (Exception ex) when (ex is FileNotFoundException or FileLoadException or BadImageFormatException)
        {
            return;
        }
        _assemblies = AppDomain.CurrentDomain.GetAssemblies();
        _types.Clear();
        _xmlns.Clear();
    }

    private static List<(string Namespace, string Assembly)> Targets(string uri)
    {
        if (_xmlns.TryGetValue(uri, out var targets))
        {
            return targets;
        }
        targets = new List<(string, string)>();
        if (uri.StartsWith("clr-namespace:", StringComparison.Ordinal))
        {
            var parts = uri["clr-namespace:".Length..].Split(';');
            var assembly = parts.Skip(1).Select(p => p.Trim()).FirstOrDefault(p => p.StartsWith("assembly=", StringComparison.Ordinal))?["assembly=".Length..];
            if (assembly != null)
            {
                TryLoad(assembly);
            }
            targets.Add((parts[0].Trim(), assembly));
        }
        else if (uri.StartsWith("using:", StringComparison.Ordinal))
        {
            targets.Add((uri["using:".Length..].Trim(), null));
        }
        else if (uri.Length > 0)
        {
            foreach (var assembly in _assemblies)
            {
                foreach (var definition in Definitions(assembly))
                {
                    if (definition.XmlNamespace == uri)
                    {
                        targets.Add((definition.Target, definition.AssemblyName ?? assembly.GetName().Name));
                    }
                }
            }
        }
        _xmlns[uri] = targets;
        return targets;
    }

    private static IEnumerable<XmlnsDefinitionAttribute> Definitions(Assembly assembly)
    {
        try
        {
            return assembly.GetCustomAttributes<XmlnsDefinitionAttribute>().ToList();
        }
        catch (Exception ex) when (ex is TypeLoadException or FileNotFoundException or FileLoadException or BadImageFormatException)
        {
            return Array.Empty<XmlnsDefinitionAttribute>();
        }
    }

    private static Type FindType(string clrNamespace, string assemblyName, string name)
    {
        var fullName = clrNamespace + "." + name;
        var key = assemblyName + "|" + fullName;
        if (_types.TryGetValue(key, out var cached))
        {
            return cached;
        }
        var type = _assemblies.FirstOrDefault(a => a.GetName().Name == assemblyName)?.GetType(fullName, false);
        if (type == null)
        {
            foreach (var assembly in _assemblies)
            {
                type = assembly.GetType(fullName, false);
                if (type != null)
                {
                    break;
                }
            }
        }
        _types[key] = type;
        return type;
    }
}
