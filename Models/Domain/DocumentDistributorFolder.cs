/*
 * Folder entry in a distributor list, flagged when it is the root folder.
 */
namespace MitaNex.Mobile.Models.Domain;

public class DocumentDistributorFolder : DocumentDistributorItem
{
    public bool IsRootFolder { get; set; }
}
