/*
 * Carries version strings, an upgrade message and an IsSupported flag. It does not derive from
 * BaseResponseModel and has no change notification.
 */
namespace MitaNex.Mobile.Models.API.ResponseModel;

public class MobileVersionReleaseModel
{
    public string CurrentVersion { get; set; }
    public string LatestVersion { get; set; }

    public string UpgradeMessage { get; set; }

    public bool IsSupported { get; set; }
}
