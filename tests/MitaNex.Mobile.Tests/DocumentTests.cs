using System.Text.RegularExpressions;
using MitaNex.Mobile.Interfaces;
using MitaNex.Mobile.Models.API.ResponseModel;

namespace MitaNex.Mobile.Tests;

[Collection("App")]
public class DocumentTests
{
    // past the sign-in's "new documents" message, every alert read so apps open
    private static readonly string[] _readAlerts = ["answer OK", "tap AlertsButton", "item AllAlertsList 0", "item AllAlertsList 1", "back"];

    [Fact]
    public void A_document_read_is_confirmed_to_the_server_and_favoured()
    {
        using var session = AppSession.Start();
        session.SignIn("tom.baker", "Crew2026!");
        session.Run([.. _readAlerts, "item appList 2", "item documentList 0", "item documentList 0", "tap Confirm Read", "answer Yes"]);

        Assert.Contains("bookmark_green.png", session.Run("tap bookmark_red.png"));
        var screen = session.Run("tap Back");

        Assert.Contains("0: \"Site Safety Rules\"", screen);
        var api = DependencyService.Get<ICloudAPIClient>();
        var document = Guid.Parse("82000000-0000-4000-8000-000000000001");
        Assert.Contains(session.Wait(api.GetAllPagesByFromDateTimeAsync<DocumentReadModel>(null)), r => r.DocumentReferenceId == document);
        Assert.Contains(session.Wait(api.GetAllPagesByFromDateTimeAsync<DocumentFavouriteModel>(null)), f => f.DocumentReferenceId == document);
    }

    [Fact]
    public void A_record_published_in_a_library_becomes_its_document_and_downloads_into_its_list()
    {
        using var session = AppSession.Start();
        session.SignIn("admin@mitanex", "Admin2026!");
        var popup = session.Run([.. _readAlerts, "item appList 3", "item documentList 5", "toolbar New"]);
        Assert.Contains("\"Incident Report\"\n  \"Site Inspection\"", popup.ReplaceLineEndings("\n"));

        session.Run("tap Incident Report", "tap Publish Record In:", "item optionsList 0", "tap What happened?: *", "type NoteEditor Ladder slipped on wet floor",
            "tap Done", "tap When: *", "answer 2026-12-09", "answer 14:30", "tap Severity: *", "item optionsList 0", "tap Submit", "wait 500", "back", "back",
            "refresh appList", "wait 500", "answer OK", "item appList 3", "item documentList 5");
        var pdf = session.Run("item documentList 0");

        Assert.Contains(@"Ladder slipped on wet floor", File.ReadAllText(Regex.Match(pdf, @"pdf viewer File: (\S+\.pdf)").Groups[1].Value));
        Assert.Contains("Record available in the data collector", session.Run("tap download.png"));
        var list = session.Run("answer Confirm");
        Assert.Contains("== page DataCollectorSubmissionListPage in NavigationPage \"Incident Report\"", list);
        Assert.Contains("list, 1 item:", list);
    }
}
