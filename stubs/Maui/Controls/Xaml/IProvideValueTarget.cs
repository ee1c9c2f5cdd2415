// Stand-in for MAUI: IProvideValueTarget, the object and property a markup extension provides a value for.
namespace Microsoft.Maui.Controls.Xaml;

public interface IProvideValueTarget
{
    object TargetObject { get; }

    object TargetProperty { get; }
}
