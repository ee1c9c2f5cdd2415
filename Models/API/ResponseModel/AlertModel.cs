/*
 * Holds an alert as the server returns it: its ID, subject, text, creation time, tooltip document
 * file name and video URL.
 */
namespace MitaNex.Mobile.Models.API.ResponseModel;

public class AlertModel : BaseResponseModel
{
    public int AlertId { get; set; }

    public string Subject { get; set; }

    public string Text { get; set; }

    public DateTime CreatedTimeStamp { get; set; }

    public string ToolTipDocumentFileName { get; set; }

    public string VideoUrl { get; set; }
}
