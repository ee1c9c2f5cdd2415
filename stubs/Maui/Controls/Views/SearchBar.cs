// Stand-in for MAUI: SearchBar, a search input. OnSearchButtonPressed() is what the search key does.
using System.Windows.Input;

namespace Microsoft.Maui.Controls;

public class SearchBar : InputView, ISearchBar
{
    public static readonly BindableProperty SearchCommandProperty = BindableProperty.Create(nameof(SearchCommand), typeof(ICommand), typeof(SearchBar), null);

    public static readonly BindableProperty SearchCommandParameterProperty = BindableProperty.Create(nameof(SearchCommandParameter), typeof(object), typeof(SearchBar), null);

    public event EventHandler SearchButtonPressed;

    public ICommand SearchCommand
    {
        get => (ICommand)GetValue(SearchCommandProperty);
        set => SetValue(SearchCommandProperty, value);
    }

    public object SearchCommandParameter
    {
        get => GetValue(SearchCommandParameterProperty);
        set => SetValue(SearchCommandParameterProperty, value);
    }

    public void OnSearchButtonPressed()
    {
        if (!IsEnabled)
        {
            return;
        }
        // When the command cannot run, SearchButtonPressed is still raised below, unlike MAUI,
        // which returns without raising it.
        if (SearchCommand is { } command && command.CanExecute(SearchCommandParameter))
        {
            command.Execute(SearchCommandParameter);
        }
        SearchButtonPressed?.Invoke(this, EventArgs.Empty);
    }
}
