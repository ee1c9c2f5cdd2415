namespace MitaNex.Mobile.Models.API.RequestModel;

/// <summary>
/// Selects documents by distributor ID and by document reference ID held as text.
/// </summary>
public class DocumentFilter
{
    public int DocumentDistributorID { get; set; }

    public string DocumentReferenceID { get; set; }
}
