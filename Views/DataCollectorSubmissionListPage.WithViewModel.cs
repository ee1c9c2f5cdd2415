/*
 * Binds a submission list page to its view model, sending list selection and scroll-threshold
 * events to it and reloading data each time the page appears.
 */
using MitaNex.Mobile.ViewModels;
using Microsoft.Maui.Controls.Xaml;

namespace MitaNex.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DataCollectorSubmissionListPage
    {
        private readonly DataCollectorSubmissionListViewModel viewModel;

        public DataCollectorSubmissionListPage(DataCollectorSubmissionListViewModel viewModel)
        {
            InitializeComponent();
            // The view model is also kept in the field because OnAppearing needs it.
            BindingContext = this.viewModel = viewModel;

            formSubmissionListCollectionView.SelectionChanged += viewModel.Handle_ItemSelected;
            formSubmissionListCollectionView.RemainingItemsThresholdReached += viewModel.FormSubmissionsList_RemainingItemsThresholdReached;
        }

        protected override void OnAppearing()
        {
            viewModel.IsListViewEnabled = true;
            base.OnAppearing();

            viewModel.RefreshUploadStatusCommand.Execute(null);
            // Runs on every appearance, after the upload status refresh command.
            viewModel.LoadItemsCommand.Execute(true);
        }

    }
}
