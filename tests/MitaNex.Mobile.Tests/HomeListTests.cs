namespace MitaNex.Mobile.Tests;

[Collection("App")]
public class HomeListTests
{
    [Fact]
    public void An_app_assigned_by_swiping_its_row_reaches_the_picked_users_at_their_next_sync()
    {
        using var session = AppSession.Start();
        session.SignIn("admin@mitanex", "Admin2026!");

        // row 2 is Incident Report; Sam Green (row 1) moves to the top when picked, Tom Baker stays last
        session.Run("answer OK", "swipe appList 2 Assign", "item appUserList 1", "item appUserList 2", "tap Assign", "answer Confirm", "wait 1000");
        session.Run("tap Log Out", "answer Confirm");
        var screen = session.SignIn("sam.green", "Crew2026!");

        Assert.Contains("\"Incident Report\"", screen);
    }

    [Fact]
    public void A_tablet_lists_the_other_data_collectors_once_the_primary_one_has_an_entry_today()
    {
        Environment.SetEnvironmentVariable("MITANEX_IDIOM", "Tablet");
        try
        {
            using var session = AppSession.Start();
            session.SignIn();

            var before = session.Run("answer OK");
            // the unread alerts are read first, else every app opens the alerts page
            var after = session.Run("tap AlertsButton", "item AllAlertsList 0", "item AllAlertsList 1", "item appList 1", "tap New",
                "tap SubmitButtonToolbarItem", "answer Forward", "item appUserList 2", "answer Yes");

            Assert.Contains("\"Site Inspection\"", before);
            Assert.DoesNotContain("\"Incident Report\"", before);
            Assert.Contains("\"Incident Report\"", after);
        }
        finally
        {
            Environment.SetEnvironmentVariable("MITANEX_IDIOM", null);
        }
    }
}
