/*
 * Shows a video in a web view and tells a caller whether the user chose to delete it. The caller
 * awaits GetPageResult, which creates a pending task. Back completes it with false, and Delete
 * completes it with true once the user confirms.
 */
using MitaNex.Mobile.Interfaces;
using MitaNex.Mobile.Models.Domain.Forms;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Resources.Translations;

namespace MitaNex.Mobile.Views
{
    public partial class VideoPage : ContentPage
    {
        private TaskCompletionSource<bool> _taskCompletionSource;

        public VideoPage(VideoField videoField)
        {
            InitializeComponent();

            // With no local filename, the first submitted media URL is used, so that list must
            // have at least one entry.
            if(videoField.Value.Filename == null)
            {
                webView.Source = videoField.DataCollectorSubmissionMedia[0].Url;
            }
            else
            {
                // Otherwise the page plays the stored local file, found by user name, submission
                // reference and filename.
                webView.Source = $"file://{DependencyService.Get<IStorageService>().GetMediaPath(ApplicationVariable.CurrentUserName, videoField.SubmissionReferenceId, videoField.Value.Filename)}";
            }

        }

        private void ToolbarItem_BackClicked(object sender, EventArgs e)
        {
            if (_taskCompletionSource != null)
            {
                _taskCompletionSource.SetResult(false);
                // Clearing the field means a second tap cannot call SetResult on the already
                // completed task, which would throw.
                _taskCompletionSource = null;
            }
        }

        private async void ToolbarItem_DeleteClicked(object sender, EventArgs e)
        {
            if (_taskCompletionSource != null)
            {
                if(await DisplayAlert(AppResources.Video_Delete,AppResources.Video_DeleteSure, AppResources.Yes, AppResources.No))
                {
                        _taskCompletionSource.SetResult(true);
                        _taskCompletionSource = null;
                }
            }
        }

        public Task<bool> GetPageResult()
        {
            // A task returned by an earlier call is no longer completed by either toolbar item.
            _taskCompletionSource = new TaskCompletionSource<bool>();
            return _taskCompletionSource.Task;
        }
    }
}
