// Stand-in for MAUI Essentials: ShareFile, a file handed to another app.
using Microsoft.Maui.Storage;

namespace Microsoft.Maui.ApplicationModel.DataTransfer;

public class ShareFile : FileBase
{
    public ShareFile(string fullPath)
        : base(fullPath)
    {
    }

    public ShareFile(string fullPath, string contentType)
        : base(fullPath, contentType)
    {
    }
}
