/*
 * Defines what a page supplies for a secondary menu: primary item text, row height, master-detail
 * role, toolbar items built with update and tear-down handlers, and item removal.
 */
using System.Collections.Generic;
using Microsoft.Maui.Controls;

namespace MitaNex.Mobile.Interfaces
{
    public interface ISecondaryMenuSupport
    {
        string PrimaryItemText { get; }
        float RowHeight { get; }
        bool IsMasterInMasterDetailPage { get; }
        IList<ToolbarItem> GetToolbarItems(System.EventHandler toolbarItemsUpdated, System.EventHandler initiateTearDown);
        void RemoveToolbarItem(ToolbarItem toolbarItem);
    }
}
