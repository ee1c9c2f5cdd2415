// Stand-in for MAUI Essentials: MainThread, over the headless main looper.
namespace Microsoft.Maui.ApplicationModel;

public static class MainThread
{
    public static bool IsMainThread => HeadlessMainThread.IsMainThread;

    public static void BeginInvokeOnMainThread(Action action)
    {
        if (IsMainThread)
        {
            action();
            return;
        }
        HeadlessMainThread.Post(action);
    }

    public static Task InvokeOnMainThreadAsync(Action action)
    {
        return InvokeOnMainThreadAsync(() =>
        {
            action();
            return Task.CompletedTask;
        });
    }

    public static Task<T> InvokeOnMainThreadAsync<T>(Func<T> func)
    {
        return InvokeOnMainThreadAsync(() => Task.FromResult(func()));
    }

    public static Task InvokeOnMainThreadAsync(Func<Task> funcTask)
    {
        return InvokeOnMainThreadAsync(async () =>
        {
            await funcTask();
            return true;
        });
    }

    public static Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask)
    {
        if (IsMainThread)
        {
            return funcTask();
        }
        var completion = new TaskCompletionSource<T>();
        HeadlessMainThread.Post(async () =>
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
}
