/*
 * Each test drives the app through AppSession's text commands, mostly on a new device against this
 * class's shared AppServer and once against a server of its own started from an edited seed. It
 * then checks the printed screen, files under session.Home, or values the app keeps in
 * ApplicationVariable. The "App" collection makes xunit run these tests one at a time with other
 * classes in that collection. That matters because AppSession sets process-wide environment
 * variables and the assertions read static app state.
 */
using System.Text.RegularExpressions;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Repository;

namespace MitaNex.Mobile.Tests;

/// <summary>
/// The user's account on the device: password help, the hidden admin page's profile deletion, log out, change user,
/// the logout time on resume, and the display preferences of the home page's options.
/// </summary>
[Collection("App")]
public class AccountTests : IClassFixture<AppServer>
{
    /// <summary>
    /// A single server instance is used by every test in the class, so changes one test makes there
    /// can be seen by the tests that run after it.
    /// </summary>
    private readonly AppServer _server;

    public AccountTests(AppServer server)
    {
        _server = server;
    }

    [Fact]
    public void A_changed_password_signs_in_and_the_old_one_is_refused()
    {
        using var session = AppSession.Start(_server);
        // The password reset page offers a choice, and "Change password" opens the form that needs
        // the old password and the new one twice.
        session.Run("tap PasswordResetButton", "tap Change password", "type UsernameEntry sam.green", "type OldPasswordEntry Crew2026!",
            "type NewPasswordEntry Green-2026!", "type NewPasswordConfirmEntry Green-2026!");

        Assert.Contains("[Message] \"Your password has been changed\"", session.Run("tap SubmitButton"));

        // Back and the Cancel toolbar item lead to the sign-in page, where the old password must
        // now fail.
        var screen = session.Run("back", "toolbar Cancel", "type UsernameEntry sam.green", "type PasswordEntry Crew2026!", "tap SignInButton");
        Assert.Contains("message: Incorrect username or password", screen);
        // Start(_server) with no idiom clears MITANEX_IDIOM, so the device is a phone and a
        // successful sign-in lands on MainPagePhone.
        Assert.Contains("== page MainPagePhone", session.SignIn("sam.green", "Green-2026!"));
    }

    [Fact]
    public void A_forgotten_password_sends_a_reset_code_to_the_users_mobile()
    {
        using var session = AppSession.Start(_server);

        var screen = session.Run("tap PasswordResetButton", "tap Forgotten password", "type UsernameEntry jane.smith",
            "type MobileNoEntry 07700 900101", "tap SubmitButton");

        // The message shows only the last four digits of the number typed: "07700 900101" ends
        // "0101".
        Assert.Contains("[Message] \"A text message with a password reset code has been sent to the mobile number ending 0101\"", screen);
    }

    [Fact]
    public void Deleting_a_profile_on_the_admin_page_clears_the_users_storage_and_the_next_sign_in_is_a_first_one()
    {
        using var session = AppSession.Start(_server);
        session.SignIn();
        // Typing admin@mitanex as the user name and then tapping the logo five times opens the
        // hidden admin page. UserNameEntry, with a capital N, is that page's own entry and differs
        // from the sign-in page's UsernameEntry.
        session.Run("tap Log Out", "answer Confirm", "type UsernameEntry admin@mitanex",
            "tap LogoImage", "tap LogoImage", "tap LogoImage", "tap LogoImage", "tap LogoImage", "type UserNameEntry jane.smith");

        Assert.Contains("alert: \"Deleted\"", session.Run("tap Delete from Storage"));
        session.Run("answer Ok", "toolbar Close");
        // No file or folder whose name contains jane.smith may remain anywhere under the device's
        // home.
        Assert.Empty(Directory.GetFileSystemEntries(session.Home, "*jane.smith*", SearchOption.AllDirectories));

        // the library's documents are on the device no more: they are offered again
        session.Run("type UsernameEntry jane.smith", "type PasswordEntry Field2026!", "tap SignInButton");
        session.WaitFor("New Documents Available");
    }

    [Fact]
    public void Log_out_and_change_user_return_to_the_sign_in_page_for_the_user()
    {
        using var session = AppSession.Start(_server);
        session.SignIn();

        // Cancel on the confirmation keeps the user on the home page, and only Confirm logs out.
        Assert.Contains("== page MainPagePhone", session.Run("tap Log Out", "answer Cancel"));
        var screen = session.Run("tap Log Out", "answer Confirm");
        Assert.Contains("== page LoginPage", screen);
        Assert.Contains("[UsernameEntry] entry \"jane.smith\"", screen);
        // After logging out, the sign-in page keeps the last user name, but the app's current user
        // name is empty.
        Assert.Equal(string.Empty, ApplicationVariable.CurrentUserName);

        // another user on this phone may change to the users whose data is on it
        session.SignIn("tom.baker", "Crew2026!");
        // The trailing newline shows the sheet ends after jane.smith. The signed-in tom.baker is
        // not offered, and the device is the same one, so jane's data is still on it.
        Assert.Contains("actionsheet: \"Select A User Name\" [Cancel] [jane.smith]\n", session.Run("tap Options", "tap Change user"));
        screen = session.Run("answer jane.smith");
        Assert.Contains("== page LoginPage", screen);
        Assert.Contains("[UsernameEntry] entry \"jane.smith\"", screen);
    }

    [Fact]
    public void Resuming_after_the_users_logout_time_signs_the_user_out()
    {
        // the user's logout time is midnight (minutes after midnight: 0)
        var seed = Path.Combine(AppContext.BaseDirectory, "Data", "seed-logout.json");
        // Every "DeviceLogoutTimeMinutes" number in the seed is set to 0, and the result is
        // written to a new seed file next to it.
        File.WriteAllText(seed, Regex.Replace(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "seed.json")),
            @"""DeviceLogoutTimeMinutes"": \d+", "\"DeviceLogoutTimeMinutes\": 0"));
        using var session = AppSession.Start(seed);
        session.SignIn("sam.green", "Crew2026!");

        // Resuming straight after sleep stays on the home page, because the phone never slept past
        // the logout time.
        Assert.Contains("== page MainPagePhone", session.Run("sleep", "resume"));
        session.Run("sleep");
        // the phone stays asleep past midnight
        session.Wait(DependencyService.Get<IDatabaseService>().Database.SetOnSleepDateTimeAsync(DateTime.Now.AddDays(-1)).ContinueWith(_ => true));
        Assert.Contains("== page LoginPage", session.Run("resume"));
    }

    [Fact]
    public void Options_show_and_hide_memory_use_and_switch_a_tablets_orientation()
    {
        // "Tablet" sets MITANEX_IDIOM, so this device is a tablet and the orientation option
        // appears in Options.
        using var session = AppSession.Start(_server, "Tablet");
        session.SignIn();

        session.Run("tap Options", "tap Show memory use");
        session.WaitFor("[SyncStatus] \"Memory Usage:");
        session.Run("tap Options", "tap Hide memory use", "refresh appList");
        session.WaitFor("Last updated");
        // After hiding memory use, the test waits for the refreshed status and then waits 2.5
        // seconds more, so any memory line would have had time to come back.
        Assert.DoesNotContain("Memory Usage", session.Run("wait 2500"));

        var screen = session.Run("tap Options", "tap Switch to portrait", "answer OK");
        Assert.Contains("== page LoginPage", screen);
        Assert.Contains("(the app has quit)", screen);
        // Switching orientation quits the app and stores the new orientation.
        Assert.Equal("Portrait", ApplicationVariable.AndroidTabletScreenOrientation);
    }
}
