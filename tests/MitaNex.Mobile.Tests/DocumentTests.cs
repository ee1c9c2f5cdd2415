/*
 * Each test signs in, opens the Health and Safety Library or an app with AppSession's commands,
 * and asserts on the printed screen. Where the server must hold the result, such as an upload, a
 * read, a favourite or an alert receipt, the test asks the app's own ICloudAPIClient. session.Wait
 * keeps the app's main thread running while that call completes. Tests that break things start a
 * server of their own, like the one that stops its server, so the shared fixture stays as the
 * other tests expect it. One of these, which adds a document to Guides, would otherwise change the
 * item count the first test asserts for that folder.
 */
using System.Text.RegularExpressions;
using MitaNex.Mobile.Enums;
using MitaNex.Mobile.Interfaces;
using MitaNex.Mobile.Models.API.ResponseModel;

namespace MitaNex.Mobile.Tests;

/// <summary>
/// The Health and Safety Library as its users run it: folders, search, a PDF added to a folder, a document's properties,
/// reading and favouring a document, a record filed to the library; alerts and the tooltip PDFs of alerts and forms.
/// </summary>
[Collection("App")]
public class DocumentTests : IClassFixture<AppServer>
{
    /// <summary>
    /// The library's and its Guides folder's ids in the server seed. The upload test uses them to
    /// check the new document's folder and to fetch its file.
    /// </summary>
    private static readonly Guid _library = Guid.Parse("80000000-0000-4000-8000-000000000001");
    private static readonly Guid _guides = Guid.Parse("81000000-0000-4000-8000-000000000002");
    private readonly AppServer _server;

    public DocumentTests(AppServer server)
    {
        _server = server;
    }

    [Fact]
    public void A_folder_opens_search_narrows_and_a_pdf_added_to_a_folder_reaches_the_server()
    {
        using var session = AppSession.Start(_server);
        session.SignIn();
        session.OpenApp("Health and Safety Library");
        // Searching "ppe" narrows the library to one document.
        Assert.Contains("list, 1 item:\n    0: \"PPE Guide\"", session.Run("type searchBar ppe"));
        // Clearing the search and opening Guides shows the folder's single document.
        Assert.Contains("list, 1 item:\n    0: \"PPE Guide\"", session.Run("type searchBar", "tap Guides"));

        var pdf = Path.Combine(session.Home, "Scaffold tags.pdf");
        // The u8 literal gives the UTF-8 bytes of the text, which starts with a PDF header.
        File.WriteAllBytes(pdf, "%PDF-1.4 scaffold tag checks"u8.ToArray());
        // After upload, Guides lists the existing guide, with its information icon, and the new
        // file second.
        Assert.Contains("list, 2 items:\n    0: \"PPE Guide\" | image File: information_icon.png\n    1: \"Scaffold tags.pdf\"", session.Run($"pick {pdf}", "toolbar Upload PDF", "answer Yes"));
        Assert.Contains("list, 1 item:\n    0: \"Scaffold tags.pdf\"", session.Run("back", "type searchBar scaffold"));
        // The search is cleared, the library left and the home list refreshed, so the upload is
        // sent before the server is queried.
        session.Run("type searchBar", "back", "refresh appList");

        var api = DependencyService.Get<ICloudAPIClient>();
        // Exactly one document on the server has this name, and it must be filed in Guides.
        var document = Assert.Single(session.Wait(api.GetAllPagesByIDAsync<ValidDateRangeDocumentModel>(1)), d => d.Name == "Scaffold tags.pdf");
        Assert.Equal(_guides, document.DocumentDistributorFolderReferenceId);
        var file = session.Wait(api.GetDocumentFileAsync(document.DocumentReferenceId.ToString(), _library.ToString(), AppType.DocumentDistributor));
        // The file the server stores is byte for byte the one picked on the device.
        Assert.Equal(File.ReadAllBytes(pdf), file.FileContent);
    }

    [Fact]
    public void A_document_added_that_is_not_a_pdf_shows_no_pages_and_back_closes_it()
    {
        using var session = AppSession.Start();
        session.SignIn();
        session.OpenApp("Health and Safety Library");
        var notes = Path.Combine(session.Home, "Scaffold notes.txt");
        File.WriteAllText(notes, "Tags checked weekly");

        session.Run("tap Guides", $"pick {notes}", "toolbar Upload PDF", "answer Yes");
        // Item 1 is the text file, since item 0 is the PPE Guide. It still opens in the PDF viewer
        // page.
        Assert.Contains("== page PDFViewPage", session.Run("item documentList 1"));
        Assert.Contains("1: \"Scaffold notes.txt\"", session.Run("tap Back"));
    }

    [Fact]
    public void The_information_button_shows_the_documents_properties()
    {
        using var session = AppSession.Start(_server);
        session.SignIn("tom.baker", "Crew2026!");
        session.OpenApp("Health and Safety Library");

        var screen = session.Run("type searchBar reporting", "tap information_icon.png");

        Assert.Contains("== page DocumentPropertiesPage in NavigationPage \"Reporting an Incident\"", screen);
        Assert.Contains("\"Author\"\n  \"Operations\"\n  \"Version\"\n  \"2.0\"", screen);
        // The expected dates are UTC midnights converted to local time and formatted as long
        // dates, so the text follows the test machine's time zone and culture.
        Assert.Contains($"\"Valid From\"\n  \"{new DateTime(2026, 2, 1, 0, 0, 0, DateTimeKind.Utc).ToLocalTime():D}\"\n  \"Valid To\"\n  \"{new DateTime(2030, 12, 31, 0, 0, 0, DateTimeKind.Utc).ToLocalTime():D}\"", screen);
        Assert.Contains("\"Document Folder\"\n  \"Toolbox talks\"", screen);
    }

    [Fact]
    public void A_document_read_is_confirmed_to_the_server_and_favoured()
    {
        using var session = AppSession.Start(_server);
        session.SignIn("tom.baker", "Crew2026!");
        session.OpenApp("Health and Safety Library");
        // Opens the first document of Policies and confirms it as read.
        session.Run("tap Policies", "item documentList 0", "tap Confirm Read", "answer Yes");

        // Tapping the red bookmark favours the document, and the icon turns green.
        Assert.Contains("bookmark_green.png", session.Run("tap bookmark_red.png"));
        var screen = session.Run("tap Back");

        Assert.Contains("0: \"Site Safety Rules\"", screen);
        var api = DependencyService.Get<ICloudAPIClient>();
        // The id of Site Safety Rules in the seed. The same id names its cached PDF in the
        // download test.
        var document = Guid.Parse("82000000-0000-4000-8000-000000000001");
        Assert.Contains(session.Wait(api.GetAllPagesByFromDateTimeAsync<DocumentReadModel>(null)), r => r.DocumentReferenceId == document);
        Assert.Contains(session.Wait(api.GetAllPagesByFromDateTimeAsync<DocumentFavouriteModel>(null)), f => f.DocumentReferenceId == document);
    }

    [Fact]
    public void A_document_that_cannot_be_downloaded_gives_the_download_message_and_the_library_stays_open()
    {
        using var session = AppSession.Start();
        session.SignIn();
        session.OpenApp("Health and Safety Library");
        // Removing the cached PDF and stopping the server leave the app no copy and no source, so
        // opening the document must fail.
        File.Delete(Path.Combine(session.Home, "files", "jane.smith", "documents", "1", "82000000-0000-4000-8000-000000000001.pdf"));
        Task.Run(() => session.Server.DisposeAsync().AsTask()).GetAwaiter().GetResult();

        session.Run("tap Policies", "item documentList 0");
        // The download may take a while to fail, so this waits up to 60 seconds.
        Assert.Contains("alert: \"Download Required\"", session.WaitFor("Download Required", 60000));
        Assert.Contains("0: \"Site Safety Rules\"", session.Run("answer OK"));
    }

    [Fact]
    public void A_record_published_in_a_library_becomes_its_document_and_downloads_into_its_list()
    {
        using var session = AppSession.Start(_server);
        session.SignIn("admin@mitanex", "Admin2026!");
        session.OpenApp("Health and Safety Library");
        var popup = session.Run("tap Site records", "toolbar New");
        // ReplaceLineEndings makes the "\n" in the expected text match whatever line endings the
        // popup text has.
        Assert.Contains("\"Incident Report\"\n  \"Site Inspection\"", popup.ReplaceLineEndings("\n"));

        // Fills the Incident Report's mandatory answers, publishes it to the first library offered
        // and submits it. The test then leaves to the home list, refreshes, and answers the dialog
        // the refresh shows before reopening the folder.
        session.Run("tap Incident Report", "tap Publish Record In:", "item optionsList 0", "tap What happened?: *", "type NoteEditor Ladder slipped on wet floor",
            "tap Done", "tap When: *", "answer 2026-12-09", "answer 14:30", "tap Severity: *", "item optionsList 0", "tap Submit", "wait 500", "back", "back",
            "refresh appList", "wait 500", "answer OK", "tap Health and Safety Library", "tap Site records");
        var pdf = session.Run("item documentList 0");

        // The record's answers are in the PDF the library now holds for it.
        Assert.Contains("Ladder slipped on wet floor", PdfText(pdf));
        Assert.Contains("Record available in the data collector", session.Run("tap download.png"));
        var list = session.Run("answer Confirm");
        Assert.Contains("== page DataCollectorSubmissionListPage in NavigationPage \"Incident Report\"", list);
        // Confirming the download opens the data collector's submission list, which now holds the
        // record.
        Assert.Contains("list, 1 item:", list);
    }

    [Fact]
    public void An_alert_tapped_is_read_the_badge_drops_and_the_server_has_the_receipt()
    {
        using var session = AppSession.Start(_server);
        // sam.green starts with two unread alerts.
        Assert.Contains("[AlertBadge] badge \"2\"", session.SignIn("sam.green", "Crew2026!"));

        var screen = session.Run("tap AlertsButton", "item AllAlertsList 1");
        Assert.Contains("[AlertText] \"Your forms and documents are ready.", screen);
        // Reading one alert drops the badge from 2 to 1 when leaving the alert.
        Assert.Contains("[AlertBadge] badge \"1\"", session.Run("back"));

        var receipts = session.Wait(DependencyService.Get<ICloudAPIClient>().GetAllPagesByFromDateTimeAsync<AlertReadReceiptModel>(null));
        // The server holds exactly one receipt, for alert 1, which is the alert at row 1 of the
        // list.
        Assert.Equal([1], receipts.Select(r => r.AlertId));
    }

    [Fact]
    public void Tooltip_icons_of_an_alert_a_form_section_and_a_global_data_option_open_their_pdfs()
    {
        using var session = AppSession.Start(_server);
        session.SignIn();
        // The alert's hotspot opens its tooltip PDF page, titled after the alert.
        var screen = session.Run("tap AlertsButton", "tap PropertiesTapHotspot");
        Assert.Contains("== page ToolTipPDFViewPage \"New incident procedure\"", screen);
        Assert.Contains("Reporting an Incident", PdfText(screen));

        session.Run("back", "back");
        session.OpenApp("Site Inspection");
        screen = session.Run("toolbar New", "tap tooltip_information_icon.png");
        Assert.Contains("== page ToolTipPDFViewPage \"Checks\"", screen);
        Assert.Contains("Personal Protective Equipment", PdfText(screen));

        // After choosing the third site option, the Site question's tooltip opens that option's
        // PDF.
        screen = session.Run("back", "tap Site: *", "item optionsList 2", "tap tooltip_information_icon.png");
        Assert.Contains("== page ToolTipPDFViewPage \"Site\"", screen);
        Assert.Contains("Site Safety Rules", PdfText(screen));
    }

    /// <summary>The text of the PDF the viewer on screen holds.</summary>
    private static string PdfText(string screen)
    {
        // The regex takes the path after "pdf viewer File: " up to the first space, ending in
        // .pdf. If no viewer is on screen, the path is empty and the read throws, which fails the
        // test.
        return File.ReadAllText(Regex.Match(screen, @"pdf viewer File: (\S+\.pdf)").Groups[1].Value);
    }
}
