/*
 * Shows the given URL in a web view and lets a caller await a result, which is completed with
 * false when the back toolbar item is clicked.
 */
namespace MitaNex.Mobile.Views;

public partial class VideoViewPage : ContentPage
{
    private TaskCompletionSource<bool>? _taskCompletionSource;

    public VideoViewPage(string url)
    {
        InitializeComponent();

        videoWebView.Source = url;
    }

    public Task<bool> GetPageResult()
    {
        _taskCompletionSource = new TaskCompletionSource<bool>();
        return _taskCompletionSource.Task;
    }

	void ToolbarItem_BackClicked(object sender, EventArgs e)
	{
        // Clearing the source after completing it sets the result at most once per GetPageResult
        // call.
        if(_taskCompletionSource != null)
        {
            _taskCompletionSource.SetResult(false);
            _taskCompletionSource = null;
        }
    }
}
