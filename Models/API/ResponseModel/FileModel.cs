/*
 * A file's raw bytes together with its name and MIME type. It is not a BaseResponseModel subclass.
 */
namespace MitaNex.Mobile.Models.API.ResponseModel;

public class FileModel
{
    public byte[] FileContent { get; set; }

    public string FileName { get; set; }

    public string MimeType { get; set; }
}
