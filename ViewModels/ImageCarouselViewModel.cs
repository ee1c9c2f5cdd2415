/*
 * Turns a photo field into an ordered carousel and lets the page handle taps through two events:
 * one to add a comment, one to select a photo with its index. EmailPhoto sends the photo at a
 * given index as an attachment, with its comment as the body.
 */
using MitaNex.Mobile.CustomEventArgs;
using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Models.Domain.Forms;
using MitaNex.Mobile.Resources.Translations;

namespace MitaNex.Mobile.ViewModels;

public class ImageCarouselViewModel : BaseViewModel
{
    public ImageCarouselViewModel(PhotoField photoField)
    {
        Title = photoField.FieldName;
        SubmissionReferenceId = photoField.SubmissionReferenceId;
        // Photos without a sort order take int.MaxValue and go last, and ties are ordered by
        // creation time. Sort orders 2, null, 1 show as 1, 2, then the unsorted photo.
        Images = new ObservableCollection<ImageCarouselItem>(photoField.Value
            .OrderBy(m => m.SortOrder ?? int.MaxValue)
            .ThenBy(m => m.CreatedTimeStamp)
            .Select(m => new ImageCarouselItem
            {
                Filename = m.Filename,
                SubmissionReferenceId = SubmissionReferenceId,
                Comment = m.Comments
            }));

        AddCommentTapCommand = new Command<ImageCarouselItem>(image =>
            OnAddCommentToImage?.Invoke(this, new CarouselImageEventArgs { Image = image }));

        ImageTapCommand = new Command<ImageCarouselItem>(image =>
            OnSelectImage?.Invoke(this, new ImageSelectionEventArgs { ImageFileName = image?.Filename, Index = Images.IndexOf(image) }));
    }

    public event EventHandler<CarouselImageEventArgs> OnAddCommentToImage;

    public event EventHandler<ImageSelectionEventArgs> OnSelectImage;

    public ObservableCollection<ImageCarouselItem> Images { get; }

    public string SubmissionReferenceId { get; }

    public Command<ImageCarouselItem> AddCommentTapCommand { get; }

    public Command<ImageCarouselItem> ImageTapCommand { get; }

    public async Task EmailPhoto(int index)
    {
        // Out-of-range indexes, such as -1 from a null tap, are ignored.
        if (index < 0 || index >= Images.Count)
        {
            return;
        }

        try
        {
            if (!Email.Default.IsComposeSupported)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.UnableToEmailDoc_Header, AppResources.UnableToEmailDoc_NoEmailApp, AppResources.OK);
                return;
            }

            var image = Images[index];
            // The file's path is looked up under the signed-in user's name and the photo's
            // submission reference.
            var path = StorageService.GetMediaPathTryAlternate(ApplicationVariable.CurrentUserName, image.SubmissionReferenceId, image.Filename);

            var message = new EmailMessage
            {
                Subject = Title,
                Body = image.Comment ?? string.Empty
            };

            message.Attachments.Add(new EmailAttachment(path));

            LocalDiagnostics.LogEvent($"Emailing photo {image.Filename}");
            await Email.Default.ComposeAsync(message);
        }
        catch (Exception ex)
        {
            // Failures while composing are logged, not shown to the user.
            Logging.LogException(ex, "Email photo");
        }
    }
}
