using MitaNex.Mobile.Helpers;

namespace MitaNex.Mobile.Views;

public partial class PasswordHelpOptionsPage : ContentPage
{
	#region Methods.
	/// <summary>
	/// Constructor.
	/// </summary>
	#nullable disable
	public PasswordHelpOptionsPage()
	{
		InitializeComponent();
	}
	#endregion


	#region Event Handlers.
	/// <summary>
	/// This method handles the click event of the ChangePasswordButton.
	/// </summary>
	#nullable enable
	async private void ChangePasswordButton_Clicked(object sender, EventArgs? e)
	{
		// Event handlers must return void, so a fault in PushAsync cannot be awaited or caught by
		// any caller.
		await Navigation.PushAsync(new PasswordResetPage());
	}

	/// <summary>
	/// This method handles the click event of the ForgottenPasswordButton.
	/// </summary>
	async private void ForgottenPasswordButton_Clicked(object sender, EventArgs? e)
	{
		await Navigation.PushAsync(new PasswordForgottenPage());
	}

	/// <summary>
	/// This method handles the click event of the cancel ToolbarItem <see cref="ToolbarItem"/>.
	/// </summary>
	async private void ToolbarItem_Clicked(object sender, EventArgs? e)
	{
		// Cancel closes the page only when it sits on the modal stack. If the page was pushed
		// non-modally, the stack count is zero and the click does nothing.
		if (Navigation.ModalStack.Count > 0)
			await Navigation.PopModalAsync();
	}
    #endregion
}
