/*
 * A named, sortable folder within a document distributor; its nullable parent folder reference
 * lets folders nest inside one another.
 */
namespace MitaNex.Mobile.Models.API.ResponseModel;

public class DocumentDistributorFolderModel : BaseResponseModel
{
    public Guid DocumentDistributorFolderReferenceId { get; set; }

    public Guid? ParentFolderReferenceId { get; set; }

    public Guid DocumentDistributorReferenceId { get; set; }

    public string Name { get; set; }

    public int SortOrder { get; set; }
}
