/*
 * Tests drive the records list through AppSession commands and check the returned screen dump.
 * SignedIn opens the Incident Report list as the admin account, and AddIncidentReport fills in and
 * submits one record, then waits until its row shows as sent. The server is shared by the whole
 * class, so each Incident Report test puts its records in a different month and types that month
 * into the search bar, which leaves only its own rows. Tests that need a second device or user
 * call NewDevice and sign in again against the same server.
 */
using System.IO.Compression;

namespace MitaNex.Mobile.Tests;

/// <summary>
/// A data collector's records list (Incident Report) as a phone user runs it: rows, search, sort, opening a record, its
/// properties, and the swipe actions forward, e-mail, copy, remove and delete; the inbox of records another user forwarded.
/// </summary>
[Collection("App")]
public class RecordsListTests : IClassFixture<AppServer>
{
    /// <summary>
    /// Automation id of the records collection view, used by the swipe and item commands.
    /// </summary>
    private const string List = "formSubmissionListCollectionView";
    private readonly AppServer _server;

    public RecordsListTests(AppServer server)
    {
        _server = server;
    }

    [Fact]
    public void Rows_show_their_headers_and_status_and_are_searched_sorted_and_opened()
    {
        using var session = SignedIn();
        // Severity item 1 is shown as "Serious" and item 0 as "Minor", as the helper's final wait
        // expects.
        AddIncidentReport(session, "Ladder slipped at gate 3", "2026-03-02", 1);
        AddIncidentReport(session, "Van scraped bollard", "2026-03-03", 0);

        // this test's records are the ones of March; the newest shows first
        var screen = session.Run("type mitaNexSearchBar March");
        // With the default sort the newer Minor record is row 0.
        Assert.Contains("list, 2 items:\n    0: image File: cloud_green.png | [PropertiesTapHotspot] button \"\" | \"Minor\" | \"March 03 2026 10:30\"", screen);
        Assert.Contains("list, 1 item:", session.Run("type mitaNexSearchBar March 02"));
        // An empty search shows every record again, so the list is no longer exactly one item.
        Assert.DoesNotContain("list, 1 item:", session.Run("type mitaNexSearchBar"));

        // After the second sort option is chosen it carries the checkmark, and the older Serious
        // record moves to row 0.
        screen = session.Run("type mitaNexSearchBar March", "tap sort_order_ascending.png", "tap on 2nd sort", "tap sort_order_ascending.png");
        Assert.Contains("\"on 2nd sort\"\n  image File: checkmark_accessory_red.png\n  \"on 3rd sort\"", screen);
        Assert.Contains("0: image File: cloud_green.png | [PropertiesTapHotspot] button \"\" | \"Serious\" | \"March 02 2026 10:30\"", screen);

        // Back leaves the sort options; item 0 then opens that record's detail page.
        screen = session.Run("back", "item " + List + " 0");
        Assert.Contains("== page DataCollectorSubmissionDetailPage \"Incident Report\"", screen);
        Assert.Contains("\"Ladder slipped at gate 3\"", screen);
    }

    [Fact]
    public void A_date_sort_puts_a_record_without_the_date_first()
    {
        using var session = AppSession.Start(_server);
        session.SignIn();
        session.OpenApp("Site Inspection");
        var date = DateTime.Today.AddDays(-2);
        // Save & Exit stores both records without sending them, which is why their rows show
        // cloud_red.png. Only the second record has an inspection date.
        session.Run("toolbar New", "type Inspector Una Undated", "back", "answer Save & Exit",
            "toolbar New", "tap Inspection date: *", $"answer {date:yyyy-MM-dd}", "type Inspector Dana Dated", "back", "answer Save & Exit");
        Assert.Contains($"0: image File: cloud_red.png | [PropertiesTapHotspot] button \"\" | \"{date:MMMM dd yyyy}\" | \"Dana Dated\"", session.Run("type mitaNexSearchBar Dated"));

        var screen = session.Run("tap sort_order_ascending.png", "tap on 2nd sort");
        // Under the date sort, the record with no date comes before the dated one.
        Assert.Contains("0: image File: cloud_red.png | [PropertiesTapHotspot] button \"\" | \"Una Undated\"", screen);
    }

    [Fact]
    public void A_submitted_record_opened_from_its_row_is_edited_and_resubmitted()
    {
        using var session = AppSession.Start(_server);
        session.SignIn();
        session.OpenApp("Site Inspection");
        var date = DateTime.Today.AddDays(-2);
        session.SubmitSiteInspection($"{date:yyyy-MM-dd}", 1, "Rita Resubmit");
        session.WaitFor($"cloud_green.png | [PropertiesTapHotspot] button \"\" | \"Riverside Works\" | \"{date:MMMM dd yyyy}\" | \"Rita Resubmit\"");

        // Opens the submitted record from its row, changes the inspector name and submits it
        // again.
        session.Run("type mitaNexSearchBar Rita Resubmit", "item " + List + " 0", "type Inspector Rita Resubmitted", "tap Submit", "answer Submit");
        session.WaitFor($"cloud_green.png | [PropertiesTapHotspot] button \"\" | \"Riverside Works\" | \"{date:MMMM dd yyyy}\" | \"Rita Resubmitted\"");

        // The resubmission raises the revision number from 1 to 2.
        Assert.Contains("\"Revision No\"\n  \"2\"", session.Run("tap PropertiesTapHotspot"));
    }

    [Fact]
    public void The_status_icon_opens_the_records_properties()
    {
        using var session = SignedIn();
        AddIncidentReport(session, "Pallet blocking fire exit", "2026-04-02", 0);

        var screen = session.Run("type mitaNexSearchBar April", "tap PropertiesTapHotspot");

        Assert.Contains("== page DataCollectorPropertiesPage", screen);
        Assert.Contains("\"April 02 2026 10:30\"", screen);
        // The properties page shows the record's author, status and revision.
        Assert.Contains("\"Author\"\n  \"Priya Patel\"\n  \"Status\"\n  \"Complete\"", screen);
        Assert.Contains("\"Revision No\"\n  \"1\"", screen);
        Assert.Contains("== page DataCollectorSubmissionListPage", session.Run("tap Back"));
    }

    [Fact]
    public void A_forwarded_record_reaches_the_other_users_inbox_which_closes_once_it_is_read()
    {
        using var session = AppSession.Start(_server);
        session.SignIn();
        session.OpenApp("Site Inspection");
        session.Run("toolbar New", "type Inspector Jane Smith", "back", "answer Save & Exit");

        // Forwards row 0 to the user in row 1 of the user list; the row icon then changes to
        // cloud_red_rightarrow.png.
        session.Run("swipe " + List + " 0 Forward", "item appUserList 1", "answer Yes");
        Assert.Contains("cloud_red_rightarrow.png | [PropertiesTapHotspot] button \"\" | \"Jane Smith\"", session.WaitFor("cloud_red_rightarrow.png"));

        session.NewDevice();
        // The recipient's home list gains a "New Records Received" app holding the forwarded
        // record.
        Assert.Contains("\"New Records Received\"", session.SignIn("admin@mitanex", "Admin2026!"));
        var screen = session.OpenApp("New Records Received");
        Assert.Contains("\"Site Inspection\" | \"Jane Smith\"", screen);
        Assert.Contains("[TitleLabel] \"Site Inspection\"", session.Run("item " + List + " 0"));

        // Leaving the inbox with "Exit only" and confirming closes it, so it disappears from the
        // home list.
        screen = session.Run("tap Back", "answer Exit only", "answer Yes");
        Assert.Contains("== page MainPagePhone", screen);
        Assert.DoesNotContain("New Records Received", screen);
    }

    [Fact]
    public void Email_offers_the_servers_reports_and_the_plain_email()
    {
        using var session = SignedIn();
        // The photo path attaches an image to the record, which supplies the zip entry checked
        // below.
        AddIncidentReport(session, "Van scraped bollard", "2026-05-02", 0, Path.Combine(AppContext.BaseDirectory, "signature_template.png"));

        var screen = session.Run("type mitaNexSearchBar May", "swipe " + List + " 0 Email");
        // The action sheet lists the server's reports and then the plain email option.
        Assert.Contains("actionsheet: \"Select Report To Email\" [Cancel] [Incident report] [Your mobile app", screen);
        Assert.Contains("email: subject \"Incident Report\", attachments generated_report.pdf", session.Run("answer Incident report"));

        screen = session.Run("swipe " + List + " 0 Email", "answer Your mobile app");
        Assert.Contains("email: subject \"Incident Report\", body \"<html>", screen);
        Assert.Contains("Van scraped bollard", screen);
        Assert.Contains("attachments tempfiles.zip", screen);
        // The zip is read from the session's files folder, and its only entry's name must appear
        // in the body after a <br/>.
        using var zip = ZipFile.OpenRead(Path.Combine(session.Home, "files", "tempfiles.zip"));
        Assert.Contains($"<br/>{Assert.Single(zip.Entries).Name}", screen);
    }

    [Fact]
    public void Copy_adds_a_not_completed_copy_with_the_copyable_fields()
    {
        using var session = SignedIn();
        AddIncidentReport(session, "Loose handrail", "2026-06-02", 1);

        var screen = session.Run("type mitaNexSearchBar June", "swipe " + List + " 0 Copy");

        Assert.Contains("list, 2 items", screen);
        // The copy is unsent, as cloud_red.png shows, and keeps the severity and date of the
        // original.
        Assert.Contains("cloud_red.png | [PropertiesTapHotspot] button \"\" | \"Serious\" | \"June 02 2026 10:30\"", screen);
    }

    [Fact]
    public void Remove_takes_a_record_off_the_server_while_delete_only_hides_it_here()
    {
        using var session = SignedIn();
        AddIncidentReport(session, "Ladder slipped at gate 3", "2026-07-02", 1);
        AddIncidentReport(session, "Van scraped bollard", "2026-07-03", 0);
        session.Run("type mitaNexSearchBar July");

        // Answering No leaves the row where it was; the second swipe confirms.
        session.Run("swipe " + List + " 0 Remove", "answer No");
        var screen = session.Run("swipe " + List + " 0 Remove", "answer Yes");
        Assert.Contains("list, 1 item:", screen);
        // The newer Minor record was row 0 and is the one removed.
        Assert.DoesNotContain("\"Minor\"", screen);
        // Delete hides the remaining Serious record from this device only.
        Assert.Contains("list, 0 items", session.Run("swipe " + List + " 0 Delete", "answer Yes"));
        // The test waits for a sync so the removal has reached the server before a new device
        // signs in.
        session.WaitFor("Last updated");

        // the same user on a new phone gets what the server holds
        session.NewDevice();
        session.SignIn("admin@mitanex", "Admin2026!");
        session.OpenApp("Incident Report");
        screen = session.Run("type mitaNexSearchBar July");
        // The deleted record is still on the server, while the removed one is gone.
        Assert.Contains("\"Serious\" | \"July 02 2026 10:30\"", screen);
        Assert.DoesNotContain("\"Minor\"", screen);
    }

    /// <summary>Admin, who may use Incident Reports from the start of the day, on its records list.</summary>
    private AppSession SignedIn()
    {
        var session = AppSession.Start(_server);
        session.SignIn("admin@mitanex", "Admin2026!");
        session.OpenApp("Incident Report");
        return session;
    }

    private static void AddIncidentReport(AppSession session, string what, string date, int severity, string photo = null)
    {
        // Fills the three required fields. The time is always 10:30, and the severity argument is
        // the index of the item in the options list.
        session.Run("toolbar New", "tap What happened?: *", $"type NoteEditor {what}", "tap Done",
            "tap When: *", $"answer {date}", "answer 10:30", "tap Severity: *", $"item optionsList {severity}");
        if (photo != null)
        {
            // The file is picked before the photo field is opened and "Take a new photo" is
            // answered.
            session.Run($"pick {photo}", "tap Photos:", "answer Take a new photo");
        }
        session.Run("tap Submit");
        // The date is parsed from yyyy-MM-dd and reformatted the way the list shows it; a severity
        // of 0 is expected as "Minor" and any other value as "Serious".
        session.WaitFor($"cloud_green.png | [PropertiesTapHotspot] button \"\" | \"{(severity == 0 ? "Minor" : "Serious")}\" | \"{DateTime.Parse(date):MMMM dd yyyy} 10:30\"");
    }
}
