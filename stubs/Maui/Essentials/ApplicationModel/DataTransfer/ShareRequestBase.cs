// Stand-in for MAUI Essentials: ShareRequestBase, what every share request has.
namespace Microsoft.Maui.ApplicationModel.DataTransfer;

public abstract class ShareRequestBase
{
    public string Title { get; set; }
}
