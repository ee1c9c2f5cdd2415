// Stand-in for MAUI: IDispatcher, runs work on the main thread.
namespace Microsoft.Maui.Dispatching;

public interface IDispatcher
{
    bool IsDispatchRequired { get; }

    bool Dispatch(Action action);

    bool DispatchDelayed(TimeSpan delay, Action action);

    IDispatcherTimer CreateTimer();
}
