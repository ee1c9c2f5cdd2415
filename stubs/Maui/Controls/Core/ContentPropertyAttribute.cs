// Stand-in for MAUI: names the property that XAML element content goes to.
namespace Microsoft.Maui.Controls;

[AttributeUsage(AttributeTargets.Class, Inherited = true)]
public sealed class ContentPropertyAttribute : Attribute
{
    public ContentPropertyAttribute(string name)
    {
        Name = name;
    }

    public string Name { get; }
}
