/*
 * Page code-behind whose toolbar and back click handlers both pop this page off the navigation
 * stack, returning to the previous page.
 */
using MitaNex.Mobile.ViewModels;

namespace MitaNex.Mobile.Views;

public partial class DocumentPropertiesPage
{
    public DocumentPropertiesPage()
	{
        
        InitializeComponent();
	}

    void ToolbarItem_Clicked(object sender, EventArgs e)
    {
        // PopAsync is not awaited, so the handler returns before the pop finishes.
        Navigation.PopAsync();
    }



    void Back_Clicked(object sender, EventArgs e)
    {

        Navigation.PopAsync();

    }
}
