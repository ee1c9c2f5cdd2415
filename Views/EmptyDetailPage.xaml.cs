/*
 * Code-behind for a MAUI content page whose constructor only loads its XAML-defined layout.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace MitaNex.Mobile.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class EmptyDetailPage : ContentPage
{
	public EmptyDetailPage()
	{
		// Builds the controls declared in the page's XAML, which is compiled at build time.
		InitializeComponent();
	}
}
