// Stand-in for MAUI: Command<T>, a command whose parameter is converted to T.
namespace Microsoft.Maui.Controls;

public sealed class Command<T> : Command
{
    public Command(Action<T> execute)
        : base(o => execute(Cast(o)), o => IsValidParameter(o))
    {
        if (execute == null)
        {
            throw new ArgumentNullException(nameof(execute));
        }
    }

    public Command(Action<T> execute, Func<T, bool> canExecute)
        : base(o => execute(Cast(o)), o => IsValidParameter(o) && canExecute(Cast(o)))
    {
        if (execute == null || canExecute == null)
        {
            throw new ArgumentNullException(execute == null ? nameof(execute) : nameof(canExecute));
        }
    }

    private static bool IsValidParameter(object o)
    {
        if (o == null)
        {
            return !typeof(T).IsValueType || Nullable.GetUnderlyingType(typeof(T)) != null;
        }
        return o is T || ValueConversion.TryConvert(o, typeof(T), out _);
    }

    private static T Cast(object o)
    {
        if (o is T value)
        {
            return value;
        }
        ValueConversion.TryConvert(o, typeof(T), out var converted);
        return (T)converted;
    }
}
