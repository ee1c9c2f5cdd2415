// Stand-in for MAUI: {x:Null}, a null value.
namespace Microsoft.Maui.Controls.Xaml;

public sealed class NullExtension : IMarkupExtension
{
    public object ProvideValue(IServiceProvider serviceProvider) => null;
}
