/*
 * Choice in a select field's option list. The copy constructor copies every property, so deep
 * clones get independent options.
 */
namespace MitaNex.Mobile.Models.Domain.Forms;

public class SelectOption
{
    public SelectOption()
    {
    }

    public SelectOption(SelectOption source)
    {
        ID = source.ID;
        ReferenceID = source.ReferenceID;
        Title = source.Title;
        CascadingColumnId = source.CascadingColumnId;
        PdfUrl = source.PdfUrl;
        IsDeprecated = source.IsDeprecated;
    }

    public int ID { get; set; }

    public Guid ReferenceID { get; set; }

    public string Title { get; set; }

    public int? CascadingColumnId { get; set; }

    public string PdfUrl { get; set; }

    public bool IsDeprecated { get; set; }
}
