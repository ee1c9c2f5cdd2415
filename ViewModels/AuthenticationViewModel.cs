/*
 * Handles sign-in and the app-version check for the login screen. SignIn lower-cases and trims the
 * username, then tries the server when a connection is reported. An accepted login goes to
 * CompleteSignInAsync, which opens the user's database, saves the client logo, merges device-kept
 * settings into the new configuration and stores it with a freshly salted password hash. A server
 * that cannot be reached falls back to SignInOfflineAsync, which checks the password against that
 * stored hash. Both paths end in RememberSignIn, which fills the ApplicationVariable globals, and
 * return the login id as a string.
 */
using System.Net.Http;
using System.Security.Cryptography;
using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Interfaces;
using MitaNex.Mobile.Mapping;
using MitaNex.Mobile.Models.API.ResponseModel;
using MitaNex.Mobile.Repository;
using MitaNex.Mobile.Resources.Translations;

namespace MitaNex.Mobile.ViewModels;

public class AuthenticationViewModel : BaseViewModel
{
    #region Properties

    /// <summary>
    /// Both services are resolved from DependencyService on every access rather than held in a
    /// field.
    /// </summary>
    private static ICloudAPIClient API => DependencyService.Get<ICloudAPIClient>();

    private static IDatabaseService DatabaseService => DependencyService.Get<IDatabaseService>();

    /// <summary>
    /// Null until a sign-in has called RememberSignIn.
    /// </summary>
    public string LastLoginUsername => ApplicationVariable.LastSuccessfulLogin?.UserName;

    public string LastLoginLogoUrl => ApplicationVariable.LastSuccessfulLogin?.LogoUrl;

    #endregion

    #region Methods

    /// <summary>
    /// The client logo saved on this device when the user last signed in, if any.
    /// </summary>
    public string GetUserLogoUrl(string username)
    {
        // Normalised the same way SignIn normalises the username, so "  Jane " and "jane" find the
        // same saved logo; a null username throws here.
        return StorageService.GetClientLogoImage(username.ToLower().Trim());
    }

    /// <summary>
    /// Asks the server whether this version of the app is still supported.
    /// </summary>
    /// <returns>The upgrade message (empty when the app is up to date) and whether the version is supported.</returns>
    public async Task<(string upgradeMessage, bool isSupported)> GetAppVersionUpgradeMessageAsync()
    {
        try
        {
            var status = await API.GetAppVersionStatus();
            if (status != null)
            {
                return (status.UpgradeMessage, status.IsSupported);
            }
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
        }

        // A failed or empty version check reports the app as supported with no message, so a
        // server problem cannot stop the user from signing in.
        return (null, true);
    }

    /// <summary>
    /// Signs the user in with the server, or with the password stored on this device when the server cannot be reached.
    /// </summary>
    /// <returns>The login id when signed in, otherwise the message to show.</returns>
    public async Task<string> SignIn(string username, string password)
    {
        // The normalised name is the key for the server login, the local database, the saved logo
        // and the log entries, so all of them must see the same form.
        username = username.ToLower().Trim();

        try
        {
            IsBusy = true;

            // Without a reported connection the server is not tried and the offline check runs
            // directly.
            if (HasInternetConnection)
            {
                try
                {
                    var (authenticationResponse, httpStatus) = await API.Login(username, password);
                    // Only a 200 status with a body counts as success; any other status shows the
                    // server's message, or the generic invalid-credentials text when it sent none.
                    if (httpStatus == 200 && authenticationResponse != null)
                    {
                        // A new 16-byte random salt is used on each online sign-in, so the stored
                        // hash changes every time even for the same password.
                        return await CompleteSignInAsync(authenticationResponse, username, HashPassword(password, RandomNumberGenerator.GetBytes(16)));
                    }

                    LocalDiagnostics.LogEvent($"Sign in refused for {username}: {httpStatus}");
                    return string.IsNullOrEmpty(authenticationResponse?.Message) ? AppResources.InvalidLoginCredentials : authenticationResponse.Message;
                }
                catch (HttpRequestException ex)
                {
                    // Only HttpRequestException falls through to the offline check; any other
                    // exception reaches the outer handler and returns the unreachable-server
                    // message.
                    Logging.LogException(ex);
                }
            }

            return await SignInOfflineAsync(username, password);
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
            return AppResources.UnableToReachAuthenticationServer;
        }
        finally
        {
            // IsBusy is cleared on every return path, including the early returns inside the try.
            IsBusy = false;
        }
    }

    private async Task<string> CompleteSignInAsync(AuthenticationResponse authenticationResponse, string username, string passwordHash)
    {
        // The database has to be opened before UserDatabase is read or written below.
        await DatabaseService.InitDatabase(username);

        if (!string.IsNullOrEmpty(authenticationResponse.ClientLogoUrl))
        {
            await SaveClientLogoAsync(username, authenticationResponse.ClientLogoUrl);
        }

        // The configuration is rebuilt from the server response, so fields kept only on this
        // device are copied back from the previous row next.
        var configuration = Mapper.ToDatabase(authenticationResponse, username, passwordHash, authenticationResponse.ClientLogoUrl, Guid.NewGuid());

        // keep what this device recorded for the user on an earlier sign-in
        var previous = await UserDatabase.ReadConfigurationAsync();
        if (previous != null)
        {
            configuration.LastSyncDateTime = previous.LastSyncDateTime;
            configuration.LastSuccessfulUserSyncDateTime = previous.LastSuccessfulUserSyncDateTime;
            configuration.HideDataColletorsFromAppsList = previous.HideDataColletorsFromAppsList;
            configuration.ClearUnreadDateTime = previous.ClearUnreadDateTime;
            configuration.CurrentWorkflowDate = previous.CurrentWorkflowDate;
            // OR-ing keeps a support log request that is still pending from an earlier session; a
            // true value from the server is kept as well.
            configuration.SendSupportLog |= previous.SendSupportLog;
        }

        await UserDatabase.InsertOrReplaceAsync(configuration);

        RememberSignIn(configuration);
        LocalDiagnostics.LogEvent($"Signed in {username}");

        // The id comes from the configuration just stored; SignIn passes it back to the caller.
        return configuration.LastLoginID.ToString();
    }

    private async Task<string> SignInOfflineAsync(string username, string password)
    {
        // Without a database from an earlier sign-in there is no hash to check against, so the
        // reply is the unreachable-server message rather than invalid credentials.
        if (!StorageService.HasDatabasePath(username))
        {
            return AppResources.UnableToReachAuthenticationServer;
        }

        await DatabaseService.InitDatabase(username);
        var configuration = await UserDatabase.ReadConfigurationAsync();

        // The stored value has the form "salt:hash". Split always returns at least one element, so
        // a value without ':' makes the whole string the salt.
        var salt = configuration?.PasswordHash?.Split(':')[0];
        // The password is hashed again with the stored salt and the whole "salt:hash" string is
        // compared. For example, "S:H" matches only when PBKDF2 of the typed password with the
        // decoded S yields H.
        if (salt == null || configuration.PasswordHash != HashPassword(password, Convert.FromBase64String(salt)))
        {
            // The database opened above is closed again when the check fails.
            DatabaseService.CloseDatabase();
            return AppResources.InvalidLoginCredentials;
        }

        RememberSignIn(configuration);
        LocalDiagnostics.LogEvent($"Signed in {username} offline");

        return configuration.LastLoginID.ToString();
    }

    private async Task SaveClientLogoAsync(string username, string logoUrl)
    {
        try
        {
            var logo = await API.DownloadFileAsync(logoUrl);
            // Only a non-empty download is saved; a null or zero-length result leaves any earlier
            // logo in place.
            if (logo?.Length > 0)
            {
                StorageService.SaveClientLogoImage(username, logo);
            }
        }
        catch (Exception ex)
        {
            // Errors are logged and not rethrown, so a failed logo download does not stop the
            // sign-in.
            Logging.LogException(ex);
        }
    }

    private static void RememberSignIn(Models.Database.Configuration configuration)
    {
        ApplicationVariable.LastSuccessfulLogin = Mapper.ToDomain(configuration);
        ApplicationVariable.UserDocumentReadMessage = configuration.DocumentReadMessage;
        ApplicationVariable.PhotoCompressionLevel = configuration.PhotoCompression;
        // A null maximum video length is stored as 0.
        ApplicationVariable.VideoMaxLengthInSeconds = configuration.VideoMaxLengthInSeconds ?? 0;
    }

    /// <summary>
    /// PBKDF2 with SHA-256, 600000 iterations and a 32-byte output.
    /// </summary>
    private static string HashPassword(string password, byte[] salt)
    {
        var hash = Rfc2898DeriveBytes.Pbkdf2(password, salt, 600000, HashAlgorithmName.SHA256, 32);
        // With a 16-byte salt the result is a 24-character Base64 salt, a colon and a 44-character
        // Base64 hash.
        return $"{Convert.ToBase64String(salt)}:{Convert.ToBase64String(hash)}";
    }

    #endregion
}
