// Stand-in for MAUI: IXamlTypeResolver, turns a XAML type name ("prefix:Name") into a type.
namespace Microsoft.Maui.Controls.Xaml;

public interface IXamlTypeResolver
{
    Type Resolve(string qualifiedTypeName);
}
