/*
 * Contract for counting sync tasks and reporting progress to a view model as a double.
 */
namespace MitaNex.Mobile.Interfaces;

internal interface ISyncProgressTracker
{
    void SetViewModelCallBack(Action<double> viewModelCallBack);
    void IncrementTaskCount(double totalNumberOfTasks);
    void DecrementTaskCount();
    void Reset();
}
