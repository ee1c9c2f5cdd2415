/*
 * A distributed document with its distributor and folder, authorship, version string, validity
 * window and keywords. It also has optional links back to the form submission, or the one-to-many
 * group, it came from. FolderDocument derives from it without adding members.
 */
namespace MitaNex.Mobile.Models.API.ResponseModel;

public class ValidDateRangeDocumentModel : BaseResponseModel
{
    public Guid DocumentReferenceId { get; set; }

    public Guid DocumentDistributorReferenceId { get; set; }

    public Guid DocumentDistributorFolderReferenceId { get; set; }

    public string Name { get; set; }

    public string Author { get; set; }

    public string Suffix { get; set; }

    public string Version { get; set; }

    /// <summary>
    /// ValidFrom and ValidTo are non-nullable, so both always hold a value and an unset one reads
    /// as DateTime.MinValue.
    /// </summary>
    public DateTime ValidFrom { get; set; }

    public DateTime ValidTo { get; set; }

    public DateTime Created { get; set; }

    /// <summary>
    /// Because this is a reference type, it can be null as well as empty.
    /// </summary>
    public List<string> Keywords { get; set; }

    public int? FileFromSiteFormId { get; set; }

    public int? FileFromSiteFormSubmissionId { get; set; }

    public Guid? FileFromSiteFormSubmissionReferenceId { get; set; }

    public int? FileFromSiteOneToManySubmissionGroupId { get; set; }

    public Guid? FileFromSiteOneToManySubmissionGroupReferenceId { get; set; }

    public bool FileFromSiteIsGrouped { get; set; }
}
