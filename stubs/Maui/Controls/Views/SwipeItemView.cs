// Stand-in for MAUI: SwipeItemView, a swipe item made of any view. OnInvoked() is what tapping it does.
using System.Windows.Input;

namespace Microsoft.Maui.Controls;

public class SwipeItemView : ContentView, ISwipeItem
{
    public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(SwipeItemView), null);

    public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(SwipeItemView), null);

    public event EventHandler<EventArgs> Invoked;

    public ICommand Command
    {
        get => (ICommand)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public object CommandParameter
    {
        get => GetValue(CommandParameterProperty);
        set => SetValue(CommandParameterProperty, value);
    }

    public void OnInvoked()
    {
        if (!IsEnabled)
        {
            return;
        }
        var parameter = CommandParameter;
        if (Command is { } command && command.CanExecute(parameter))
        {
            command.Execute(parameter);
        }
        Invoked?.Invoke(this, EventArgs.Empty);
    }
}
