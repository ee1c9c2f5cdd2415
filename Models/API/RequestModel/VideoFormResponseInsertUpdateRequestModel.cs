/*
 * Defines a form response request naming the video file of a video field.
 */
namespace MitaNex.Mobile.Models.API.RequestModel;

public class VideoFormResponseInsertUpdateRequestModel : BaseFormResponseInsertUpdateRequestModel
{
    public string VideoFileName { get; set; }
}
