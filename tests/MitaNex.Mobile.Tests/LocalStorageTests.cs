/*
 * Opens a real per-user SQLite database in a temporary home and checks what the repository stores
 * and reads back: a form definition, a submission through saving, syncing, copying, forwarding and
 * removal, drafts, documents, and the list of users that have a database. InitializeAsync points
 * the app's home and config folders at the temporary folder, registers the storage, database and
 * upgrader services, opens the database for the user and persists one form; DisposeAsync closes
 * the database. xUnit runs this pair around every test on a new instance, so each test starts from
 * a fresh folder holding the same form. The helpers build rows whose unique keys join the owning
 * reference with the row's own.
 */
using MitaNex.Mobile.Droid.Services;
using MitaNex.Mobile.Enums;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Interfaces;
using MitaNex.Mobile.Models.Api;
using MitaNex.Mobile.Models.Database;
using MitaNex.Mobile.Models.Domain.Forms;
using MitaNex.Mobile.Repository;

namespace MitaNex.Mobile.Tests;

/// <summary>
/// The per-user SQLite database and the device storage, as DatabaseService opens them at sign-in.
/// </summary>
[Collection("App")]
public class LocalStorageTests : IAsyncLifetime
{
    /// <summary>
    /// Both the database and the media folder are keyed on this user name.
    /// </summary>
    private const string User = "jane.smith";
    /// <summary>
    /// Each test instance gets its own temporary folder.
    /// </summary>
    private readonly string _home = Directory.CreateTempSubdirectory("mitanex-storage-").FullName;
    private readonly string _form = Guid.NewGuid().ToString();
    private readonly string _mainSection = Guid.NewGuid().ToString();
    private readonly string _rooms = Guid.NewGuid().ToString();
    private readonly string _name = Guid.NewGuid().ToString();
    private readonly string _kind = Guid.NewGuid().ToString();
    private readonly string _photo = Guid.NewGuid().ToString();
    private readonly string _room = Guid.NewGuid().ToString();
    private StorageService _storage;
    private DatabaseService _databaseService;
    private DataCollector _dataCollector;

    /// <summary>
    /// Usable only after InitDatabase has run in InitializeAsync.
    /// </summary>
    private IDatabase Database => _databaseService.Database;

    public async Task InitializeAsync()
    {
        // Set before the services are created, so the storage and the database live in the
        // temporary folder.
        Environment.SetEnvironmentVariable("MITANEX_HOME", _home);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(_home, "files")).FullName);
        _storage = new StorageService();
        _databaseService = new DatabaseService();
        // Registered so that code looking the services up through DependencyService finds these
        // instances.
        DependencyService.RegisterSingleton<IStorageService>(_storage);
        DependencyService.RegisterSingleton<IDatabaseService>(_databaseService);
        DependencyService.RegisterSingleton<IDatabaseVersionUpgrader>(new DatabaseVersionUpgrader());
        // Set before InitDatabase, as the user the app treats as signed in.
        ApplicationVariable.CurrentUserName = User;
        await _databaseService.InitDatabase(User);

        _dataCollector = new DataCollector { DataCollectorReferenceID = _form, DataCollectorID = 11, Name = "Site check", Version = 1 };
        // Arguments in order: the form, sections, fields, options, four empty lists, branching
        // rules and four more empty lists; the one rule shows Rooms when Kind equals House.
        await Database.PersistDataCollectorAsync(_dataCollector,
            [Section(_mainSection, "Main", 0), Section(_rooms, "Rooms", 1)],
            [Field(_name, _mainSection, "Name", DataCollectorControlType.Text, copyable: true), Field(_kind, _mainSection, "Kind", DataCollectorControlType.Select),
             Field(_photo, _mainSection, "Photo", DataCollectorControlType.Photo, copyable: true), Field(_room, _rooms, "Room", DataCollectorControlType.Text)],
            [new DataCollectorOption { UniqueKey = $"{_form}_house", DataCollectorOptionReferenceID = Guid.NewGuid().ToString(), DataCollectorFieldReferenceID = _kind, Value = "House", SortOrder = 1 }],
            [], [], [], [],
            [new DataCollectorBranchingRule { UniqueKey = Guid.NewGuid().ToString(), DataCollectorReferenceID = _form, DataCollectorFieldReferenceID = _kind, OperatorType = (int)RuleOperator.EqualsTo, FieldValue = "House", SectionReferenceIDs = _rooms, SortOrder = 1 }],
            [], [], [], []);
    }

    public Task DisposeAsync()
    {
        // Closes the database opened in InitializeAsync.
        _databaseService.CloseDatabase();
        return Task.CompletedTask;
    }

    [Fact]
    public async Task A_form_is_read_back_with_its_sections_fields_options_and_rules()
    {
        Assert.Equal("Site check", (await Database.GetDataCollectorAsync(11)).Name);
        Assert.Equal(new[] { "Main", "Rooms" }, (await Database.GetDataCollectorSectionAsync(_form)).Select(s => s.Title));
        // All four fields are returned.
        Assert.Equal(4, (await Database.GetDataCollectorFieldAsync(_form, false)).Count);
        Assert.Equal("House", (await Database.GetDataCollectorOptionAsync(_kind)).Single().Value);

        // The rule's stored section ID text comes back as a list holding the Rooms section.
        var rule = Assert.IsType<SectionRule>(Assert.Single(await Database.GetDataCollectorBranchingRulesAsync(_form)));
        Assert.Equal(new[] { _rooms }, rule.Sections);
        // Name and Photo are the copyable fields.
        Assert.True(await Database.DataCollectorIsCopyable(_form));
    }

    [Fact]
    public async Task A_submission_is_saved_synced_copied_forwarded_and_removed()
    {
        var submission = new DataCollectorSubmission(_dataCollector) { Status = (int)SubmissionStatusType.Pending };
        var local = submission.DataCollectorSubmissionLocalReferenceID;
        var photoField = Guid.NewGuid().ToString();
        // Writes the bytes to the device and returns the file name that the media row records.
        var mediaFile = _storage.SaveMedia(User, local, Guid.NewGuid().ToString(), "png", [1, 2, 3]);
        // The photo answer's reference equals the media row's field reference, which ties the file
        // to that answer.
        var result = await Database.PersistDataCollectorSubmissionAsync(submission, [],
            [Response(local, _name, "12 High St"), Response(local, _kind, "House"), Response(local, _photo, null, photoField)],
            [new DataCollectorSubmissionMedia { UniqueKey = $"{local}_m", DataCollectorSubmissionLocalReferenceID = local, DataCollectorSubmissionFieldReferenceID = photoField, FileName = mediaFile, Suffix = "png", SortOrder = 1, CreatedTimeStamp = DateTime.Now, SyncStatus = (int)DataCollectorSubmissionMediaSynchronisationStatus.LocalOnly }]);

        Assert.Equal(MethodResult.True, result);
        var id = Assert.Single(await Database.GetDataCollectorSubmissionsForAppAsync(11)).DataCollectorSubmissionID;
        Assert.Single(await Database.GetUnsyncedDataCollectorSubmissionsAsync());

        var (fields, media, _) = await Database.GetSubmissionFieldsAndMediaAsync(id);
        // The stored answers carry no field type of their own; it comes back from the Photo
        // field's definition.
        Assert.Equal((int)DataCollectorControlType.Photo, fields.Single(f => f.DataCollectorFieldReferenceID == _photo).FieldType);
        Assert.Single(media);

        var serverReference = Guid.NewGuid().ToString();
        // Confirming marks the submission as synced, but its media stays LocalOnly and so is still
        // unsynced.
        await Database.ConfirmSyncPendingDataCollectorSubmissionAsync(submission.DataCollectorSubmissionReferenceID, serverReference, id);
        Assert.Empty(await Database.GetUnsyncedDataCollectorSubmissionsAsync());
        Assert.Single(await Database.GetUnsyncedDataCollectorSubmissionMediaAsync());

        // The copy takes only the copyable answers, Name and Photo, and leaves Kind out.
        var copy = await Database.CopySubmission(local);
        var copyLocal = copy.DataCollectorSubmission.DataCollectorSubmissionLocalReferenceID;
        Assert.Equal(new[] { _name, _photo }.Order(), copy.DataCollectorSubmissionFields.Select(f => f.DataCollectorFieldReferenceID).Order());
        // The photo file is copied too, under a name that holds the copy's local reference.
        Assert.Single(_storage.GetAllMediaFilenames(User), f => f.Contains(copyLocal));

        // Forwarding to user 8 takes the assignee's name from this row.
        await Database.InsertOrReplaceAsync(new AppUser { UserId = 8, UserName = "tom.baker", Firstname = "Tom", Surname = "Baker" });
        await Database.ForwardDataCollectorSubmissionAsync(copyLocal, 8);
        var forwarded = await Database.GetDataCollectorSubmissionAsync(copyLocal);
        Assert.Equal("tom.baker", forwarded.AssignedToName);
        // The forwarded copy is unsynced again and is the only unsynced submission.
        Assert.Single(await Database.GetUnsyncedDataCollectorSubmissionsAsync());

        await Database.RemoveSubmissionAsync(id);
        // Removal lists the submission among removed ones and drops it from the app's list.
        Assert.Contains(await Database.GetRemovedSubmissionsAsync(), r => r.DataCollectorSubmissionID == id);
        Assert.DoesNotContain(await Database.GetDataCollectorSubmissionsForAppAsync(11), s => s.DataCollectorSubmissionID == id);
    }

    [Fact]
    public async Task A_draft_is_kept_until_deleted()
    {
        var draft = new DraftDataCollectorSubmission(new DataCollectorSubmission(_dataCollector));
        // The draft and its field are stored by separate calls.
        await Database.PersistDraftDataCollectorSubmissionAsync(draft);
        await Database.PersistDraftDataCollectorSubmissionFieldAsync(new DraftDataCollectorSubmissionField(Response(draft.DataCollectorSubmissionLocalReferenceID, _name, "half done")));

        Assert.True(await Database.HasDraftSubmission());
        Assert.Equal("half done", Assert.Single(await Database.GetDraftDataCollectorSubmissionFieldAsync(draft.DataCollectorSubmissionLocalReferenceID)).SubmissionValue);

        // Called with no arguments, the deletion leaves no draft behind.
        await Database.DeleteDraftSubmissionAsync();
        Assert.False(await Database.HasDraftSubmission());
    }

    [Fact]
    public async Task Documents_are_listed_by_folder_and_track_reading_and_favourites()
    {
        var library = Guid.NewGuid().ToString();
        var folder = Guid.NewGuid().ToString();
        var fireDrill = Guid.NewGuid().ToString();
        var ladders = Guid.NewGuid().ToString();
        await Database.PersistDocumentDistributor(
            new DocumentDistributor { DocumentDistributorReferenceId = library, DocumentDistributorID = 21, Name = "Manuals", Version = 1, VersionInstallDate = DateTime.UtcNow },
            [new DocumentDistributorFolder { UniqueKey = $"{library}_{folder}", DocumentDistributorFolderReferenceId = folder, DocumentDistributorReferenceId = library, Name = "Safety", SortOrder = 1 }],
            [Document(library, folder, fireDrill, "Fire drill"), Document(library, folder, ladders, "Ladders")],
            [new DocumentDistributorDocumentKeyword { UniqueKey = ladders + "height", DocumentReferenceID = ladders, Keyword = "height" }]);

        Assert.Equal(2, (await Database.GetDocumentsInFolder(folder)).Count);
        // Both new documents start unread.
        Assert.Equal(2, (await Database.GetUnreadDocumentsAsync()).Count);

        await Database.SetDocumentReadAsync(fireDrill, DateTime.Now);
        Assert.Equal(ladders, Assert.Single(await Database.GetUnreadDocumentsAsync()).DocumentReferenceID);
        // Reading one document leaves a read receipt waiting to sync.
        Assert.Single(await Database.GetPendingDocumentReadReceiptsAsync());

        await Database.SetFavouriteStatusAsync(ladders, true);
        Assert.True(await Database.HasFavouriteDocuments());
        // Confirming the sync clears the pending favourite.
        await Database.ConfirmSyncPendingDocumentFavouritesAsync(ladders);
        Assert.Empty(await Database.GetPendingDocumentFavouritesAsync());
        await Database.SetFavouriteStatusAsync(ladders, false);
        Assert.False(await Database.HasFavouriteDocuments());

        // Keyword search ignores case, so HEIGHT finds the keyword height.
        Assert.Equal(ladders, Assert.Single(await Database.SearchDocumentsAsync("HEIGHT")).DocumentReferenceID);
    }

    [Fact]
    public async Task Users_with_a_local_database_are_listed_for_changing_user()
    {
        // Creates a second user's database beside the current one.
        using (var other = new MitaNexDatabase("Tom.Baker@Example"))
        {
            await other.CreateOrUpdateAllTables();
        }

        // The listed names keep the case they were given.
        Assert.Equal(new[] { User, "Tom.Baker@Example" }, _storage.GetDatabaseUserNames());
    }

    /// <summary>
    /// A section's key joins the form and section references with an underscore.
    /// </summary>
    private DataCollectorSection Section(string reference, string title, int order) => new()
    {
        UniqueKey = $"{_form}_{reference}", DataCollectorSectionReferenceID = reference, DataCollectorReferenceID = _form, Title = title, SortOrder = order
    };

    private DataCollectorField Field(string reference, string section, string title, DataCollectorControlType type, bool copyable = false) => new()
    {
        UniqueKey = $"{_form}_{reference}", DataCollectorFieldReferenceID = reference, DataCollectorSectionReferenceID = section, Title = title, FieldType = (int)type, IsCopyable = copyable
    };

    private static DataCollectorSubmissionField Response(string local, string field, string value, string reference = null)
    {
        // A caller can pass a reference so that a media row can point at this answer; otherwise a
        // new one is made.
        reference ??= Guid.NewGuid().ToString();
        return new DataCollectorSubmissionField
        {
            UniqueKey = $"{local}_{reference}", DataCollectorSubmissionFieldReferenceID = reference, DataCollectorSubmissionLocalReferenceID = local,
            DataCollectorFieldReferenceID = field, SubmissionValue = value, ClientUpdatedTimeStamp = DateTime.Now
        };
    }

    private static DocumentDistributorDocument Document(string library, string folder, string reference, string name) => new()
    {
        UniqueKey = $"{library}_{reference}", DocumentReferenceID = reference, DocumentDistributorReferenceId = library, DocumentDistributorFolderReferenceId = folder,
        Name = name, Author = "Head office", Suffix = "pdf", Version = "1", ValidFrom = DateTime.Today, ValidTo = DateTime.Today.AddYears(1), Created = DateTime.UtcNow, DocumentInstallDate = DateTime.UtcNow
    };
}
