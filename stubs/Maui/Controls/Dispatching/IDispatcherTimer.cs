// Stand-in for MAUI: IDispatcherTimer, a timer whose ticks run on the main thread.
namespace Microsoft.Maui.Dispatching;

public interface IDispatcherTimer
{
    TimeSpan Interval { get; set; }

    bool IsRepeating { get; set; }

    bool IsRunning { get; }

    event EventHandler Tick;

    void Start();

    void Stop();
}
