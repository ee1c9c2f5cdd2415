/*
 * Wraps a list of Option entries, which is null until set.
 */
namespace MitaNex.Mobile.Models.Domain;

public class OptionData
{
    public List<Option> OptionList { get; set; }
}
