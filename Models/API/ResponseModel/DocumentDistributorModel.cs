/*
 * A versioned document distributor with both an int ID and a Guid reference, plus an
 * auto-read-on-first-install flag and its optional date.
 */
namespace MitaNex.Mobile.Models.API.ResponseModel;

public class DocumentDistributorModel : BaseResponseModel
{
    public int DocumentDistributorId { get; set; }

    public Guid DocumentDistributorReferenceId { get; set; }

    public string Name { get; set; }

    public int Version { get; set; }

    public bool AutoReadFirstInstall { get; set; }

    public DateTime? AutoReadFirstInstallDate { get; set; }
}
