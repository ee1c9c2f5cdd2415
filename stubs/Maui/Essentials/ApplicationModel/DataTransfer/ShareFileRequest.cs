// Stand-in for MAUI Essentials: ShareFileRequest, one file to share.
namespace Microsoft.Maui.ApplicationModel.DataTransfer;

public class ShareFileRequest : ShareRequestBase
{
    public ShareFileRequest()
    {
    }

    public ShareFileRequest(string title, ShareFile file)
    {
        Title = title;
        File = file;
    }

    public ShareFile File { get; set; }
}
