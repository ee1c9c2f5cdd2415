// Stand-in for MAUI: IRootObjectProvider, the object the XAML file describes (the x:Class instance).
namespace Microsoft.Maui.Controls.Xaml;

public interface IRootObjectProvider
{
    object RootObject { get; }
}
