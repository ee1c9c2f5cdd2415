/*
 * sqlite-net row for one document, indexed by document and distributor reference IDs, holding its
 * folder, name, author, validity range, install date and file name. The FileFromSite columns carry
 * optional IDs and references of a data collector, a submission or a one-to-many submission group,
 * plus a grouping flag.
 */
using SQLite;

namespace MitaNex.Mobile.Models.Database;

public class DocumentDistributorDocument
{
    [PrimaryKey]
    public string UniqueKey { get; set; }

    [Indexed]
    public string DocumentReferenceID { get; set; }

    [Indexed]
    public string DocumentDistributorReferenceId { get; set; }

    public string DocumentDistributorFolderReferenceId { get; set; }

    public string Name { get; set; }

    public string Author { get; set; }

    public string Suffix { get; set; }

    /// <summary>
    /// Version is a string here, unlike the int Version of DocumentDistributor.
    /// </summary>
    public string Version { get; set; }

    public DateTime ValidFrom { get; set; }

    public DateTime ValidTo { get; set; }

    public DateTime Created { get; set; }

    public DateTime DocumentInstallDate { get; set; }

    public string FileName { get; set; }

    public bool RequiresUpload { get; set; }

    public int? FileFromSiteDataCollectorId { get; set; }

    public int? FileFromSiteFormSubmissionId { get; set; }

    public string FileFromSiteFormSubmissionReferenceId { get; set; }

    public int? FileFromSiteOneToManySubmissionGroupId { get; set; }

    public string FileFromSiteOneToManySubmissionGroupReferenceId { get; set; }

    public bool FileFromSiteIsGrouped { get; set; }
}
