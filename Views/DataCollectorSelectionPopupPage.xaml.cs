/*
 * Shows a popup listing the given data collector names as tappable rows and hands the choice back
 * through a task. Callers should call GetSelectedDataCollector before the user can tap, since any
 * result with no pending source is dropped. Tapping a row completes the task with its label text
 * and closes the popup; a background tap or back press completes it with an empty string.
 */
using MitaNex.Mobile.Helpers;
using Mopups.Pages;
using Mopups.Services;
using Colors = Microsoft.Maui.Graphics.Colors;

namespace MitaNex.Mobile.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class DataCollectorSelectionPopupPage : PopupPage
{
    /// <summary>
    /// Cleared after each completion so the same source is never set twice.
    /// </summary>
    private TaskCompletionSource<string> _taskCompletionSource;
    public DataCollectorSelectionPopupPage(params string[] dataCollectors)
	{
		InitializeComponent();

        BackgroundClicked += DataCollectorSelectionPopupPage_BackgroundClicked;
        CloseWhenBackgroundIsClicked = true;

        BindingContext = dataCollectors;

        foreach (var item in dataCollectors)
        {
            TapGestureRecognizer tapGestureRecogniser = new TapGestureRecognizer();
            // The handler's sender is the inner layout this recognizer is attached to.
            tapGestureRecogniser.Tapped += TapGestureRecogniser_Tapped;

            var grid = new StackLayout()
            {
                BackgroundColor = Colors.White,
                Margin = new Thickness(0, 0, 0, 1),
                Padding = new Thickness(8),
                GestureRecognizers = { tapGestureRecogniser },

                Children =
                {
                    new Label{VerticalOptions = LayoutOptions.Center, Text = item}
                }
            };

            // The grey outer layout shows through the row's 1-unit bottom margin as a divider
            // line.
            dataCollectorList.Children.Add(new StackLayout
            {
                Children = {grid},
                BackgroundColor = Color.FromArgb("EBEBEB")
            });
        }
    }

    
    private void TapGestureRecogniser_Tapped(object sender, EventArgs e)
    {
        // Relies on the label being the inner layout's first and only child.
        var item = ((sender as StackLayout).Children[0] as Label);
        _taskCompletionSource?.SetResult(item.Text);
        _taskCompletionSource = null;
        MopupService.Instance.PopAsync(false);
    }


    /// <summary>
    /// Return an task resulting with the item that has been tapped
    /// </summary>
    public Task<string> GetSelectedDataCollector()
    {
        // A second call replaces a pending source, whose task then never completes.
        _taskCompletionSource = new TaskCompletionSource<string>();

        return _taskCompletionSource.Task;
    }

    private void DataCollectorSelectionPopupPage_BackgroundClicked(object sender, EventArgs e)
    {
        // No manual pop here, because CloseWhenBackgroundIsClicked already closes the popup.
        _taskCompletionSource?.SetResult("");
        _taskCompletionSource = null;
    }


    protected override bool OnBackButtonPressed()
    {
        _taskCompletionSource?.SetResult("");
        _taskCompletionSource = null;
        MopupService.Instance.PopAsync(false);

        // Returning true marks the back press as handled after the popup is popped above.
        return true;
    }
}
