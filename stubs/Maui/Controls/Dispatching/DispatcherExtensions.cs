// Stand-in for MAUI: the dispatcher helpers (DispatchAsync, StartTimer, DispatchIfRequired).
namespace Microsoft.Maui.Dispatching;

public static class DispatcherExtensions
{
    public static Task DispatchAsync(this IDispatcher dispatcher, Action action)
    {
        return dispatcher.DispatchAsync(() =>
        {
            action();
            return true;
        });
    }

    public static Task<T> DispatchAsync<T>(this IDispatcher dispatcher, Func<T> func)
    {
        return dispatcher.DispatchAsync(() => Task.FromResult(func()));
    }

    public static Task DispatchAsync(this IDispatcher dispatcher, Func<Task> funcTask)
    {
        return dispatcher.DispatchAsync(async () =>
        {
            await funcTask();
            return true;
        });
    }

    public static Task<T> DispatchAsync<T>(this IDispatcher dispatcher, Func<Task<T>> funcTask)
    {
        var completion = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        dispatcher.Dispatch(async () =>
        {
            try
            {
                completion.SetResult(await funcTask());
            }
            catch (Exception ex)
            {
                completion.SetException(ex);
            }
        });
        return completion.Task;
    }

    public static void DispatchIfRequired(this IDispatcher dispatcher, Action action)
    {
        if (dispatcher.IsDispatchRequired)
        {
            dispatcher.Dispatch(action);
        }
        else
        {
            action();
        }
    }

    public static void StartTimer(this IDispatcher dispatcher, TimeSpan interval, Func<bool> callback)
    {
        var timer = dispatcher.CreateTimer();
        timer.Interval = interval;
        timer.IsRepeating = true;
        timer.Tick += (s, e) =>
        {
            if (!callback())
            {
                timer.Stop();
            }
        };
        timer.Start();
    }
}
