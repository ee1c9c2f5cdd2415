// Stand-in for the MitaNex API server: sign-in, password change and help, app version status and server time.
using MitaNex.Mobile.Models.API.ResponseModel;
using MitaNex.Server.Json;
using MitaNex.Server.Store;

namespace MitaNex.Server.Routes;

internal static class AccountRoutes
{
    public static void Map(IEndpointRouteBuilder api, ApiStore store)
    {
        api.MapPost("/Authentication", async (HttpContext context) =>
        {
            if (!ApiAuthentication.HasApiKey(store, context.Request))
            {
                return ApiJson.Message(StatusCodes.Status401Unauthorized, "Unknown API key");
            }

            var request = await ApiJson.ReadAsync<SignInRequest>(context.Request);
            lock (store.Gate)
            {
                var user = store.FindUser(request.Username);
                if (user == null || !user.CheckPassword(request.Password))
                {
                    return ApiJson.Message(StatusCodes.Status401Unauthorized, "Incorrect username or password");
                }

                return ApiJson.Ok(new AuthenticationResponse
                {
                    UserId = user.UserId,
                    UserToken = store.IssueToken(user),
                    DocumentReadMessage = user.DocumentReadMessage,
                    PhotoCompression = user.PhotoCompression,
                    CanAssignAppsFromMobile = user.CanAssignAppsFromMobile,
                    CanEditDeleteData = user.CanEditDeleteData,
                    BypassStartOfDay = user.BypassStartOfDay,
                    SendSupportLog = user.SendSupportLog,
                    DeviceLogoutTimeMinutes = user.DeviceLogoutTimeMinutes,
                    MinimumPasswordLength = store.MinimumPasswordLength,
                    VideoMaxLengthInSeconds = user.VideoMaxLengthInSeconds
                });
            }
        });

        api.MapPost("/Users/ResetPassword", async (HttpContext context) =>
        {
            var request = await ApiJson.ReadAsync<ResetPasswordRequest>(context.Request);
            lock (store.Gate)
            {
                var minimum = store.MinimumPasswordLength;
                var user = store.FindUser(request.Username);
                if (user == null || !user.CheckPassword(request.CurrentPassword))
                {
                    return PasswordAnswer(StatusCodes.Status400BadRequest, "The username or current password is incorrect", minimum);
                }
                if (string.IsNullOrEmpty(request.NewPassword) || request.NewPassword.Length < minimum)
                {
                    return PasswordAnswer(StatusCodes.Status400BadRequest, $"The new password must have at least {minimum} characters", minimum);
                }

                user.SetPassword(request.NewPassword);
                return PasswordAnswer(StatusCodes.Status200OK, "Your password has been changed", minimum);
            }
        });

        api.MapPost("/Users/ForgottenPassword", async (HttpContext context) =>
        {
            var request = await ApiJson.ReadAsync<ForgottenPasswordRequest>(context.Request);
            lock (store.Gate)
            {
                var user = store.FindUser(request.Username);
                var mobileNumber = Digits(request.MobileNumber);
                if (user != null && mobileNumber.Length > 0 && Digits(user.MobileNumber) == mobileNumber)
                {
                    return ApiJson.Ok(new MessageResponse
                    {
                        Message = $"A text message with a password reset code has been sent to the mobile number ending {mobileNumber[^Math.Min(4, mobileNumber.Length)..]}"
                    });
                }
                return ApiJson.Ok(new MessageResponse
                {
                    Message = "If the username and mobile number match an account, a text message with a password reset code is on its way"
                });
            }
        });

        api.MapGet("/MobileVersionReleases/Status", (HttpContext context) =>
        {
            var version = context.Request.Query["version"].ToString();
            if (!TryParseVersion(version, out var current))
            {
                return ApiJson.Message(StatusCodes.Status400BadRequest, "Give the app version, e.g. ?version=2.26.8");
            }

            VersionRelease release;
            lock (store.Gate)
            {
                release = store.MobileVersion;
            }
            TryParseVersion(release.MinimumVersion, out var minimum);
            TryParseVersion(release.LatestVersion, out var latest);
            return ApiJson.Ok(new MobileVersionReleaseModel
            {
                CurrentVersion = version,
                LatestVersion = release.LatestVersion,
                IsSupported = current >= minimum,
                UpgradeMessage = current < latest ? release.UpgradeMessage : null
            });
        });

        api.MapGet("/ServerTime", () => ApiJson.Ok(DateTime.UtcNow));
    }

    private static IResult PasswordAnswer(int status, string message, int minimumLength)
    {
        return ApiJson.Ok(new ResetPasswordResponse { Message = message, MinimumPasswordLength = minimumLength }, status);
    }

    private static string Digits(string text)
    {
        return new string((text ?? string.Empty).Where(char.IsDigit).ToArray());
    }

    /// <summary>"2.26.8", "2.26" or "2.26.8-beta": compared as major.minor.build.revision, missing parts 0.</summary>
    private static bool TryParseVersion(string text, out Version version)
    {
        version = null;
        var core = (text ?? string.Empty).Split('-', '+')[0].Trim();
        if (!Version.TryParse(core.Contains('.') ? core : core + ".0", out var parsed))
        {
            return false;
        }
        version = new Version(parsed.Major, parsed.Minor, Math.Max(parsed.Build, 0), Math.Max(parsed.Revision, 0));
        return true;
    }

    private sealed record SignInRequest(string Username, string Password);

    private sealed record ResetPasswordRequest(string Username, string CurrentPassword, string NewPassword);

    private sealed record ForgottenPasswordRequest(string Username, string MobileNumber);
}
