// Stand-in for MAUI: Command, an ICommand over delegates, with ChangeCanExecute().
using System.Windows.Input;

namespace Microsoft.Maui.Controls;

public class Command : ICommand
{
    private readonly Action<object> _execute;
    private readonly Func<object, bool> _canExecute;

    public Command(Action<object> execute)
    {
        _execute = execute ?? throw new ArgumentNullException(nameof(execute));
    }

    public Command(Action execute)
        : this(execute == null ? null : _ => execute())
    {
    }

    public Command(Action<object> execute, Func<object, bool> canExecute)
        : this(execute)
    {
        _canExecute = canExecute ?? throw new ArgumentNullException(nameof(canExecute));
    }

    public Command(Action execute, Func<bool> canExecute)
        : this(execute == null ? null : _ => execute(), canExecute == null ? null : _ => canExecute())
    {
    }

    public event EventHandler CanExecuteChanged;

    public bool CanExecute(object parameter) => _canExecute?.Invoke(parameter) ?? true;

    public void Execute(object parameter) => _execute(parameter);

    public void ChangeCanExecute() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
}
