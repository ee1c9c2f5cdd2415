namespace MitaNex.Mobile.Tests;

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
        session.Run("tap Log Out", "answer Confirm");
        var screen = session.SignIn("sam.green", "Crew2026!");

        Assert.Contains("\"Incident Report\"", screen);
    }

    [Fact]
    public void A_tablet_lists_the_other_data_collectors_once_the_primary_one_has_an_entry_today()
    {
        using var session = AppSession.Start(_server, "Tablet");
        var before = session.SignIn();

        session.OpenApp("Site Inspection");
        var after = session.Run("tap New", "tap SubmitButtonToolbarItem", "answer Forward", "item appUserList 2", "answer Yes");

        Assert.Contains("\"Site Inspection\"", before);
        Assert.DoesNotContain("\"Incident Report\"", before);
        Assert.Contains("\"Incident Report\"", after);
    }
}
