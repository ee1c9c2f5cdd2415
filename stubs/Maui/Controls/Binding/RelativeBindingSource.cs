// Stand-in for MAUI: RelativeBindingSource, a binding source found from the target (itself or an ancestor).
namespace Microsoft.Maui.Controls;

/// <summary>
/// BindingExpression walks parents for every mode but Self, so TemplatedParent here acts as an
/// ancestor search.
/// </summary>
public enum RelativeBindingSourceMode
{
    TemplatedParent,
    Self,
    FindAncestor,
    FindAncestorBindingContext,
}

public sealed class RelativeBindingSource
{
    public RelativeBindingSource()
    {
    }

    public RelativeBindingSource(RelativeBindingSourceMode mode, Type ancestorType = null, int ancestorLevel = 1)
    {
        Mode = mode;
        AncestorType = ancestorType;
        AncestorLevel = ancestorLevel;
    }

    public static RelativeBindingSource Self { get; } = new(RelativeBindingSourceMode.Self);

    public RelativeBindingSourceMode Mode { get; set; } = RelativeBindingSourceMode.FindAncestor;

    public Type AncestorType { get; set; }

    public int AncestorLevel { get; set; } = 1;
}
