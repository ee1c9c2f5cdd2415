/*
 * Contract for showing short or long toast messages, each awaited as a task.
 */
using System.Threading.Tasks;

namespace MitaNex.Mobile.Services.Interfaces;

public interface IToastService
{
    Task ShowShortToastAsync(string message);
    Task ShowLongToastAsync(string message);
}
