/*
 * Adds no members to OptionData; it gives the same list another type name.
 */
namespace MitaNex.Mobile.Models.Domain;

public class Options : OptionData
{
}
