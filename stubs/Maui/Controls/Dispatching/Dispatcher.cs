// Stand-in for MAUI: the main-thread dispatcher, built on the headless main looper.
using Microsoft.Maui.ApplicationModel;

namespace Microsoft.Maui.Dispatching;

public sealed class Dispatcher : IDispatcher
{
    private Dispatcher()
    {
    }

    internal static Dispatcher Main { get; } = new();

    /// <summary>
    /// With no headless main thread attached, any thread passes for main here, even in
    /// GetForCurrentThread; in MAUI other threads need dispatch, and looperless ones get null.
    /// </summary>
    public bool IsDispatchRequired => HeadlessMainThread.IsAttached && !HeadlessMainThread.IsMainThread;

    public static IDispatcher GetForCurrentThread() => !HeadlessMainThread.IsAttached || HeadlessMainThread.IsMainThread ? Main : null;

    public bool Dispatch(Action action)
    {
        HeadlessMainThread.Post(action);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        var timer = new HeadlessTimer(action) { Interval = delay, IsRepeating = false };
        timer.Start();
        return true;
    }

    public IDispatcherTimer CreateTimer() => new DispatcherTimer();

    private sealed class DispatcherTimer : IDispatcherTimer
    {
        private readonly HeadlessTimer _timer;

        public DispatcherTimer()
        {
            _timer = new HeadlessTimer(() => Tick?.Invoke(this, EventArgs.Empty));
        }

        public event EventHandler Tick;

        public TimeSpan Interval
        {
            get => _timer.Interval;
            set => _timer.Interval = value;
        }

        public bool IsRepeating
        {
            get => _timer.IsRepeating;
            set => _timer.IsRepeating = value;
        }

        public bool IsRunning => _timer.IsRunning;

        public void Start()
        {
            if (!_timer.IsRunning)
            {
                _timer.Start();
            }
        }

        public void Stop() => _timer.Stop();
    }
}
