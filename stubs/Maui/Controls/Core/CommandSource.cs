// Stand-in for MAUI: how a control with Command/CommandParameter executes its command and follows CanExecute into IsEnabled.
using System.Windows.Input;

namespace Microsoft.Maui.Controls;

internal sealed class CommandSource
{
    private readonly BindableObject _owner;
    private readonly BindableProperty _command;
    private readonly BindableProperty _parameter;

    public CommandSource(BindableObject owner, BindableProperty command, BindableProperty parameter)
    {
        _owner = owner;
        _command = command;
        _parameter = parameter;
        _owner.PropertyChanged += (s, e) =>
        {
            if (e.PropertyName == _parameter.PropertyName)
            {
                Refresh();
            }
        };
    }

    public void Track(ICommand oldCommand, ICommand newCommand)
    {
        if (oldCommand != null)
        {
            oldCommand.CanExecuteChanged -= OnCanExecuteChanged;
        }
        if (newCommand != null)
        {
            newCommand.CanExecuteChanged += OnCanExecuteChanged;
        }
        Refresh();
    }

    public bool Execute()
    {
        if (_owner.GetValue(_command) is ICommand command)
        {
            var parameter = _owner.GetValue(_parameter);
            if (command.CanExecute(parameter))
            {
                command.Execute(parameter);
                return true;
            }
        }
        return false;
    }

    private void OnCanExecuteChanged(object sender, EventArgs e) => Refresh();

    private void Refresh()
    {
        if (_owner is VisualElement element)
        {
            var command = _owner.GetValue(_command) as ICommand;
            element.CommandCanExecute = command == null || command.CanExecute(_owner.GetValue(_parameter));
        }
    }
}
