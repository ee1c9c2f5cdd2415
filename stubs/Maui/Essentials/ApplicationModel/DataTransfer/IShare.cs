// Stand-in for MAUI Essentials: IShare.
namespace Microsoft.Maui.ApplicationModel.DataTransfer;

/// <summary>
/// MAUI's IShare also takes text and multiple-file requests.
/// </summary>
public interface IShare
{
    Task RequestAsync(ShareFileRequest request);
}
