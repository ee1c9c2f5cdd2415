// Stand-in for Syncfusion.Maui.DataSource: DataSource, the items a list view shows, in the order it shows them.
namespace Syncfusion.Maui.DataSource;

public class DataSource
{
    private readonly Func<IReadOnlyList<object>> _items;

    internal DataSource(Func<IReadOnlyList<object>> items)
    {
        _items = items;
    }

    public IReadOnlyList<object> Items => _items();
}
