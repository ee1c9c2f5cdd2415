// Stand-in for MAUI: TapGestureRecognizer. SendTapped(view) is what a tap on the view does.
using System.Windows.Input;

namespace Microsoft.Maui.Controls;

/// <summary>
/// SendTapped is public in this stub, while MAUI keeps it internal and calls it from the platform's
/// tap handling.
/// </summary>
public sealed class TapGestureRecognizer : GestureRecognizer
{
    public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TapGestureRecognizer), null);

    public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(TapGestureRecognizer), null);

    public static readonly BindableProperty NumberOfTapsRequiredProperty = BindableProperty.Create(nameof(NumberOfTapsRequired), typeof(int), typeof(TapGestureRecognizer), 1);

    public event EventHandler<TappedEventArgs> Tapped;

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

    public int NumberOfTapsRequired
    {
        get => (int)GetValue(NumberOfTapsRequiredProperty);
        set => SetValue(NumberOfTapsRequiredProperty, value);
    }

    public void SendTapped(View sender)
    {
        if (sender is { IsEnabled: false })
        {
            return;
        }
        var parameter = CommandParameter;
        if (Command is { } command && command.CanExecute(parameter))
        {
            command.Execute(parameter);
        }
        Tapped?.Invoke(sender, new TappedEventArgs(parameter));
    }
}
