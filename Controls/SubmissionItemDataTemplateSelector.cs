/*
 * Picks a row template for a submission item from its SyncStatus.
 */
using MitaNex.Mobile.Enums;
using MitaNex.Mobile.Models.Domain;

namespace MitaNex.Mobile.Controls;
public class SubmissionItemDataTemplateSelector : DataTemplateSelector
{
    public DataTemplate ForwardedTemplate { get; set; }
    public DataTemplate SyncedTemplate { get; set; }
    public DataTemplate DeletedTemplate { get; set; }
    public DataTemplate NotCompletedTemplate { get; set; }
    public DataTemplate PendingSyncTemplate { get; set; }

    /// <summary>
    /// The item must be a non-null DataCollectorSubmissionItem, since SyncStatus is read from the
    /// cast result without a check.
    /// </summary>
    protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
    {
        var syncItem = (item as DataCollectorSubmissionItem);

        switch (syncItem.SyncStatus)
        {
            // All four inbound and outbound states share ForwardedTemplate, whether or not they
            // are submitted.
            case SynchronisationStatus.Outbound_Submitted:
            case SynchronisationStatus.Inbound_Submitted:
            case SynchronisationStatus.Outbound:
            case SynchronisationStatus.Inbound:
                return ForwardedTemplate;
            case SynchronisationStatus.Synced:
                return SyncedTemplate;
            case SynchronisationStatus.Deleted:
                return DeletedTemplate;
            case SynchronisationStatus.NotCompleted:
                return NotCompletedTemplate;
            // Any other status, including PendingSync, uses PendingSyncTemplate.
            default:
                return PendingSyncTemplate;
        }
    }
}
