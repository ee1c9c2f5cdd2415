// Stand-in for MAUI: the common settings of a binding.
namespace Microsoft.Maui.Controls;

public abstract class BindingBase
{
    public BindingMode Mode { get; set; }

    public string StringFormat { get; set; }

    public object FallbackValue { get; set; }

    public object TargetNullValue { get; set; }
}
