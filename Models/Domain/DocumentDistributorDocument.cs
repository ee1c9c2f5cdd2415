/*
 * Document entry in a distributor list, adding app details, read time, validity end, favourite
 * flag and FileFromSite IDs to the shared item base.
 */
namespace MitaNex.Mobile.Models.Domain;

public class DocumentDistributorDocument : DocumentDistributorItem
{
    public int AppID { get; set; }

    public string AppName { get; set; }

    public string AppReference { get; set; }

    public DateTime? ReadDateTime { get; set; }

    public DateTime ValidTo { get; set; }

    public bool IsFavourite { get; set; }

    public bool ShowUnderFolder { get; set; }

    public int? FileFromSiteDataCollectorId { get; set; }

    public int? FileFromSiteFormSubmissionId { get; set; }

    public int? FileFromSiteOneToManySubmissionGroupId { get; set; }

    public bool FileFromSiteIsGrouped { get; set; }

    public bool FileFromSiteSubmissionIsDownloaded { get; set; }

    /// <summary>
    /// True only with a data collector ID, a submission or group ID, and the grouped flag off; e.g.
    /// collector 5 with submission 12 ungrouped gives true, the same with grouping set gives false.
    /// </summary>
    public bool CanDownloadFileFromSiteSubmission =>
        FileFromSiteDataCollectorId.HasValue
        && (FileFromSiteFormSubmissionId.HasValue || FileFromSiteOneToManySubmissionGroupId.HasValue)
        && !FileFromSiteIsGrouped;
}
