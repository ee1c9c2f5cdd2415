// Stand-in for MAUI: Editor, a multi-line input.
namespace Microsoft.Maui.Controls;

public class Editor : InputView, IEditor
{
    public static readonly BindableProperty AutoSizeProperty = BindableProperty.Create(nameof(AutoSize), typeof(EditorAutoSizeOption), typeof(Editor), EditorAutoSizeOption.Disabled);

    public event EventHandler Completed;

    public EditorAutoSizeOption AutoSize
    {
        get => (EditorAutoSizeOption)GetValue(AutoSizeProperty);
        set => SetValue(AutoSizeProperty, value);
    }

    public void SendCompleted()
    {
        if (IsEnabled)
        {
            Completed?.Invoke(this, EventArgs.Empty);
        }
    }
}
