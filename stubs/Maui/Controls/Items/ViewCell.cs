// Stand-in for MAUI: ViewCell, a ListView row made of any view.
namespace Microsoft.Maui.Controls;

[ContentProperty(nameof(View))]
public class ViewCell : Cell
{
    private View _view;

    public View View
    {
        get => _view;
        set
        {
            if (ReferenceEquals(_view, value))
            {
                return;
            }
            RemoveLogicalChild(_view);
            _view = value;
            AddLogicalChild(value);
            OnPropertyChanged();
        }
    }

    public override IReadOnlyList<IVisualTreeElement> GetVisualChildren()
    {
        return _view == null ? Array.Empty<IVisualTreeElement>() : new IVisualTreeElement[] { _view };
    }
}
