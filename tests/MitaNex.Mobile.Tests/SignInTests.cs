/*
 * Tests the login page through AppSession: a successful sign-in, a wrong password, offline sign-in
 * against the stored hash, a missing password, an unsupported app version and the hidden API
 * picker. The tests read ApplicationVariable and the user database directly to check what a
 * sign-in stored. The offline test switches off network access and restores it in a finally block,
 * because the other tests of the collection run after it.
 */
using Microsoft.Maui.Networking;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Repository;

namespace MitaNex.Mobile.Tests;

[Collection("App")]
public class SignInTests : IClassFixture<AppServer>
{
    private readonly AppServer _server;

    public SignInTests(AppServer server)
    {
        _server = server;
    }

    [Fact]
    public void The_right_password_opens_the_home_page_and_remembers_the_user()
    {
        using var session = AppSession.Start(_server);

        var screen = session.SignIn();

        Assert.Contains("== page MainPagePhone", screen);
        Assert.Contains("Site Inspection", screen);
        Assert.Equal("jane.smith", ApplicationVariable.LastSuccessfulLogin.UserName);
        // The configuration row written at sign-in keeps the user name and a non-empty token from
        // the server.
        var configuration = session.Wait(DependencyService.Get<IDatabaseService>().Database.ReadConfigurationAsync());
        Assert.Equal("jane.smith", configuration.UserLoginName);
        Assert.False(string.IsNullOrEmpty(configuration.UserToken));
    }

    [Fact]
    public void A_wrong_password_shows_the_servers_message_and_clears_the_password()
    {
        using var session = AppSession.Start(_server);

        var screen = session.Run("type UsernameEntry jane.smith", "type PasswordEntry wrong-password", "tap SignInButton");

        Assert.Contains("== page LoginPage", screen);
        Assert.Contains("message: Incorrect username or password", screen);
        // The password entry is cleared after the refusal.
        Assert.Contains("[PasswordEntry] entry \"\"", screen);
    }

    [Fact]
    public void Without_a_network_the_password_of_the_last_sign_in_opens_the_app_and_a_wrong_one_does_not()
    {
        using var session = AppSession.Start(_server);
        var database = DependencyService.Get<IDatabaseService>();
        session.SignIn();
        var firstHash = session.Wait(database.Database.ReadConfigurationAsync()).PasswordHash;
        // Quitting and restarting brings back the login page for a second sign-in, which writes a
        // new hash.
        session.Run("quit");
        session.Restart();
        session.SignIn();

        // each sign-in stores the password hashed with a new salt
        Assert.NotEqual(firstHash, session.Wait(database.Database.ReadConfigurationAsync()).PasswordHash);

        session.Run("quit");
        session.Restart();
        // With no network the app skips the server, so both attempts below are checked against the
        // hash stored by the last online sign-in.
        Connectivity.SetNetworkAccess(NetworkAccess.None);
        try
        {
            // A password that differs from the stored one is refused offline with the
            // invalid-credentials message.
            Assert.Contains("message: Invalid credentials", session.Run("type UsernameEntry jane.smith", "type PasswordEntry Field2025!", "tap SignInButton"));
            Assert.Contains("== page MainPagePhone", session.SignIn());
        }
        finally
        {
            // Network access is restored even when an assert fails.
            Connectivity.SetNetworkAccess(NetworkAccess.Internet);
        }
    }

    [Fact]
    public void Signing_in_without_a_password_asks_for_the_credentials()
    {
        using var session = AppSession.Start(_server);

        var screen = session.Run("type UsernameEntry jane.smith", "tap SignInButton");

        // With no password entered, the app shows an alert instead of trying to sign in.
        Assert.Contains("alert: \"User Authentication\"", screen);
        Assert.DoesNotContain("MainPagePhone", session.Run("answer Dismiss"));
    }

    [Fact]
    public void An_unsupported_app_version_is_told_to_upgrade_and_cannot_sign_in()
    {
        // Writes a separate seed whose minimum and latest versions are raised, so the running app
        // is below the minimum; AppSession.Start(seed) runs a server built from that seed.
        var seed = Path.Combine(AppContext.BaseDirectory, "Data", "seed-minimum-3.json");
        File.WriteAllText(seed, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "seed.json"))
            .Replace("\"MinimumVersion\": \"2.0.0\"", "\"MinimumVersion\": \"3.0.0\"").Replace("\"LatestVersion\": \"2.26.8\"", "\"LatestVersion\": \"3.0.0\""));
        using var session = AppSession.Start(seed);

        // the version check answers while the app starts
        session.WaitFor("please update");
        // the alert takes every touch until it is answered: signing in past it is refused
        Assert.Contains("! the alert", session.Run("type UsernameEntry jane.smith"));
        Assert.Contains("! the alert", session.Run("tap SignInButton"));

        var screen = session.Run("answer OK", "type UsernameEntry jane.smith", "type PasswordEntry Field2026!", "tap SignInButton");

        // The sign-in attempt is refused as not supported and the login page stays on screen.
        Assert.Contains("not supported", screen);
        Assert.Contains("== page LoginPage", screen);
    }

    [Fact]
    public void The_hidden_admin_page_chooses_an_api_that_still_points_at_this_machine()
    {
        using var session = AppSession.Start(_server);

        // Five taps on the logo, with the admin account's name entered, open the hidden admin
        // page.
        session.Run("type UsernameEntry admin@mitanex", "tap LogoImage", "tap LogoImage", "tap LogoImage", "tap LogoImage", "tap LogoImage");
        var screen = session.Run("type APIPicker DEV", "tap Confirm");

        Assert.Contains("[APIInstanceLabel] \"DEV\"", screen);
        // The chosen API still uses this test server's URL, without its trailing slash.
        Assert.Equal(session.Server.ApiUrl.TrimEnd('/'), ApplicationVariable.APIUrl);
        Assert.Contains("== page MainPagePhone", session.SignIn("admin@mitanex", "Admin2026!"));
    }
}
