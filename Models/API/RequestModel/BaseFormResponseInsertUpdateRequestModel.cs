/*
 * Holds the fields common to every form response request: which field, which repeated section
 * instance, and when the client updated it.
 */
namespace MitaNex.Mobile.Models.API.RequestModel;

public abstract class BaseFormResponseInsertUpdateRequestModel
{
    public Guid FieldReferenceId { get; set; }

    public Guid? SectionInstanceId { get; set; }

    public DateTime ClientUpdatedTimeStamp { get; set; }

    public string TimeZone { get; set; }
}
