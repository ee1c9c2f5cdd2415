/*
 * Drives the running app through scripted sessions to check the editors behind a new inspection's
 * fields. Each test gets a fresh tablet session from NewSiteInspection, runs step strings through
 * it and asserts on the screen text each Run returns. The photo and signature tests also decode
 * the saved images with SkiaSharp and compare pixel brightness along the drawn stroke. MediaFiles
 * lists the stored files in the app's media folder under the session's home. All tests share one
 * AppServer fixture, and the App collection keeps them from running in parallel with the other app
 * tests in that collection.
 */
using System.Text.RegularExpressions;
using SkiaSharp;

namespace MitaNex.Mobile.Tests;

/// <summary>
/// The editors a new Site Inspection's fields open on a tablet: photos (comment, edit), signature, video, location, note and select.
/// </summary>
[Collection("App")]
public class FieldEditorTests : IClassFixture<AppServer>
{
    private readonly AppServer _server;

    /// <summary>
    /// xUnit passes in the class's single AppServer instance, so every test in the class talks to
    /// the same server.
    /// </summary>
    public FieldEditorTests(AppServer server)
    {
        _server = server;
    }

    [Fact]
    public void A_photo_takes_a_comment_and_an_edit_which_the_saved_record_keeps()
    {
        using var session = NewSiteInspection();
        // Answers the safety question with option 1 and takes a first photo; the pick step names
        // the image file that the capture then receives.
        session.Run("tap Is the site safe to work?: *", "item optionsList 1", "pick " + Path.Combine(AppContext.BaseDirectory, "signature_template.png"),
            "tap Hazard photos:", "answer Take a new photo");
        // The comment icon changes from add.png to add_green.png once a comment is confirmed.
        var screen = session.Run("tap Hazard photos:", "answer Existing", "tap add.png", "type CommentEditor Cracked kerb by the gate", "tap ConfirmButton");
        Assert.Contains("image File: add_green.png", screen);

        // SlideFile gives the path of the one image on the carousel, so the edited image can be
        // compared with it.
        var original = SlideFile(screen);
        // The stroke runs along y = 150 from x = 100 to x = 500, and saving is confirmed with Yes.
        var edited = SlideFile(session.Run("tap Edit", "draw imageEditor 100,150 500,150", "tap ToolbarSaveButton", "answer Yes"));
        Assert.NotEqual(original, edited);
        // Point (300, 150) lies midway along the stroke, so its average brightness must fall by
        // more than 100 on the 0–255 scale.
        Assert.True(Brightness(original, 300, 150) - Brightness(edited, 300, 150) > 100, "the pen stroke is not in the saved image");
        Assert.Contains("\"Hazard photos:\"\n  \"Last captured", session.Run("tap Back"));
        // Leaving with back and reopening the field must land on the carousel page again.
        Assert.Contains("== page ImageCarouselPage", session.Run("tap Hazard photos:", "answer Existing", "back", "tap Hazard photos:", "answer Existing"));
        session.Run("back");

        // the record, saved and opened again, holds the edited photo with its comment
        session.Run("tap BackButtonToolbar", "answer Save & Exit", "item formSubmissionListCollectionView 0", "tap Hazard photos:", "answer Existing");
        // Tapping the green icon opens the comment of the saved photo.
        screen = session.Run("tap add_green.png");
        // The reopened record points at the edited file, not the original one.
        Assert.Equal(edited, SlideFile(screen));
        Assert.Contains("[CommentEditor] text box \"Cracked kerb by the gate\"", screen);
    }

    [Fact]
    public void A_signature_drawn_and_done_is_saved_with_the_devices_position()
    {
        using var session = NewSiteInspection();

        // The device position is set before signing so the capture can record it;
        // ToolbarDoneButton stores the drawing.
        var screen = session.Run("location 51.5072 -0.1276", "tap Inspector signature: *", "draw imageEditor 100,100 500,100", "tap ToolbarDoneButton");
        Assert.Matches("\"Inspector signature: \\*\"\n  \"Captured .*\"\n  image File: signature_icon.png", screen);
        // Exactly one media file is kept, and point (300, 100), midway along the stroke drawn at y
        // = 100, must be dark, below 100.
        Assert.True(Brightness(Assert.Single(MediaFiles(session)), 300, 100) < 100, "the signature is not in the saved image");
        // Reopening the field opens the drawing page again.
        Assert.Contains("== page DrawingPage", session.Run("tap Inspector signature: *", "back", "tap Inspector signature: *"));
        session.Run("back");

        // the saved record holds where it was signed
        screen = session.Run("tap BackButtonToolbar", "answer Save & Exit", "item formSubmissionListCollectionView 0");
        // The saved record appends the position in braces after the capture time.
        Assert.Matches("\"Inspector signature: \\*\"\n  \"Captured .* - \\{51.5072, -0.1276\\}\"", screen);
    }

    [Fact]
    public void A_captured_video_is_held_by_the_field_until_it_is_deleted()
    {
        using var session = NewSiteInspection();
        var video = Path.Combine(AppContext.BaseDirectory, "Data", "media", "site-safety-briefing.mp4");

        // Picking the file and then tapping the field captures the video, and the field reports it
        // as captured.
        Assert.Contains("\"Walk-round video:\"\n  \"Video captured ", session.Run("pick " + video, "tap Walk-round video:"));
        var stored = Assert.Single(MediaFiles(session));
        // The stored copy must match the picked file byte for byte.
        Assert.Equal(File.ReadAllBytes(video), File.ReadAllBytes(stored));
        // Tapping the field again shows the stored file in a web view.
        Assert.Contains($"[webView] web view file://{stored}", session.Run("tap Walk-round video:"));

        // Deleting, with Yes confirmed, clears the field's caption and removes the file from the
        // device.
        Assert.DoesNotContain("Video captured", session.Run("tap Delete", "answer Yes"));
        Assert.False(File.Exists(stored));
    }

    [Fact]
    public void The_location_is_the_devices_position_or_where_the_moved_pin_drops()
    {
        using var session = NewSiteInspection();

        var screen = session.Run("location 51.5072 -0.1276", "tap Site location:", "tap DoneButton");
        Assert.Matches("\"Site location:\"\n  \"Captured .* - \\{51.5072, -0.1276\\}\"", screen);

        // After the pin is dropped on the map the device position moves elsewhere, yet the saved
        // location is the pin's point, so a later position update does not replace it.
        screen = session.Run("tap Site location:", "tap MovePinLabel", "answer Yes", "tap Map 53.4808,-2.2426", "location 52.2053 0.1218", "tap DoneButton");
        Assert.Matches("\"Site location:\"\n  \"Captured .* - \\{53.4808, -2.2426\\}\"", screen);
    }

    [Fact]
    public void A_note_keeps_the_new_text_on_done_and_the_old_on_cancel()
    {
        using var session = NewSiteInspection();
        session.Run("tap Is the site safe to work?: *", "item optionsList 1");

        Assert.Contains("\"Hazard details:\"\n  \"Loose paving by the gate\"",
            session.Run("tap Hazard details:", "type NoteEditor Loose paving by the gate", "tap DoneButton"));

        // Reopening the note shows the saved text in its editor.
        Assert.Contains("[NoteEditor] text box \"Loose paving by the gate\"", session.Run("tap Hazard details:", "back", "tap Hazard details:"));
        // Cancel drops the newly typed text and the field keeps its earlier value.
        var screen = session.Run("type NoteEditor Nothing found", "tap CancelButton");
        Assert.Contains("\"Hazard details:\"\n  \"Loose paving by the gate\"", screen);
        Assert.DoesNotContain("Nothing found", screen);
    }

    [Fact]
    public void Select_search_narrows_the_options_one_is_picked_and_cleared()
    {
        using var session = NewSiteInspection();

        // Searching for "quar" leaves a single option in the list.
        Assert.Contains("[optionsList] list, 1 item:\n    0: \"Hilltop Quarry\"", session.Run("tap Site: *", "type mitaNexSearchBar quar"));
        Assert.Contains("\"Site: *\"\n  \"Hilltop Quarry\"", session.Run("item optionsList 0"));

        // Reopened, the list is unfiltered again and the chosen option, now at index 2, carries
        // the checkmark.
        Assert.Contains("2: \"Hilltop Quarry\" | image File: checkmark_accessory_red.png", session.Run("tap Site: *", "back", "tap Site: *"));
        // Clear empties the answer, so the field's title is followed directly by the next field's
        // title.
        Assert.Contains("\"Site: *\"\n  \"Inspector: *\"", session.Run("tap Clear"));
    }

    /// <summary>Jane on a new tablet, with the alerts read, starts a Site Inspection.</summary>
    private AppSession NewSiteInspection()
    {
        // The session is returned open; each caller disposes it through its using declaration.
        var session = AppSession.Start(_server, "Tablet");
        session.SignIn();
        session.OpenApp("Site Inspection");
        session.Run("tap New");
        return session;
    }

    /// <summary>The photos, signatures and videos the app keeps on the device.</summary>
    private static string[] MediaFiles(AppSession session) =>
        Directory.GetFiles(Path.Combine(session.Home, "files", "jane.smith", "media"), "*", SearchOption.AllDirectories);

    /// <summary>
    /// Matches a carousel list holding exactly one image and takes that image's file path from
    /// group 1.
    /// </summary>
    private static string SlideFile(string screen) => Regex.Match(screen, @"\[slideView\] list, 1 item:\n    0: image File: (\S+)").Groups[1].Value;

    /// <summary>
    /// Averages the red, green and blue channels of one pixel, from 0 for black to 255 for white; a
    /// pixel of (30, 60, 90) gives 60.
    /// </summary>
    private static int Brightness(string file, int x, int y)
    {
        using var bitmap = SKBitmap.Decode(file);
        var pixel = bitmap.GetPixel(x, y);
        return (pixel.Red + pixel.Green + pixel.Blue) / 3;
    }
}
