/*
 * Describes one column by ID, sort position and title.
 */
namespace MitaNex.Mobile.Models.Domain.Forms;

public class CascadingColumn
{
    public int ColumnId { get; set; }

    public int SortOrder { get; set; }

    public string Title { get; set; }
}
