namespace MitaNex.Mobile.Models.API.RequestModel;

/// <summary>
/// Describes one instance of a repeated section: its section, its instance ID and its position
/// index.
/// </summary>
public class RepeatedSectionInsertUpdateRequestModel
{
    public Guid SectionReferenceId { get; set; }

    public Guid SectionInstanceId { get; set; }

    public int RepeatedSectionIndex { get; set; }
}
