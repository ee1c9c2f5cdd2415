namespace MitaNex.Mobile.Tests;

/// <summary>
/// A data collector's records list (Incident Report) as a phone user runs it: rows, search, sort, opening a record, its
/// properties, and the swipe actions forward, e-mail, copy, remove and delete; the inbox of records another user forwarded.
/// </summary>
[Collection("App")]
public class RecordsListTests
{
    private const string List = "formSubmissionListCollectionView";

    [Fact]
    public void Rows_show_their_headers_and_status_and_are_searched_sorted_and_opened()
    {
        using var session = SignedInWithTwoRecords();

        var screen = session.Run("show");
        Assert.Contains("cloud_green.png | [PropertiesTapHotspot] button \"\" | \"Serious\" | \"December 09 2026 10:30\"", screen);
        Assert.Contains("list, 2 items", screen);
        Assert.Contains("list, 1 item:", screen = session.Run("type mitaNexSearchBar minor"));
        Assert.DoesNotContain("Serious", screen);
        Assert.Contains("list, 2 items", session.Run("type mitaNexSearchBar"));

        screen = session.Run("tap sort_order_ascending.png", "tap on 1st sort", "tap sort_order_ascending.png");
        Assert.Contains("\"on 1st sort\"\n  image File: checkmark_accessory_red.png\n  \"on 2nd sort\"", screen);
        Assert.True(screen.IndexOf("\"Minor\"", StringComparison.Ordinal) < screen.IndexOf("\"Serious\"", StringComparison.Ordinal), screen);

        screen = session.Run("back", "tap Serious");
        Assert.Contains("== page DataCollectorSubmissionDetailPage \"Incident Report\"", screen);
        Assert.Contains("\"Ladder slipped at gate 3\"", screen);
    }

    [Fact]
    public void The_status_icon_opens_the_records_properties()
    {
        using var session = SignedInWithTwoRecords();

        var screen = session.Run("tap PropertiesTapHotspot");

        Assert.Contains("== page DataCollectorPropertiesPage", screen);
        Assert.Contains("\"Author\"\n  \"Priya Patel\"\n  \"Status\"\n  \"Complete\"", screen);
        Assert.Contains("\"Revision No\"\n  \"1\"", screen);
        Assert.Contains("== page DataCollectorSubmissionListPage", session.Run("tap Back"));
    }

    [Fact]
    public void A_forwarded_record_reaches_the_other_users_inbox_which_closes_once_it_is_read()
    {
        using var session = AppSession.Start();
        session.SignIn();
        OpenApp(session, "Site Inspection");
        session.Run("toolbar New", "type Inspector Jane Smith", "back", "answer Save & Exit");

        session.Run("swipe " + List + " 0 Forward", "item appUserList 1", "answer Yes");
        Assert.Contains("cloud_red_rightarrow.png | [PropertiesTapHotspot] button \"\" | \"Jane Smith\"", session.WaitFor("cloud_red_rightarrow.png"));

        session.NewDevice();
        Assert.Contains("\"New Records Received\"", session.SignIn("admin@mitanex", "Admin2026!"));
        var screen = OpenApp(session, "New Records Received");
        Assert.Contains("\"Site Inspection\" | \"Jane Smith\"", screen);
        Assert.Contains("[TitleLabel] \"Site Inspection\"", session.Run("item " + List + " 0"));

        screen = session.Run("tap Back", "answer Exit only", "answer Yes");
        Assert.Contains("== page MainPagePhone", screen);
        Assert.DoesNotContain("New Records Received", screen);
    }

    [Fact]
    public void Email_offers_the_servers_reports_and_the_plain_email()
    {
        using var session = SignedInWithTwoRecords();

        var screen = session.Run("swipe " + List + " 0 Email");
        Assert.Contains("actionsheet: \"Select Report To Email\" [Cancel] [Incident report] [Your mobile app", screen);
        Assert.Contains("email: subject \"Incident Report\", attachments generated_report.pdf", session.Run("answer Incident report"));

        screen = session.Run("swipe " + List + " 0 Email", "answer Your mobile app");
        Assert.Contains("email: subject \"Incident Report\", body \"<html>", screen);
        Assert.Contains("Van scraped bollard", screen);
        Assert.Contains("attachments tempfiles.zip", screen);
    }

    [Fact]
    public void Copy_adds_a_not_completed_copy_with_the_copyable_fields()
    {
        using var session = SignedInWithTwoRecords();

        var screen = session.Run("swipe " + List + " 1 Copy");

        Assert.Contains("list, 3 items", screen);
        Assert.Contains("cloud_red.png | [PropertiesTapHotspot] button \"\" | \"Serious\"", screen);
    }

    [Fact]
    public void Remove_takes_a_record_off_the_server_while_delete_only_hides_it_here()
    {
        using var session = SignedInWithTwoRecords();

        session.Run("swipe " + List + " 0 Remove", "answer No");
        var screen = session.Run("swipe " + List + " 0 Remove", "answer Yes");
        Assert.Contains("list, 1 item:", screen);
        Assert.DoesNotContain("\"Minor\"", screen);
        Assert.Contains("list, 0 items", session.Run("swipe " + List + " 0 Delete", "answer Yes"));
        session.WaitFor("Last updated");

        // the same user on a new phone gets what the server holds
        session.NewDevice();
        session.SignIn("admin@mitanex", "Admin2026!");
        screen = OpenApp(session, "Incident Report");
        Assert.Contains("\"Serious\"", screen);
        Assert.DoesNotContain("\"Minor\"", screen);
    }

    /// <summary>Admin, who may use Incident Reports from the start of the day, with two of them made on the phone.</summary>
    private static AppSession SignedInWithTwoRecords()
    {
        var session = AppSession.Start();
        session.SignIn("admin@mitanex", "Admin2026!");
        OpenApp(session, "Incident Report");
        AddIncidentReport(session, "Ladder slipped at gate 3", "2026-12-09", "10:30", 1);
        AddIncidentReport(session, "Van scraped bollard", "2026-12-08", "08:15", 0);
        return session;
    }

    private static string OpenApp(AppSession session, string app)
    {
        // unread alerts are read before any app opens
        session.Run($"tap {app}", "answer OK", "item AllAlertsList 0", "item AllAlertsList 1", "back");
        return session.Run($"tap {app}");
    }

    private static void AddIncidentReport(AppSession session, string what, string date, string time, int severity)
    {
        session.Run("toolbar New", "tap What happened?: *", $"type NoteEditor {what}", "tap Done",
            "tap When: *", $"answer {date}", $"answer {time}", "tap Severity: *", $"item optionsList {severity}", "tap Submit");
        session.WaitFor("cloud_green.png | [PropertiesTapHotspot] button \"\" | \"" + (severity == 0 ? "Minor" : "Serious"));
    }
}
