// Stand-in for MAUI's XAML source generator: finds the CLR type of a XAML element in the compilation.
using Microsoft.CodeAnalysis;

namespace MitaNex.XamlGenerator;

internal sealed class XamlTypeResolver
{
    private const string XmlnsDefinitionAttributeName = "Microsoft.Maui.Controls.XmlnsDefinitionAttribute";

    private static readonly Dictionary<string, string> _xamlPrimitives = new()
    {
        ["Object"] = "System.Object",
        ["Boolean"] = "System.Boolean",
        ["Char"] = "System.Char",
        ["String"] = "System.String",
        ["Decimal"] = "System.Decimal",
        ["Single"] = "System.Single",
        ["Double"] = "System.Double",
        ["Byte"] = "System.Byte",
        ["SByte"] = "System.SByte",
        ["Int16"] = "System.Int16",
        ["Int32"] = "System.Int32",
        ["Int64"] = "System.Int64",
        ["UInt16"] = "System.UInt16",
        ["UInt32"] = "System.UInt32",
        ["UInt64"] = "System.UInt64",
        ["TimeSpan"] = "System.TimeSpan",
        ["Uri"] = "System.Uri",
    };

    private readonly Compilation _compilation;
    private readonly Dictionary<string, IAssemblySymbol> _assemblies = new();
    private readonly Dictionary<string, List<(string ClrNamespace, string Assembly)>> _xmlnsDefinitions = new();

    public XamlTypeResolver(Compilation compilation)
    {
        _compilation = compilation;
        AddAssembly(compilation.Assembly);
        foreach (var assembly in compilation.SourceModule.ReferencedAssemblySymbols)
        {
            AddAssembly(assembly);
        }
    }

    public INamedTypeSymbol Resolve(XamlTypeReference reference, Action<XamlTypeReference> reportUnresolved)
    {
        var typeArguments = new List<ITypeSymbol>();
        foreach (var argument in reference.TypeArguments)
        {
            var resolved = Resolve(argument, reportUnresolved);
            if (resolved == null)
            {
                return null;
            }

            typeArguments.Add(resolved);
        }

        var type = Find(reference.NamespaceUri, reference.Name, typeArguments.Count);
        if (type == null)
        {
            reportUnresolved(reference);
            return null;
        }

        return typeArguments.Count == 0 ? type : type.Construct(typeArguments.ToArray());
    }

    private void AddAssembly(IAssemblySymbol assembly)
    {
        _assemblies[assembly.Identity.Name] = assembly;
        foreach (var attribute in assembly.GetAttributes())
        {
            if (attribute.AttributeClass?.ToDisplayString() != XmlnsDefinitionAttributeName
                || attribute.ConstructorArguments.Length < 2
                || attribute.ConstructorArguments[0].Value is not string uri
                || attribute.ConstructorArguments[1].Value is not string clrNamespace)
            {
                continue;
            }

            var assemblyName = assembly.Identity.Name;
            foreach (var named in attribute.NamedArguments)
            {
                if (named.Key == "AssemblyName" && named.Value.Value is string name)
                {
                    assemblyName = name;
                }
            }

            if (!_xmlnsDefinitions.TryGetValue(uri, out var list))
            {
                list = new List<(string, string)>();
                _xmlnsDefinitions[uri] = list;
            }

            list.Add((clrNamespace, assemblyName));
        }
    }

    private INamedTypeSymbol Find(string namespaceUri, string name, int arity)
    {
        var metadataSuffix = arity == 0 ? string.Empty : "`" + arity;
        if (namespaceUri == XamlFile.XamlNamespace)
        {
            return arity == 0 && _xamlPrimitives.TryGetValue(name, out var primitive)
                ? _compilation.GetTypeByMetadataName(primitive)
                : null;
        }

        foreach (var (clrNamespace, assembly) in GetClrNamespaces(namespaceUri))
        {
            var prefix = string.IsNullOrEmpty(clrNamespace) ? string.Empty : clrNamespace + ".";
            var type = Find(prefix + name + metadataSuffix, assembly)
                ?? Find(prefix + name + "Extension" + metadataSuffix, assembly);
            if (type != null)
            {
                return type;
            }
        }

        return null;
    }

    private INamedTypeSymbol Find(string metadataName, string assemblyName)
    {
        if (assemblyName != null && _assemblies.TryGetValue(assemblyName, out var assembly))
        {
            var type = assembly.GetTypeByMetadataName(metadataName);
            if (type != null)
            {
                return type;
            }
        }

        return _compilation.GetTypeByMetadataName(metadataName)
            ?? _compilation.GetTypesByMetadataName(metadataName).FirstOrDefault();
    }

    private IEnumerable<(string ClrNamespace, string Assembly)> GetClrNamespaces(string namespaceUri)
    {
        if (TryParseClrNamespace(namespaceUri, out var clrNamespace, out var assembly))
        {
            return new[] { (clrNamespace, assembly) };
        }

        return _xmlnsDefinitions.TryGetValue(namespaceUri, out var list)
            ? list
            : Enumerable.Empty<(string, string)>();
    }

    private static bool TryParseClrNamespace(string namespaceUri, out string clrNamespace, out string assembly)
    {
        clrNamespace = null;
        assembly = null;
        if (namespaceUri.StartsWith("using:", StringComparison.Ordinal))
        {
            clrNamespace = namespaceUri.Substring("using:".Length).Trim();
            return true;
        }

        if (!namespaceUri.StartsWith("clr-namespace:", StringComparison.Ordinal))
        {
            return false;
        }

        foreach (var part in namespaceUri.Substring("clr-namespace:".Length).Split(';'))
        {
            var trimmed = part.Trim();
            if (trimmed.StartsWith("assembly=", StringComparison.Ordinal))
            {
                assembly = trimmed.Substring("assembly=".Length).Trim();
            }
            else if (clrNamespace == null)
            {
                clrNamespace = trimmed;
            }
        }

        return true;
    }
}
