/*
 * Adds a cascading column id to the inherited database option model.
 */
namespace MitaNex.Mobile.Models.Database.Extensions;

public class GlobalDataFieldOption : Models.Database.GlobalDataFieldOption
{
    public int CascadingColumnId { get; set; }
}
