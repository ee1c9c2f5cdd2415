/*
 * Shows the data collector properties screen, binding it to an injected view model and routing the
 * back button to that view model's BackCommand.
 */
using MitaNex.Mobile.ViewModels;

namespace MitaNex.Mobile.Views;

public partial class DataCollectorPropertiesPage : ContentPage
{
	public DataCollectorPropertiesPage(DataCollectorPropertiesPageViewModel viewModel)
	{
		InitializeComponent();

        BindingContext = viewModel;
	}

    private void Back_Clicked(object sender, EventArgs e)
    {
        (BindingContext as DataCollectorPropertiesPageViewModel).BackCommand.Execute(null);
    }
}
