using MitaNex.Mobile.Enums;
using MitaNex.Mobile.Models.Domain;

namespace MitaNex.Mobile.Controls;

/// <summary>
/// Returns the appropriate DataTemplate for menu screen collection view. The calling page MUST set the VisibleItemTemplate and HiddenItemTemplate objects before Render() is called.
/// </summary>
public class AppListItemDataTemplateSelector : DataTemplateSelector
{
    public DataTemplate VisibleItemTemplate { get; set; }
    public DataTemplate HiddenItemTemplate { get; set; }
    public DataTemplate InboxItemTemplate { get; set; }

    protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
    {
        // item must be an AppListItem; anything else becomes null here and the AppType read below
        // throws.
        var list = item as AppListItem;

        // Inbox is checked first, so inbox items get InboxItemTemplate whatever their IsVisible
        // value.
        if (list.AppType == AppType.Inbox)
        {
            return InboxItemTemplate;
        }
        return list.IsVisible ? VisibleItemTemplate : HiddenItemTemplate;
    }
}
