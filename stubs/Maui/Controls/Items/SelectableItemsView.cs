// Stand-in for MAUI: SelectableItemsView, an items view whose items can be selected (SelectedItem = item is what a tap does).
using System.Windows.Input;

namespace Microsoft.Maui.Controls;

public class SelectableItemsView : ItemsView
{
    public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(SelectionMode), typeof(SelectableItemsView), SelectionMode.None);

    /// <summary>
    /// The stub keeps any SelectedItem even when SelectionMode is None, whereas MAUI coerces the
    /// selected item to null in that mode.
    /// </summary>
    public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SelectableItemsView), null, BindingMode.TwoWay,
        propertyChanged: (b, o, n) => ((SelectableItemsView)b).OnSelectedItemChanged(o, n));
    public static readonly BindableProperty SelectionChangedCommandProperty = BindableProperty.Create(nameof(SelectionChangedCommand), typeof(ICommand), typeof(SelectableItemsView), null);

    public static readonly BindableProperty SelectionChangedCommandParameterProperty = BindableProperty.Create(nameof(SelectionChangedCommandParameter), typeof(object), typeof(SelectableItemsView), null);

    public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

    public SelectionMode SelectionMode
    {
        get => (SelectionMode)GetValue(SelectionModeProperty);
        set => SetValue(SelectionModeProperty, value);
    }

    public object SelectedItem
    {
        get => GetValue(SelectedItemProperty);
        set => SetValue(SelectedItemProperty, value);
    }

    public ICommand SelectionChangedCommand
    {
        get => (ICommand)GetValue(SelectionChangedCommandProperty);
        set => SetValue(SelectionChangedCommandProperty, value);
    }

    public object SelectionChangedCommandParameter
    {
        get => GetValue(SelectionChangedCommandParameterProperty);
        set => SetValue(SelectionChangedCommandParameterProperty, value);
    }

    private void OnSelectedItemChanged(object oldItem, object newItem)
    {
        var previous = oldItem == null ? Array.Empty<object>() : new[] { oldItem };
        var current = newItem == null ? Array.Empty<object>() : new[] { newItem };
        SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(previous, current));
        var parameter = SelectionChangedCommandParameter;
        if (SelectionChangedCommand is { } command && command.CanExecute(parameter))
        {
            command.Execute(parameter);
        }
    }
}

public class SelectionChangedEventArgs : EventArgs
{
    public SelectionChangedEventArgs(IReadOnlyList<object> previousSelection, IReadOnlyList<object> currentSelection)
    {
        PreviousSelection = previousSelection;
        CurrentSelection = currentSelection;
    }

    public IReadOnlyList<object> PreviousSelection { get; }

    public IReadOnlyList<object> CurrentSelection { get; }
}
