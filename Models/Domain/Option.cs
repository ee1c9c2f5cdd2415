/*
 * Pairs a reference string with a text string.
 */
namespace MitaNex.Mobile.Models.Domain;

public class Option
{
    public string Ref { get; set; }

    public string Text { get; set; }
}
