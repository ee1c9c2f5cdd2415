// Stand-in for MAUI: {RelativeSource Self} or {RelativeSource AncestorType={x:Type T}, AncestorLevel=n}, a binding source found from the target.
namespace Microsoft.Maui.Controls.Xaml;

/// <summary>
/// With no Mode set, an AncestorType deriving from Element gives FindAncestor and any other type
/// gives FindAncestorBindingContext; with neither set, it throws.
/// </summary>
[ContentProperty(nameof(Mode))]
public sealed class RelativeSourceExtension : IMarkupExtension<RelativeBindingSource>
{
    private RelativeBindingSourceMode _mode;
    private bool _modeSet;

    public RelativeBindingSourceMode Mode
    {
        get => _mode;
        set
        {
            _mode = value;
            _modeSet = true;
        }
    }

    public Type AncestorType { get; set; }

    public int AncestorLevel { get; set; } = 1;

    public RelativeBindingSource ProvideValue(IServiceProvider serviceProvider)
    {
        if (!_modeSet && AncestorType == null)
        {
            throw new InvalidOperationException("RelativeSource needs a Mode or an AncestorType.");
        }
        var mode = _modeSet ? _mode
            : typeof(Element).IsAssignableFrom(AncestorType) ? RelativeBindingSourceMode.FindAncestor : RelativeBindingSourceMode.FindAncestorBindingContext;
        return mode == RelativeBindingSourceMode.Self ? RelativeBindingSource.Self : new RelativeBindingSource(mode, AncestorType, AncestorLevel);
    }

    object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
}
