/*
 * Shows the comment of the ImageCarouselItem set as binding context, either editable or read-only,
 * and reports through a task whether confirming changed it. A caller gets the task from
 * CommentUpdated. Confirm resolves it with whether the trimmed text differs, and Cancel resolves
 * it with false. Each then clears the source, so a later click completes nothing.
 */
using MitaNex.Mobile.Resources.Translations;
using MitaNex.Mobile.ViewModels;
using Microsoft.Maui.Graphics;
using Mopups.Pages;

namespace MitaNex.Mobile.Views;

public partial class AddCommentPopupPage : PopupPage
{
    private TaskCompletionSource<bool>? _taskCompletionSource;
    private readonly bool _readOnly;

    public AddCommentPopupPage(bool readOnly)
    {
        this.InitializeComponent();

        _readOnly = readOnly;
        this.HasKeyboardOffset = true;
        this.HasSystemPadding = true;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        if (_readOnly)
        {
            ConfirmButton.IsVisible = false;
            CancelButton.Text = AppResources.Close;
        }

        CommentEditor.IsReadOnly = _readOnly;
        // The binding context must be an ImageCarouselItem by the time the page appears, otherwise
        // this throws.
        CommentEditor.Text = (BindingContext as ImageCarouselItem)!.Comment;

        if (string.IsNullOrEmpty(CommentEditor.Text) && !_readOnly)
        {
            CommentEditor.Focus();
        }
    }

    public Task<bool> CommentUpdated()
    {
        _taskCompletionSource = new TaskCompletionSource<bool>();

        return _taskCompletionSource.Task;
    }


    private void Cancel_Clicked(object sender, EventArgs e)
    {
        CommentEditor.Unfocus();

        if (_taskCompletionSource != null)
        {
            _taskCompletionSource.SetResult(false);
            _taskCompletionSource = null;
        }
    }

    private void Confirm_Clicked(object sender, EventArgs e)
    {
        CommentEditor.Unfocus();

        // A null comment counts as empty, so leaving a null comment blank reports no change.
        var valueChanged = ((BindingContext as ImageCarouselItem)!.Comment ?? string.Empty) != (CommentEditor.Text?.Trim() ?? "");

        (BindingContext as ImageCarouselItem)!.Comment = CommentEditor.Text?.Trim();

        // Blank or whitespace-only text is stored as null rather than as an empty string.
        if ((BindingContext as ImageCarouselItem)!.Comment == string.Empty)
        {
            (BindingContext as ImageCarouselItem)!.Comment = null;
        }

        if (_taskCompletionSource != null)
        {
            _taskCompletionSource.SetResult(valueChanged);
            _taskCompletionSource = null;
        }
    }
}
