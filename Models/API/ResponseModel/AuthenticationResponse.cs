/*
 * Result of signing in: the user's ID and token, a message, and per-user flags and limits. The
 * nullable ints may be absent. It does not derive from BaseResponseModel, so it has no
 * PropertyChanged event.
 */
namespace MitaNex.Mobile.Models.API.ResponseModel;

public class AuthenticationResponse
{
    public int UserId { get; set; }

    public string UserToken { get; set; }

    public string DocumentReadMessage { get; set; }

    public string PhotoCompression { get; set; }

    public bool CanAssignAppsFromMobile { get; set; }

    public bool CanEditDeleteData { get; set; }

    public bool BypassStartOfDay { get; set; }

    public bool SendSupportLog { get; set; }

    public int? DeviceLogoutTimeMinutes { get; set; }

    public int? MinimumPasswordLength { get; set; }

    public int? VideoMaxLengthInSeconds { get; set; }

    public string ClientLogoUrl { get; set; }

    public string Message { get; set; }
}
