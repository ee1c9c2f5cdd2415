// Stand-in for MAUI: ImageButton, an image that acts as a button. SendClicked() is what a tap does.
using System.Windows.Input;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls;

public class ImageButton : View
{
    public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(ImageButton), null);

    public static readonly BindableProperty AspectProperty = BindableProperty.Create(nameof(Aspect), typeof(Aspect), typeof(ImageButton), Aspect.AspectFit);

    public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(ImageButton), default(Thickness));

    public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ImageButton), null,
        propertyChanged: (b, o, n) => ((ImageButton)b)._commandSource.Track((ICommand)o, (ICommand)n));

    public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(ImageButton), null);

    private readonly CommandSource _commandSource;

    public ImageButton()
    {
        _commandSource = new CommandSource(this, CommandProperty, CommandParameterProperty);
    }

    public event EventHandler Clicked;

    public event EventHandler Pressed;

    public event EventHandler Released;

    public ImageSource Source
    {
        get => (ImageSource)GetValue(SourceProperty);
        set => SetValue(SourceProperty, value);
    }

    public Aspect Aspect
    {
        get => (Aspect)GetValue(AspectProperty);
        set => SetValue(AspectProperty, value);
    }

    public Thickness Padding
    {
        get => (Thickness)GetValue(PaddingProperty);
        set => SetValue(PaddingProperty, value);
    }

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

    public void SendClicked()
    {
        // MAUI's SendClicked does not look at IsVisible and raises neither Pressed nor Released.
        // This one does nothing while the button is hidden and raises both before Clicked.
        if (!IsEnabled || !IsVisible)
        {
            return;
        }
        Pressed?.Invoke(this, EventArgs.Empty);
        Released?.Invoke(this, EventArgs.Empty);
        Clicked?.Invoke(this, EventArgs.Empty);
        _commandSource.Execute();
    }
}
