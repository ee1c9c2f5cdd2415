// Stand-in for MAUI's XAML source generator: the errors it reports.
using Microsoft.CodeAnalysis;

namespace MitaNex.XamlGenerator;

/// <summary>
/// Error descriptors, all enabled by default in one category. Each message format takes the
/// arguments its placeholders show.
/// </summary>
internal static class XamlDiagnostics
{
    private const string Category = "XamlGenerator";

    public static readonly DiagnosticDescriptor InvalidXaml = new(
        "MXG0001", "Invalid XAML", "{0}", Category, DiagnosticSeverity.Error, true);

    public static readonly DiagnosticDescriptor UnresolvedType = new(
        "MXG0002", "XAML type not found", "Type '{0}' not found for xmlns '{1}'", Category, DiagnosticSeverity.Error, true);

    public static readonly DiagnosticDescriptor InvalidName = new(
        "MXG0003", "Invalid x:Name", "{0}", Category, DiagnosticSeverity.Error, true);

    public static readonly DiagnosticDescriptor DuplicateClass = new(
        "MXG0004", "x:Class generated twice", "x:Class '{0}' is also declared by '{1}'", Category, DiagnosticSeverity.Error, true);
}
