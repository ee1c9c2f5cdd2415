// Stand-in for MAUI: the Android main looper. One thread is the app's "main thread": the host (or a test)
// attaches to it and runs its queue. Work posted from any thread, awaited continuations of main-thread code
// (through the SynchronizationContext) and dispatcher timers all run there, one at a time.
using System.Diagnostics;
using System.Net.Http;

namespace Microsoft.Maui.ApplicationModel;

public static class HeadlessMainThread
{
    private static readonly object _lock = new();
    private static readonly Queue<Action> _queue = new();
    private static readonly List<HeadlessTimer> _timers = new();
    private static readonly AutoResetEvent _signal = new(false);
    private static int _mainThreadId = -1;
    private static int _requestsInFlight;

    static HeadlessMainThread()
    {
        // what the app is still loading from the network keeps the device busy
        DiagnosticListener.AllListeners.Subscribe(new HttpRequestObserver());
    }

    /// <summary>Exceptions that escaped a work item (in MAUI they would crash the app).</summary>
    public static List<Exception> UnhandledExceptions { get; } = new();

    public static bool IsAttached => _mainThreadId != -1;

    public static bool IsMainThread => Environment.CurrentManagedThreadId == _mainThreadId;

    /// <summary>Makes the calling thread the main thread, with a SynchronizationContext that posts to the queue.</summary>
    public static void Attach()
    {
        _mainThreadId = Environment.CurrentManagedThreadId;
        SynchronizationContext.SetSynchronizationContext(new MainThreadSynchronizationContext());
    }

    /// <summary>Drops queued work and timers (a new app run in the same process).</summary>
    public static void Reset()
    {
        lock (_lock)
        {
            _queue.Clear();
            _timers.Clear();
            UnhandledExceptions.Clear();
        }
    }

    public static void Post(Action action)
    {
        lock (_lock)
        {
            _queue.Enqueue(action);
        }
        _signal.Set();
    }

    internal static void AddTimer(HeadlessTimer timer)
    {
        lock (_lock)
        {
            if (!_timers.Contains(timer))
            {
                _timers.Add(timer);
            }
        }
        _signal.Set();
    }

    internal static void RemoveTimer(HeadlessTimer timer)
    {
        lock (_lock)
        {
            _timers.Remove(timer);
        }
    }

    /// <summary>Runs the queued work and the timers that are due. Returns whether anything ran.</summary>
    public static bool RunPending()
    {
        var ran = false;
        while (true)
        {
            Action next = null;
            lock (_lock)
            {
                if (_queue.Count > 0)
                {
                    next = _queue.Dequeue();
                }
                else
                {
                    var now = Stopwatch.GetTimestamp();
                    var due = _timers.Where(t => t.DueTimestamp <= now).OrderBy(t => t.DueTimestamp).FirstOrDefault();
                    if (due != null)
                    {
                        if (due.IsRepeating)
                        {
                            due.Reschedule();
                        }
                        else
                        {
                            _timers.Remove(due);
                            due.IsRunning = false;
                        }
                        next = due.Fire;
                    }
                }
            }

            if (next == null)
            {
                return ran;
            }

            ran = true;
            Execute(next);
        }
    }

    /// <summary>Runs the main thread until nothing has run for <paramref name="quietMs"/> (or <paramref name="maxMs"/> passed).</summary>
    public static void RunUntilIdle(int quietMs = 200, int maxMs = 60000)
    {
        var total = Stopwatch.StartNew();
        var quiet = Stopwatch.StartNew();
        while (total.ElapsedMilliseconds < maxMs)
        {
            if (RunPending() || Volatile.Read(ref _requestsInFlight) > 0)
            {
                quiet.Restart();
                if (Volatile.Read(ref _requestsInFlight) > 0)
                {
                    _signal.WaitOne(TimeSpan.FromMilliseconds(10));
                }
                continue;
            }
            var left = quietMs - quiet.ElapsedMilliseconds;
            if (left <= 0)
            {
                return;
            }
            _signal.WaitOne(TimeSpan.FromMilliseconds(Math.Min(left, MillisecondsToNextTimer())));
        }
    }

    /// <summary>Runs the main thread until <paramref name="condition"/> holds. Returns false on time-out.</summary>
    public static bool RunUntil(Func<bool> condition, int maxMs = 30000)
    {
        var total = Stopwatch.StartNew();
        while (!condition())
        {
            if (total.ElapsedMilliseconds >= maxMs)
            {
                return false;
            }
            if (!RunPending())
            {
                _signal.WaitOne(TimeSpan.FromMilliseconds(Math.Min(20, MillisecondsToNextTimer())));
            }
        }
        return true;
    }

    /// <summary>Runs the main thread for the given time, as a user who waits.</summary>
    public static void RunFor(int ms)
    {
        var total = Stopwatch.StartNew();
        while (total.ElapsedMilliseconds < ms)
        {
            if (!RunPending())
            {
                _signal.WaitOne(TimeSpan.FromMilliseconds(Math.Min(ms - total.ElapsedMilliseconds, MillisecondsToNextTimer())));
            }
        }
        RunPending();
    }

    private static long MillisecondsToNextTimer()
    {
        lock (_lock)
        {
            if (_timers.Count == 0)
            {
                return 50;
            }
            var ticks = _timers.Min(t => t.DueTimestamp) - Stopwatch.GetTimestamp();
            return Math.Clamp(ticks * 1000 / Stopwatch.Frequency, 0, 50);
        }
    }

    private static void Execute(Action action)
    {
        var previous = SynchronizationContext.Current;
        if (previous is not MainThreadSynchronizationContext)
        {
            SynchronizationContext.SetSynchronizationContext(new MainThreadSynchronizationContext());
        }
        try
        {
            action();
        }
        catch (Exception ex)
        {
            lock (_lock)
            {
                UnhandledExceptions.Add(ex);
            }
            Console.Error.WriteLine($"[main thread] unhandled exception: {ex}");
        }
    }

    private sealed class HttpRequestObserver : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
            {
                listener.Subscribe(this, name => name.StartsWith("System.Net.Http.HttpRequestOut", StringComparison.Ordinal));
            }
        }

        public void OnNext(KeyValuePair<string, object> value)
        {
            if (value.Key == "System.Net.Http.HttpRequestOut.Start")
            {
                Interlocked.Increment(ref _requestsInFlight);
            }
            else if (value.Key == "System.Net.Http.HttpRequestOut.Stop")
            {
                Interlocked.Decrement(ref _requestsInFlight);
            }
        }

        public void OnCompleted()
        {
        }

        public void OnError(Exception error)
        {
        }
    }

    private sealed class MainThreadSynchronizationContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) => HeadlessMainThread.Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsMainThread)
            {
                d(state);
                return;
            }
            using var done = new ManualResetEventSlim();
            HeadlessMainThread.Post(() =>
            {
                try
                {
                    d(state);
                }
                finally
                {
                    done.Set();
                }
            });
            done.Wait();
        }

        public override SynchronizationContext CreateCopy() => this;
    }
}

/// <summary>A timer whose ticks run on the headless main thread.</summary>
public sealed class HeadlessTimer
{
    private readonly Action _tick;

    public HeadlessTimer(Action tick)
    {
        _tick = tick;
    }

    public TimeSpan Interval { get; set; }

    public bool IsRepeating { get; set; } = true;

    public bool IsRunning { get; internal set; }

    internal long DueTimestamp { get; private set; }

    public void Start()
    {
        IsRunning = true;
        Reschedule();
        HeadlessMainThread.AddTimer(this);
    }

    public void Stop()
    {
        IsRunning = false;
        HeadlessMainThread.RemoveTimer(this);
    }

    internal void Reschedule()
    {
        DueTimestamp = Stopwatch.GetTimestamp() + (long)(Math.Max(Interval.TotalMilliseconds, 1) * Stopwatch.Frequency / 1000);
    }

    internal void Fire()
    {
        _tick();
    }
}
