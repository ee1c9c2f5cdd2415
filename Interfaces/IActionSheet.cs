/*
 * Abstracts showing an action sheet over a given page, with an asynchronous string result.
 */
namespace MitaNex.Mobile.Interfaces;

public interface IActionSheet
{
    public Task<string> UseActionSheet(Page p, string title, string message, string cancel, params string[] buttons);
}
