// Stand-in for MAUI: SwipeItem, a text/icon item of a SwipeView. OnInvoked() is what tapping it does.
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls;

public class SwipeItem : MenuItem, ISwipeItem
{
    public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(SwipeItem), null);

    public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(SwipeItem), true);

    public event EventHandler<EventArgs> Invoked;

    public Color BackgroundColor
    {
        get => (Color)GetValue(BackgroundColorProperty);
        set => SetValue(BackgroundColorProperty, value);
    }

    public bool IsVisible
    {
        get => (bool)GetValue(IsVisibleProperty);
        set => SetValue(IsVisibleProperty, value);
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
