/*
 * A ListView subclass with an empty constructor that adds no behaviour.
 */
namespace MitaNex.Mobile.Controls;
public class LinkedAppListView : ListView
{
    public LinkedAppListView()
    {
    }
}
