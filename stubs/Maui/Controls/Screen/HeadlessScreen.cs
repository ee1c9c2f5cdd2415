// Stand-in for MAUI: the headless screen. What Android would show on top of the pages (dialogs waiting for an answer,
// toasts and snackbars) is kept here for the host and tests to read and answer.
namespace Microsoft.Maui.Controls;

public static class HeadlessScreen
{
    private static readonly object _lock = new();
    private static readonly List<HeadlessDialog> _dialogs = new();
    private static readonly List<string> _messages = new();

    public static event Action Changed;

    public static IReadOnlyList<HeadlessDialog> Dialogs
    {
        get
        {
            lock (_lock)
            {
                return _dialogs.ToArray();
            }
        }
    }

    public static IReadOnlyList<string> Messages
    {
        get
        {
            lock (_lock)
            {
                return _messages.ToArray();
            }
        }
    }

    public static void ShowMessage(string text)
    {
        lock (_lock)
        {
            _messages.Add(text);
        }
        Changed?.Invoke();
    }

    public static void ClearMessages()
    {
        lock (_lock)
        {
            _messages.Clear();
        }
        Changed?.Invoke();
    }

    public static void Reset()
    {
        lock (_lock)
        {
            _dialogs.Clear();
            _messages.Clear();
        }
        Changed?.Invoke();
    }

    internal static void Show(HeadlessDialog dialog)
    {
        lock (_lock)
        {
            _dialogs.Add(dialog);
        }
        Changed?.Invoke();
    }

    internal static void Remove(HeadlessDialog dialog)
    {
        lock (_lock)
        {
            _dialogs.Remove(dialog);
        }
        Changed?.Invoke();
    }
}
