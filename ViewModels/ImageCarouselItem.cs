/*
 * One photo in a carousel: Comment raises change notifications, the other properties do not, and
 * Instance returns the item itself.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace MitaNex.Mobile.ViewModels;

public class ImageCarouselItem : ObservableObject
{
    private string _comment;

    public string Filename { get; set; }

    public string SubmissionReferenceId { get; set; }

    public string Comment
    {
        get => _comment;
        set => SetProperty(ref _comment, value);
    }

    public ImageCarouselItem Instance => this;
}
