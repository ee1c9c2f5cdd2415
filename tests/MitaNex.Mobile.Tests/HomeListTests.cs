/*
 * Tests the home app list end to end through an AppSession, which runs scripted commands such as
 * "tap", "swipe", "item", "answer" and "refresh" and returns a text dump of the screen that the
 * asserts search. The tests cover assigning an app to users, the data collectors a tablet lists,
 * phone and tablet navigation, receiving another user's record, the loss of the server, sort
 * orders, support logs and the sync log. All but one test use the class's shared AppServer, so
 * data written by one test can be seen by the others. The sort test restores the order that the
 * other tests expect.
 */
using System.Text.RegularExpressions;
using MitaNex.Mobile.Interfaces;
using MitaNex.Mobile.Models.API.ResponseModel;
using Newtonsoft.Json.Linq;

namespace MitaNex.Mobile.Tests;

/// <summary>
/// Classes in the "App" collection are run one after another by xUnit, and IClassFixture gives
/// every test in this class the same AppServer instance.
/// </summary>
[Collection("App")]
public class HomeListTests : IClassFixture<AppServer>
{
    private readonly AppServer _server;

    public HomeListTests(AppServer server)
    {
        _server = server;
    }

    [Fact]
    public void An_app_assigned_by_swiping_its_row_reaches_the_picked_users_at_their_next_sync()
    {
        using var session = AppSession.Start(_server);
        session.SignIn("admin@mitanex", "Admin2026!");

        // row 2 is Incident Report; Sam Green (row 1) moves to the top when picked, Tom Baker stays last
        session.Run("swipe appList 2 Assign", "item appUserList 1", "item appUserList 2", "tap Assign", "answer Confirm", "wait 1000");
        // Logging out returns to the login page, so the next SignIn can use another account. Its
        // return value is the home screen dump.
        session.Run("tap Log Out", "answer Confirm");
        var screen = session.SignIn("sam.green", "Crew2026!");

        Assert.Contains("\"Incident Report\"", screen);
    }

    [Fact]
    public void A_tablet_lists_the_other_data_collectors_once_the_primary_one_has_an_entry_today()
    {
        using var session = AppSession.Start(_server, "Tablet");
        // SignIn with no arguments uses the session's default account.
        var before = session.SignIn();
        // a library folder that takes records offers only the data collectors the home list shows
        session.OpenApp("Health and Safety Library");
        // ReplaceLineEndings makes the "\n" in the expected text match whatever line ending the
        // dump uses.
        var popup = session.Run("tap Site records", "toolbar New").ReplaceLineEndings("\n");
        // The popup's title is followed directly by Site Inspection and nothing else.
        Assert.Contains("\"Please select a data collector\"\n  \"Site Inspection\"", popup);
        Assert.DoesNotContain("\"Incident Report\"", popup);

        session.Run("back");
        session.OpenApp("Site Inspection");
        // Submits a Site Inspection record today and forwards it to the user in row 2. The primary
        // collector then has an entry today, so the list that comes back includes Incident Report.
        var after = session.Run("tap New", "tap SubmitButtonToolbarItem", "answer Forward", "item appUserList 2", "answer Yes");

        Assert.Contains("\"Site Inspection\"", before);
        Assert.DoesNotContain("\"Incident Report\"", before);
        Assert.Contains("\"Incident Report\"", after);
    }

    [Fact]
    public void A_phone_pushes_the_tapped_app_and_a_tablet_shows_it_beside_the_app_list()
    {
        using (var phone = AppSession.Start(_server))
        {
            phone.SignIn();
            var screen = phone.OpenApp("Site Inspection");
            // StartsWith checks that the pushed records page is the first page in the phone's
            // dump, with New on its toolbar.
            Assert.StartsWith("== page DataCollectorSubmissionListPage in NavigationPage \"Site Inspection\"\n  toolbar: New", screen.ReplaceLineEndings("\n"));
            Assert.Contains("== page MainPagePhone", phone.Run("back"));
        }

        using var tablet = AppSession.Start(_server, "Tablet");
        tablet.SignIn();
        var detail = tablet.OpenApp("Health and Safety Library").ReplaceLineEndings("\n");

        // The app list page comes first, followed by any number of its indented lines, then the
        // detail page. On a tablet both pages are on screen together.
        Assert.Matches("== page AppListPage \"Apps\"(\n  .*)*\n== page DocumentDistributorItemDetailPage in NavigationPage \"Health and Safety Library\"", detail);
        Assert.Contains("1: \"Site Safety Rules\"", detail);
    }

    [Fact]
    public void A_record_another_user_submitted_arrives_and_a_stopped_server_gives_the_connection_message()
    {
        // Started without the shared fixture, so this session gets a server of its own, which the
        // test stops later without affecting the other tests.
        using var session = AppSession.Start();
        session.SignIn("admin@mitanex", "Admin2026!");
        session.OpenApp("Site Inspection");
        // the inspection date may lie up to 14 days back
        var date = DateTime.Today.AddDays(-2);
        // The entry field takes yyyy-MM-dd, while the list shows the same day as "MMMM dd yyyy".
        session.SubmitSiteInspection($"{date:yyyy-MM-dd}", 0, "Rory Arrival");
        // The green cloud icon is the row state the tests wait for once a record has been
        // submitted.
        session.WaitFor("cloud_green.png");

        // A new device signs in against the same server, so the record reaches the list only by
        // syncing.
        session.NewDevice();
        session.SignIn();
        Assert.Contains($"\"Northgate Depot\" | \"{date:MMMM dd yyyy}\" | \"Rory Arrival\"", session.OpenApp("Site Inspection"));

        // a pull after the records page was open syncs, and so does the next one
        session.Run("back", "refresh appList");
        // The test method is synchronous, so the server's asynchronous dispose runs on the thread
        // pool and the test blocks until it finishes.
        Task.Run(() => session.Server.DisposeAsync().AsTask()).GetAwaiter().GetResult();
        session.Run("refresh appList");
        // The wait allows up to 90000 ms for the sync to fail and show its message.
        Assert.Contains("[SyncStatus] \"Unable to sync. An unexpected network error occurred.", session.WaitFor("Unable to sync", 90000));
    }

    [Fact]
    public void Sort_A_to_Z_and_a_manual_sort_are_kept_and_synced()
    {
        using var session = AppSession.Start(_server);
        session.SignIn("admin@mitanex", "Admin2026!");

        AssertOrder(session.Run("tap Options", "tap Sort A to Z"), "Site Inspection", "Health and Safety Library", "Incident Report");
        // The test waits for "Last updated" so that the new sort order has been synced before the
        // new device signs in.
        session.Run("refresh appList");
        session.WaitFor("Last updated");
        session.NewDevice();
        AssertOrder(session.SignIn("admin@mitanex", "Admin2026!"), "Site Inspection", "Health and Safety Library", "Incident Report");

        // the primary data collector stays where it is, and nothing moves above it; the order is kept once the page is left
        session.Run("tap Options", "tap Manual Sort", "drag appList 1 3", "drag appList 3 1", "drag appList 3 2");
        // Leaving the page with back returns the list dump used to check that the manual order was
        // kept.
        AssertOrder(session.Run("back"), "Site Inspection", "Incident Report", "Health and Safety Library");
        session.Run("refresh appList");
        session.WaitFor("Last updated");
        // (the server now holds admin's first order again, which the other tests of the class meet)
        var orders = session.Wait(DependencyService.Get<ICloudAPIClient>().GetAllPagesByFromDateTimeAsync<AppSortOrderModel>(null));
        // Ordered by SortOrder, the server holds app 2 before app 1.
        Assert.Equal([2, 1], orders.OrderBy(o => o.SortOrder).Select(o => o.AppId));
    }

    [Fact]
    public void A_support_log_requested_from_options_reaches_the_server_at_the_next_sync()
    {
        using var session = AppSession.Start(_server);
        session.SignIn();
        var api = DependencyService.Get<ICloudAPIClient>();
        // The local function queries the support-log endpoint on each call, so the count is read
        // fresh before and after the sync.
        JArray Logs() => (JArray)session.Wait(api.Get<object, JObject>(new object(), "api/SupportLogs"))["Results"];
        var before = Logs().Count;

        session.Run("tap Options", "tap Send Support Log", "answer OK", "refresh appList");
        session.WaitFor("Last updated");

        var logs = Logs();
        Assert.Equal(before + 1, logs.Count);
        // The newest entry belongs to the default account and is a zip file.
        Assert.Equal("jane.smith application/zip", $"{logs.Last["Username"]} {logs.Last["MimeType"]}");
    }

    [Fact]
    public void The_sync_log_lists_the_syncs_steps_and_emails_the_diagnostics()
    {
        using var session = AppSession.Start(_server);
        session.SignIn();

        var screen = session.Run("tap SyncStatus");

        Assert.Contains("Syncing Data Collector Apps From Cloud\"", screen);
        // The sync log lists each data collector's version, section count and field count.
        Assert.Contains("Data collector Site Inspection version 3: 4 sections, 23 fields\"", screen);
        Assert.Contains("email: subject \"MitaNex Mobile diagnostics for jane.smith\", attachments diagnostics.zip", session.Run("tap Email"));
    }

    /// <summary>The apps follow one another in this order on the screen's list.</summary>
    private static void AssertOrder(string screen, params string[] apps)
    {
        // Each escaped, quoted name is joined by [^\n]*\n[^\n]*, so every app must be on the line
        // directly after the one before it. For the names A, B and C the pattern is
        // "A"…\n…"B"…\n…"C".
        Assert.Matches(string.Join(@"[^\n]*\n[^\n]*", apps.Select(a => Regex.Escape($"\"{a}\""))), screen.ReplaceLineEndings("\n"));
    }
}
