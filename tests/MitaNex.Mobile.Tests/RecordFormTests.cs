/*
 * Drives a tablet session of the app with scripted commands against a shared server fixture,
 * checking a new Site Inspection form's calculated fields, its conditional hazard section, its
 * linked Incident Reports and its draft recovery. The constructor starts the session and Dispose
 * ends it. Each test first calls OpenNewSiteInspection, which signs in, opens the app and taps
 * New, then returns the screen text that the assertions search.
 */
using MitaNex.Mobile.Repository;

namespace MitaNex.Mobile.Tests;

/// <summary>
/// A new Site Inspection filled in on a tablet : its calculations and branching,
/// its linked Incident Reports, and the draft the app keeps while it is filled in.
/// </summary>
[Collection("App")]
public class RecordFormTests : IClassFixture<AppServer>, IDisposable
{
    /// <summary>
    /// xUnit builds a new class instance for each test, so every test starts on its own tablet
    /// session.
    /// </summary>
    private readonly AppSession _session;

    public RecordFormTests(AppServer server)
    {
        _session = AppSession.Start(server, "Tablet");
    }

    [Fact]
    public void Totals_follow_the_quantities_and_costs_and_No_reveals_the_hazard_fields()
    {
        // Before any answer the hazard fields are absent, so their later appearance proves the
        // branching and not a default layout.
        Assert.DoesNotContain("\"Hazard details:\"", OpenNewSiteInspection());

        // The totals work out as 3 × 2.50 = 7.50 for the first line and 4 × 2.50 = 10.00 for the
        // copied line, which gives 17.50 in all. Option 1 of the safe-to-work question is the No
        // answer, which reveals the hazard fields and sets the risk to High.
        var screen = _session.Run("type Quantity 3", "type Unit cost 2.50", "tap Add more", "answer Copy", "type Quantity (2) 4",
            "tap Next inspection date:", $"answer {DateTime.Today.AddDays(14):yyyy-MM-dd}", "tap Is the site safe to work?: *", "item optionsList 1");

        Assert.Contains("\"Line total:\"\n  \"7.50\"", screen);
        Assert.Contains("\"Line total (2):\"\n  \"10.00\"", screen);
        Assert.Contains("\"Total equipment cost:\"\n  \"17.50\"", screen);
        // The working-day count depends on today's date, so the pattern accepts either 10 or 11
        // days.
        Assert.Matches("\"Working days until next inspection:\"\n  \"1[01] days\"", screen);
        Assert.Contains("\"Hazard details:\"\n  \"Hazard photos:\"", screen);
        Assert.Contains("\"Risk level:\"\n  \"High\"", screen);

        // Switching back to option 0 must hide the hazard fields again and drop the risk to Low.
        screen = _session.Run("tap Is the site safe to work?: *", "item optionsList 0");
        Assert.DoesNotContain("\"Hazard details:\"", screen);
        Assert.Contains("\"Risk level:\"\n  \"Low\"", screen);
    }

    [Fact]
    public void An_incident_report_is_added_from_the_linked_answer_submitted_opened_and_another_removed()
    {
        OpenNewSiteInspection();

        // Option 0 of the incident question creates a linked report and item 0 opens it. Severity
        // option 0 shows as Minor in the row summary, with the date and time joined into one
        // value.
        var screen = _session.Run("tap Incident to report?:", "item optionsList 0", "item linkedAppList 0", "tap What happened?: *",
            "type NoteEditor Cable trip near gate", "tap Done", "tap When: *", "answer 2026-12-10", "answer 09:00", "tap Severity: *", "item optionsList 0",
            "tap SubmitButtonToolbarItem");
        Assert.Contains("0: \"Incident Report 1\" | \"Severity: Minor When: 2026-12-10T09:00:00\" | \"Complete\"", screen);

        // Add more starts a second report, and leaving it with Save & Exit keeps it unsubmitted,
        // so its status reads Not Complete.
        screen = _session.Run("swipe linkedAppList 0 Add more", "tap Severity: *", "item optionsList 1", "back", "answer Save & Exit");
        Assert.Contains("1: \"Incident Report 2\" | \"Severity: Serious\" | \"Not Complete\"", screen);

        // Removing the second report must leave only the first, whose note is confirmed by opening
        // it.
        screen = _session.Run("swipe linkedAppList 1 Remove", "answer Yes");
        Assert.Contains("[linkedAppList] list, 1 item:", screen);
        Assert.Contains("\"Cable trip near gate\"", _session.Run("item linkedAppList 0"));
    }

    [Fact]
    public void A_draft_cut_off_by_quitting_is_offered_at_the_next_sign_in_and_loads_or_is_abandoned()
    {
        OpenNewSiteInspection();
        // The quit command ends the app in the middle of the form and leaves a draft. Restart and
        // SignIn then act as the next launch, where the Data Recovery alert offers the draft back.
        _session.Run("tap Inspector: *", "type Inspector Jane Smith", "type Quantity 3", "type Unit cost 2.50", "tap Is the site safe to work?: *",
            "item optionsList 1", "quit");

        _session.Restart();
        Assert.Contains("alert: \"Data Recovery\"", _session.SignIn());
        var screen = _session.Run("answer Load");
        Assert.Contains("\"Jane Smith\"", screen);
        // The entry shows 2.5 as stored, while the calculated line total keeps two decimals, so
        // both formats are checked.
        Assert.Contains("\"Quantity:\"\n  entry \"3\"\n  \"Unit cost:\"\n  entry \"2.5\"\n  \"Line total:\"\n  \"7.50\"", screen);
        Assert.Contains("\"Is the site safe to work?: *\"\n  \"No\"", screen);

        _session.Run("quit");
        _session.Restart();
        _session.SignIn();
        // Abandon must discard the draft: no alert follows, and the database reports no draft
        // submission.
        Assert.DoesNotContain("Data Recovery", _session.Run("answer Abandon"));
        Assert.False(_session.Wait(DependencyService.Get<IDatabaseService>().Database.HasDraftSubmission()));
    }

    public void Dispose()
    {
        _session.Dispose();
    }

    /// <summary>Signs in, reads the unread alerts (apps open only after them) and starts a Site Inspection.</summary>
    private string OpenNewSiteInspection()
    {
        _session.SignIn();
        _session.OpenApp("Site Inspection");
        return _session.Run("tap New");
    }
}
