/*
 * Contract for a select field whose selection is tested three ways against arrays of option texts.
 */
namespace MitaNex.Mobile.Interfaces.Fields;

internal interface ISelectField
{
    bool HasValue { get; }

    bool HasSelectedOption(string[] optionText);
    bool HasAllOptionsSelected(string[] optionText);
    bool HasSameOptionsSelected(string[] optionText);
}
