/*
 * Drives one form submission screen. It loads a form definition from the local database together
 * with an existing submission, a stored draft or a fresh record, turns them into Section and Field
 * objects, writes field edits to draft tables, and writes the whole submission on save.
 * ExecuteLoadItemsCommand must run first, because it fills Sections, DataCollectorSubmission and
 * the repeated-section list that the add, remove, draft and save members then read and change. A
 * BranchingAndCalculationsEvaluator is rebuilt over Sections whenever the set of section instances
 * changes. IsBusy guards loading and saving, and while it is set no draft is written. Linked-app
 * children copy or lock values from a parent view model, and on submit or forward field values are
 * pushed into the linked submissions.
 */
using SQLite;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using MitaNex.Mobile.Enums;
using MitaNex.Mobile.Extensions;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Models.Database;
using MitaNex.Mobile.Models.Domain.Forms;
using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Models.Database.Extensions;
using MitaNex.Mobile.Interfaces;
using MitaNex.Mobile.Resources.Translations;
using MitaNex.Mobile.Services;
using DataCollectorSubmissionField = MitaNex.Mobile.Models.Database.DataCollectorSubmissionField;
using DataCollectorSubmissionMedia = MitaNex.Mobile.Models.Database.DataCollectorSubmissionMedia;

namespace MitaNex.Mobile.ViewModels;

/// <summary>
/// The view model for one submission; every member below reads or changes the shared DataCollector,
/// DataCollectorSubmission, Sections and repeated-section state, so the load command has to
/// complete before any editing or saving member is used.
/// </summary>
[SuppressMessage("ReSharper", "PossibleMultipleEnumeration")]
[SuppressMessage("Usage", "CA2214:Do not call overridable methods in constructors", Justification = "<Pending>")]
public class DataCollectorSubmissionViewModel : BaseViewModel
{
    /// <summary>
    /// Backing field for SelectedFileFromSiteAppName; loading code writes it directly so that
    /// restoring a stored value does not set IsFileFromSiteDirty.
    /// </summary>
    private string _selectedFileFromSiteAppName;
    private bool _isSubmissionSaved;
    private bool _isNewRecord;

    /// <summary>
    /// Returns the view model itself so bindings can watch one property; raising a change for
    /// Instance, as the IsNewRecord and SelectedFileFromSiteAppName setters do, makes those
    /// bindings read everything through it again.
    /// </summary>
    public DataCollectorSubmissionViewModel Instance => this;
    public ObservableCollection<Section> Sections { get; set; }
    /// <summary>
    /// Built in ExecuteLoadItemsCommand and rebuilt after each repeat or removal of a section; it
    /// stays null until a form has loaded, which is why callers use the null-conditional operator.
    /// </summary>
    private BranchingAndCalculationsEvaluator BranchingEvaluator { get; set; }
    /// <summary>
    /// Loaded once per ExecuteLoadItemsCommand and reused each time the evaluator is rebuilt.
    /// </summary>
    private List<IBranchingRule> BranchingRules { get; set; }

    public string SubmissionReference { get; set; }
    /// <summary>
    /// Null until DataCollector is loaded by InitialiseViewModel or ExecuteLoadItemsCommand.
    /// </summary>
    public string DataCollectorReference => DataCollector?.DataCollectorReferenceID;
    public Command LoadItemsCommand { get; set; }

    public int AppId { get; set; }
    /// <summary>
    /// Create for a new record and View for an existing one; LoadDraftSubmission switches a draft
    /// to Edit or Create depending on whether the record already exists in the database.
    /// </summary>
    public EditMode SubmissionTask { get; set; }
    /// <summary>
    /// When true, the submission comes from the stored draft, draft rows replace database rows on
    /// load, and HasSubmissionChanged is always true, so a save is never skipped.
    /// </summary>
    public bool LoadFromDraft { get; set; }

    /// <summary>
    /// Reference IDs of submission fields that had draft rows when the form was loaded;
    /// SetFieldlDirtyFlag uses them to mark those fields dirty so that their draft values get
    /// saved.
    /// </summary>
    public List<string> DraftDataCollectorSubmissionFieldReferenceIDs { get; set; }

    /// <summary>
    /// False means the draft header row has not been written yet; PersistDraftSubmission and
    /// PersistDraftSubmissionFileToSite write it once and then set this to true. Only the draft
    /// constructor starts it as true, because a draft header already exists in that case.
    /// </summary>
    public bool IsDraftSubmissionSaved { get; set; }
    public bool IsNotForward { get; set; }
    public bool IsFormBuilt { get; set; }

    /// <summary>
    /// Compares the form's current version with the version stored on the submission, so both
    /// DataCollector and DataCollectorSubmission must be loaded before it is read.
    /// </summary>
    public bool IsLatestVersion => DataCollector.Version == DataCollectorSubmission.DataCollectorVersion;
    
    public bool IsFileFromSiteEnabled { get; set; }

    public bool IsFileFromSiteMandatory { get; set; }

    public bool IsFileFromSiteDirty { get; set; }

    public int? SelectedFileFromSiteAppID { get; set; }

    public bool OriginatesFromDocumentDistributor { get; set; }

    /// <summary>
    /// Setting a different name marks the file-from-site choice dirty, which in turn makes
    /// HasSubmissionChanged true; setting the same name again does nothing.
    /// </summary>
    public string SelectedFileFromSiteAppName
    {
        get { return _selectedFileFromSiteAppName; }
        set
        {
            if (value != _selectedFileFromSiteAppName)
            {
                _selectedFileFromSiteAppName = value;
                IsFileFromSiteDirty = true;
                OnPropertyChanged("SelectedFileFromSiteAppName");
                OnPropertyChanged("Instance");
            }
        }
    }

    public DataCollectorSubmissionViewModel ParentViewModel => _parentViewModel;

    public Field ParentField => _parentField;

    /// <summary>
    /// The stored submission row for the form's schedule field, if there is one; PersistSaveCommand
    /// appends it to the saved rows. It is only set when an existing submission or a draft is
    /// loaded.
    /// </summary>
    private DataCollectorSubmissionField ScheduleField { get; set; }

    /// <summary>
    /// Returns the position of the first mandatory field without a value in a flat list where each
    /// section header and each field take one slot. Each section adds one, and each field before
    /// the match adds one. For example, section A with two filled fields, then section B with a
    /// filled field followed by an empty mandatory one, gives 1+2+1+1 = 5, the zero-based slot of
    /// that field. With no such field the result is the total number of slots. As a side effect,
    /// every field's IsNewRecord is cleared.
    /// </summary>
    public int GetFirstEmptyMandatoryFieldIndex()
    {
        var mandatoryFieldFound = false;
        var index = 0;

        foreach (var section in Sections)
        {
            if (!mandatoryFieldFound)
                index++;
            foreach (var field in section.Fields)
            {
                if (field.IsMandatory && !field.HasValue)
                    mandatoryFieldFound = true;
                else if (!mandatoryFieldFound)
                    index++;
                field.IsNewRecord = false;
            }
        }

        return index;
    }

    /// <summary>
    /// Set from outside this class; when true, PersistSaveCommand saves even if nothing in the form
    /// is dirty.
    /// </summary>
    public bool HasVersionChanged { get; set; }

    /// <summary>
    /// True when loaded from a draft, when the file-from-site choice or the repeated sections have
    /// changed, or when any field in any section instance is dirty.
    /// </summary>
    public bool HasSubmissionChanged => Sections.SelectMany(s => s.Fields).Where(f => f.IsDirty).ToList() is {} && (LoadFromDraft || IsFileFromSiteDirty || IsRepeatedSectionsDirty || (from s in Sections.Cast<Section>() from f in s.Fields.Cast<Field>() select new {s, f}).Where(a => a.f.IsDirty).Select(_ => 1).Count() is var count && count > 0);

    public DataCollector DataCollector { get; set; }

    public DataCollectorSubmission DataCollectorSubmission { get; set; }

    /// <summary>
    /// Records of each repeated-section instance with its OrderIndex. The list is set on load,
    /// changed in place by AddRepeatingSection and RemoveRepeatingSection, and saved with the
    /// submission. A field row whose SectionInstanceID is not in this list is left out on save.
    /// </summary>
    public List<DataCollectorSubmissionRepeatedSection> DataCollectorSubmissionRepeatedSections { get; private set; }

    /// <summary>
    /// Set when repeating sections are added with copied data or removed, so that the change is
    /// saved even when no field is dirty.
    /// </summary>
    private bool IsRepeatedSectionsDirty { get; set; }

    /// <summary>
    /// Stored submission rows for the loaded record, with draft rows already merged in when loading
    /// from a draft.
    /// </summary>
    private List<DataCollectorSubmissionField> DataCollectorSubmissionFields { get; set; }

    /// <summary>
    /// Set to true only by a successful PersistSaveCommand; once it is set, PersistDraftSubmission
    /// stops writing drafts for this view model.
    /// </summary>
    public bool IsSubmissionSaved
    {
        get => _isSubmissionSaved;
        set => _isSubmissionSaved = value;
    }

    /// <summary>
    /// Set to true only by the create constructor; the setter notifies Instance so that bound views
    /// refresh.
    /// </summary>
    public bool IsNewRecord
    {
        get => _isNewRecord;
        set
        {
            _isNewRecord = value;
            OnPropertyChanged("Instance");
        }
    }

    /// <summary>
    /// Defaults to true when the form is not loaded or when GetAllowFurtherUpdate throws, so an
    /// error here leaves editing allowed; the exception is logged.
    /// </summary>
    public bool AllowFurtherUpdate
    {
        get
        {
            try
            {
                if (DataCollector != null)
                    return GetAllowFurtherUpdate();
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
            }

            return true;
        }
    }

    /// <summary>
    /// Decides whether the loaded submission may still be edited. A record with combined status 1,
    /// which PersistSaveCommand sets for a complete submit, is closed unless it is a linked-app
    /// child. Single-version forms close on first completion. Forms with ResubmissionActiveDays
    /// stay open while the record is not uploaded or not completed, or else until that many days
    /// after the start of its creation day. For example, a record created on day 10 at 15:00 with 3
    /// active days is cut off at midnight starting day 13. Every other case is editable.
    /// </summary>
    private bool GetAllowFurtherUpdate()
    {
        if (DataCollectorSubmission.CombinedSubmissionAndMediaStatus == 1 && !DataCollectorSubmission.IsLinkedAppChild)
        {
            return false;
        }

        if (DataCollector.SingleVersionSubmission) // don't allow edits when a submission has been completed once
            return !DataCollectorSubmission.ClientCompletedTimeStamp.HasValue;
        else if (DataCollector.ResubmissionActiveDays != null)
        {
            return !DataCollectorSubmission.ClientUploadedTimeStamp.HasValue ||
                   !DataCollectorSubmission.ClientCompletedTimeStamp.HasValue ||
                   DataCollectorSubmission.ClientCreatedTimeStamp.Date.AddDays(DataCollector.ResubmissionActiveDays.Value) > DateTimeHelper.NowCorrected();
        }

        return true;
    }

    /// <summary>
    /// Set by the linked-app constructor. A linked child skips the draft deletion on load, copies
    /// or locks matching parent values, and never starts a sync on save or forward.
    /// </summary>
    private bool _isLinkedAppChild { get; set; }
    /// <summary>
    /// Stored on the submission as its parent link during ExecuteLoadItemsCommand.
    /// </summary>
    private Guid? _linkedAppParentSubmissionStaticReferenceId { get; set; }

    /// <summary>
    /// The parent form's view model, searched for fields with the same title and field type when a
    /// linked child loads.
    /// </summary>
    private DataCollectorSubmissionViewModel _parentViewModel { get; set; }

    private Field _parentField { get; set; }

    public bool IsOpenedFromNewRecords { get; set; }

    /// <summary>
    /// Reopens a saved draft. AppId stays 0 until LoadDraftSubmission takes it from the draft, and
    /// IsDraftSubmissionSaved starts as true because the draft header already exists.
    /// </summary>
    public DataCollectorSubmissionViewModel(bool loadFromDraft)
    {
        LoadFromDraft = loadFromDraft;
        IsDraftSubmissionSaved = true;
        Sections = new ObservableCollection<Section>();
        DraftDataCollectorSubmissionFieldReferenceIDs = new List<string>();
        LoadItemsCommand = new Command(async () => { await ExecuteLoadItemsCommand(); });
    }

    /// <summary>
    /// Opens an existing submission for viewing by its local reference.
    /// </summary>
    public DataCollectorSubmissionViewModel(int appId, string submissionReference)
    {
        Sections = new ObservableCollection<Section>();
        DraftDataCollectorSubmissionFieldReferenceIDs = new List<string>();
        SubmissionTask = EditMode.View;
        LoadItemsCommand = new Command(async () => { await ExecuteLoadItemsCommand(); });
        AppId = appId;
        SubmissionReference = submissionReference;
    }

    /// <summary>
    /// Starts a new record for the form with the given ID.
    /// </summary>
    public DataCollectorSubmissionViewModel(int appId)
    {
        Sections = new ObservableCollection<Section>();
        DraftDataCollectorSubmissionFieldReferenceIDs = new List<string>();
        SubmissionTask = EditMode.Create;
        LoadItemsCommand = new Command(async () => { await ExecuteLoadItemsCommand(); });
        AppId = appId;
        IsNewRecord = true;
    }

    /// <summary>
    /// Opens a form as a linked-app child of a parent submission; a null reference means the child
    /// record does not exist yet, so the mode becomes Create.
    /// </summary>
    public DataCollectorSubmissionViewModel(int appId, string submissionReference, bool isLinkedAppChild,
        Guid parentSubmissionStaticReferenceId, DataCollectorSubmissionViewModel parentViewModel, Field parentField)
    {
        Sections = new ObservableCollection<Section>();
        DraftDataCollectorSubmissionFieldReferenceIDs = new List<string>();
        SubmissionTask = EditMode.View;
        LoadItemsCommand = new Command(async () => { await ExecuteLoadItemsCommand(); });
        AppId = appId;
        SubmissionReference = submissionReference;
        if (submissionReference == null)
            SubmissionTask = EditMode.Create;
        _isLinkedAppChild = isLinkedAppChild;
        _linkedAppParentSubmissionStaticReferenceId = parentSubmissionStaticReferenceId;
        _parentViewModel = parentViewModel;
        _parentField = parentField;
    }

    /// <summary>
    /// Loads only the form definition and title, without sections or a submission.
    /// </summary>
    public async Task InitialiseViewModel()
    {
        DataCollector = await UserDatabase.GetDataCollectorAsync(AppId);

        if (DataCollector != null)
            Title = DataCollector.Name;
    }

    /// <summary>
    /// Builds the whole form. It resets the submission and Sections, picks up a draft or discards
    /// one, and loads the form's sections, fields, validations and branching rules. It pairs each
    /// form field with its stored value per section instance, builds Sections in SortOrder, creates
    /// the evaluator and applies linked-app parent values. Errors are logged and not thrown, so a
    /// failure leaves whatever state had been reached. IsBusy blocks re-entry and, while it is set,
    /// also stops PersistDraftSubmission from writing.
    /// </summary>
    public async Task ExecuteLoadItemsCommand()
    {
        if (IsBusy)
            return;

        IsBusy = true;

        try
        {
            // A blank submission, so later steps have an object to read even when no draft or
            // record is found.
            DataCollectorSubmission = new DataCollectorSubmission();
            Sections.Clear();

            // Without a draft to load, DeleteDraftSubmission is called with no reference;
            // linked-app children skip this step.
            if (LoadFromDraft)
                await LoadDraftSubmission();
            else if (!_isLinkedAppChild)
                await DeleteDraftSubmission();

            // Read again because LoadDraftSubmission may have switched AppId to the draft's form.
            DataCollector = await UserDatabase.GetDataCollectorAsync(AppId);

            if (DataCollector != null)
            {
                Title = DataCollector.Name;

                var dcSections = await UserDatabase.GetDataCollectorSectionAsync(DataCollector.DataCollectorReferenceID);
                var dcFields = await UserDatabase.GetDataCollectorFieldAsync(DataCollector.DataCollectorReferenceID, false);
                var dcFieldValidation = await UserDatabase.GetDataCollectorFieldValidationsAsync(DataCollector.DataCollectorReferenceID);
                BranchingRules = await UserDatabase.GetDataCollectorBranchingRulesAsync(DataCollector.DataCollectorReferenceID);
                var itemFields = new List<FieldSubmissionPair>();

                // Existing records and drafts take their values from storage; a new record gets
                // empty fields instead.
                if (SubmissionTask == EditMode.View || LoadFromDraft)
                {
                    // A false result means no submission exists for SubmissionReference, and the
                    // field pairing below is skipped.
                    if (await LoadSubmission())
                    {
                        // The backing field is set directly so that restoring the stored choice
                        // does not mark it dirty.
                        SelectedFileFromSiteAppID = DataCollectorSubmission.SelectedFileFromSiteAppID;
                        _selectedFileFromSiteAppName = DataCollectorSubmission.SelectedFileFromSiteAppName;
                        DataCollectorSubmissionRepeatedSections = await GetSubmissionRepeatedSections();
                        LocalDiagnostics.LogEvent($"{DataCollectorSubmissionRepeatedSections?.Count() ?? 0} repeating sections loaded");
                        DataCollectorSubmissionFields = await GetSubmissionFields();
                        LocalDiagnostics.LogEvent($"{DataCollectorSubmissionFields?.Count() ?? 0} fields loaded");

                        foreach (var dcField in dcFields)
                        {
                            // Fields of a section that has repeated-section records get one pair
                            // per instance; other fields get a single pair.
                            var repeatedSectionInstances = DataCollectorSubmissionRepeatedSections.Where(s => s.DataCollectorSectionReferenceID == dcField.DataCollectorSectionReferenceID);

                            if (repeatedSectionInstances.Any())
                            {
                                foreach (var sectionInstance in repeatedSectionInstances)
                                {
                                    // Finds the stored value for this field and instance. A value
                                    // saved with no instance ID belongs to the instance at
                                    // OrderIndex 0, which covers values stored before the section
                                    // was first repeated.
                                    var sf = DataCollectorSubmissionFields.Where(sf => sf.DataCollectorFieldReferenceID == dcField.DataCollectorFieldReferenceID && (sf.SectionInstanceID == sectionInstance.DataCollectorSubmissionSectionInstanceID || (string.IsNullOrEmpty(sf.SectionInstanceID) && sectionInstance.OrderIndex == 0))).FirstOrDefault();

                                    itemFields.Add(new FieldSubmissionPair
                                    {
                                        Field = dcField,
                                        Validation = dcFieldValidation?.Where(f => f.DataCollectorFieldReferenceID == dcField.DataCollectorFieldReferenceID).FirstOrDefault(),
                                        Submission = sf,
                                        SectionInstanceID = sectionInstance.DataCollectorSubmissionSectionInstanceID
                                    });
                                }
                            }
                            else
                            {
                                // Takes the first stored value for the field whatever its
                                // instance, or null when there is none, which later yields an
                                // empty field.
                                var sf = DataCollectorSubmissionFields.Where(sf => sf.DataCollectorFieldReferenceID.Equals(dcField.DataCollectorFieldReferenceID)).FirstOrDefault();
                                itemFields.Add(new FieldSubmissionPair { Field = dcField, Validation = dcFieldValidation?.Where(f => f.DataCollectorFieldReferenceID == dcField.DataCollectorFieldReferenceID).FirstOrDefault(), Submission = sf });
                            }
                        }

                        // Kept so that PersistSaveCommand can save the schedule field's row with
                        // the rest.
                        ScheduleField = DataCollectorSubmissionFields.FirstOrDefault(f => f.DataCollectorFieldReferenceID == DataCollector.ScheduleFieldReferenceId);
                    }
                }
                else
                {
                    // The new submission gets its local reference from this constructor, and
                    // SubmissionReference follows it.
                    DataCollectorSubmission = new DataCollectorSubmission(DataCollector);
                    SubmissionReference = DataCollectorSubmission.DataCollectorSubmissionLocalReferenceID;
                    // Each section that allows more than one instance gets an initial record at
                    // OrderIndex 0 with a fresh GUID as its instance ID; the unique key joins the
                    // submission reference and that GUID.
                    DataCollectorSubmissionRepeatedSections = dcSections.Where(s => s.RepeatingSections > 1).Select(s =>
                    {
                        Guid g = Guid.NewGuid();
                        return new DataCollectorSubmissionRepeatedSection
                        {
                            UniqueKey = $"{DataCollectorSubmission.DataCollectorSubmissionLocalReferenceID}_{g.ToString()}",
                            DataCollectorSubmissionLocalReferenceID = DataCollectorSubmission.DataCollectorSubmissionLocalReferenceID,
                            DataCollectorSectionReferenceID = s.DataCollectorSectionReferenceID,
                            DataCollectorSubmissionSectionInstanceID = g.ToString(),
                            OrderIndex = 0,
                            IsOrphanedOneToManySection = false
                        };
                    }).ToList();

                    // Written as drafts straight away so that the instance IDs survive if the app
                    // is suspended before any field is edited.
                    await UserDatabase.PersistDraftDataCollectorSubmissionRepeatedSectionsAsync(DataCollectorSubmissionRepeatedSections.Select(s => new DraftDataCollectorSubmissionRepeatedSection(s)).ToList());
                    // Fields of repeating sections take their section's initial instance ID;
                    // fields of other sections get null.
                    itemFields = dcFields.Select(dcField => new FieldSubmissionPair
                    {
                        Field = dcField,
                        Validation = dcFieldValidation?.Where(f => f.DataCollectorFieldReferenceID == dcField.DataCollectorFieldReferenceID).FirstOrDefault(),
                        SectionInstanceID = DataCollectorSubmissionRepeatedSections.FirstOrDefault(rs => dcField.DataCollectorSectionReferenceID == rs.DataCollectorSectionReferenceID)?.DataCollectorSubmissionSectionInstanceID,
                        Submission = null
                    }).ToList();
                }

                var sections = new List<Section>();

                // Sections are added in SortOrder and the fields within each in their own
                // SortOrder; a repeating section may expand into several Section objects.
                foreach (var dcSection in dcSections.OrderBy(s => s.SortOrder))
                {
                    var sectionFields = itemFields.Where(x => x.Field.DataCollectorSectionReferenceID == dcSection.DataCollectorSectionReferenceID).OrderBy(o => o.Field.SortOrder).ToList();
                    var repeatedSections = DataCollectorSubmissionRepeatedSections.Where(s => s.DataCollectorSectionReferenceID == dcSection.DataCollectorSectionReferenceID).ToList();
                    var builtSections = await BuildSection(dcSection, sectionFields, repeatedSections);
                    sections.AddRange(builtSections);
                }

                // A new collection replaces the one cleared at the start, so anything still
                // holding the old collection keeps the empty one.
                Sections = new ObservableCollection<Section>(sections);
                IsFileFromSiteEnabled = DataCollector.FileFromSiteEnabled;
                IsFileFromSiteMandatory = DataCollector.FileFromSiteMandatory;
                BranchingEvaluator?.Dispose(); //Scenario where, refresh and backup persisted draft causes double subscription
                BranchingEvaluator = new BranchingAndCalculationsEvaluator(BranchingRules, Sections, DataCollectorSubmission.IsOneToManySubmission, DataCollector.IsOneToMany);
                DataCollectorSubmission.IsLinkedAppChild = _isLinkedAppChild;
                // A linked child carries its parent reference, and its field values are matched
                // against the parent by title and field type.
                if (_isLinkedAppChild)
                {
                    DataCollectorSubmission.LinkedAppParentSubmissionStaticReferenceId = _linkedAppParentSubmissionStaticReferenceId;
                    if (ParentViewModel != null)
                    {
                        // For a new child, each field with a matching parent field takes the
                        // parent's value and is flagged as set on load, which SetFieldlDirtyFlag
                        // treats as dirty. It is then marked for locking, locked, and passed to
                        // PersistDraftSubmission.
                        if (SubmissionTask == EditMode.Create)
                        {
                            foreach (var field in sections.SelectMany(s => s.Fields))
                            {
                                // Takes the first parent field in the parent's section order with
                                // the same title and field type, so when the parent has repeated
                                // sections, its first instance supplies the value.
                                var parentViewModelField = ParentViewModel.Sections.SelectMany(s =>
                                    s.Fields.Where(f => f.Title == field.Title &&
                                                        f.DataCollectorField.FieldType ==
                                                        field.DataCollectorField.FieldType)).FirstOrDefault();

                                if (parentViewModelField != null)
                                {
                                    field.SetValueFromField(parentViewModelField);
                                    field.ValueSetOnLoad = true;
                                    field.DataCollectorSubmissionField.PopulatedForLock = true;
                                    field.ApplyLocking();
                                    await PersistDraftSubmission(field);
                                }
                            }
                        }
                        else
                        {
                            // For an existing child, stored values stay as they are and matching
                            // fields are only locked.
                            foreach (var field in sections.SelectMany(s => s.Fields))
                            {
                                var parentViewModelField = ParentViewModel.Sections.SelectMany(s =>
                                    s.Fields.Where(f => f.Title == field.Title && f.DataCollectorField.FieldType == field.DataCollectorField.FieldType)).FirstOrDefault();

                                if (parentViewModelField != null)
                                {
                                    field.DataCollectorSubmissionField.PopulatedForLock = true;
                                    field.ApplyLocking();
                                }
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Turns every record in DataCollectorSubmissionRepeatedSections into a draft row and writes
    /// them all in one call.
    /// </summary>
    public async Task PersistDraftDataCollectorSubmissionRepeatedSectionsAsync()
    {
        await UserDatabase.PersistDraftDataCollectorSubmissionRepeatedSectionsAsync(DataCollectorSubmissionRepeatedSections.Select(s => new DraftDataCollectorSubmissionRepeatedSection(s)).ToList());
    }

    /// <summary>
    /// A section can take another instance while its count in Sections is below
    /// AllowedSectionInstancesCount, which BuildSection sets to at least 1. For example, a section
    /// allowing 3 returns true with 2 instances and false with 3; a section allowing 0 or 1 never
    /// repeats. On a one-to-many form, only a one-to-many submission may repeat.
    /// </summary>
    public bool AllowFurtherRepeatingSection(Guid sectionReferenceId)
    {
        var instanceCount = Sections.Where(s => s.ID == sectionReferenceId).Count();
        var allowedInstancesCount = Sections.FirstOrDefault(s => s.ID == sectionReferenceId)?.AllowedSectionInstancesCount ?? 0;

        return instanceCount < allowedInstancesCount && (!DataCollector.IsOneToMany || DataCollectorSubmission.IsOneToManySubmission);
    }

    /// <summary>
    /// Adds a copy of the given section instance directly after it. Returns the new section with
    /// whether yet another may be added, or null when the form blocks repeats, the instance is not
    /// found, or the limit is reached.
    /// </summary>
    public async Task<Tuple<Section, bool>>
        AddRepeatingSection(Guid sourceSectionInstance, bool copyFieldData)
    {
        var furtherSectionsAllowed = false;
        //If this form is one to many and ths submission is not one to many, disable the ability for the one to many submission to have repeating sections.
        //Reason for this is that repeating sections are supposed to be immutable and new too many submissions have no defined maximum one to many sections they may have
        if (DataCollector.IsOneToMany && !DataCollectorSubmission.IsOneToManySubmission)
            return null;

        //Find the source section being templated from and count number of instances already existing of the section being repeated
        var sourceSection = Sections.FirstOrDefault(s => s.InstanceID == sourceSectionInstance);
        // If the source is not found, its ID is null, nothing matches and the count is 0.
        var noExistingInstances = Sections.Where(s => s.ID == sourceSection?.ID).Count();

        if (sourceSection != null
            && noExistingInstances < sourceSection.AllowedSectionInstancesCount)
        {
            //If never repeated before, we need to insert a repeated section placeholder for the initial instance with a order index of 0
            //This is especially important for one to many sections as they might already have values that we need to update to reflect the new index of 1
            //See treatment further below that increments all indexs after zero if there's at least one already 
            if (!DataCollectorSubmissionRepeatedSections.Where(s => s.DataCollectorSectionReferenceID == sourceSection.ID.ToString()).Any())
            {
                // The placeholder reuses the source instance ID, so the fields already on screen
                // stay attached to it.
                DataCollectorSubmissionRepeatedSections.Add(new DataCollectorSubmissionRepeatedSection
                {
                    UniqueKey = $"{DataCollectorSubmission.DataCollectorSubmissionLocalReferenceID}_{sourceSection.InstanceID}",
                    DataCollectorSubmissionLocalReferenceID = DataCollectorSubmission.DataCollectorSubmissionLocalReferenceID,
                    DataCollectorSectionReferenceID = sourceSection.ID.ToString(),
                    DataCollectorSubmissionSectionInstanceID = sourceSection.InstanceID.ToString(),
                    OrderIndex = 0,
                    IsOrphanedOneToManySection = false
                });

                //Since not saved to db, we need to mark all fields as dirty even if they don't have a value, so they are saved when the form is saved
                foreach (var field in sourceSection.Fields)
                {
                    // Gives each field of the first instance the instance ID it will be saved
                    // under.
                    field.SectionInstanceID = sourceSection.InstanceID;
                    field.IsDirtyWithoutChanges = true;
                    await PersistDraftSubmission(field);
                }
            }

            // With copyFieldData the clone keeps the values of copyable fields; otherwise it
            // starts empty.
            var newSection = copyFieldData ? sourceSection.CloneSectionWithCopyableFieldValues() : sourceSection.CloneSectionWithoutFieldValues();
            Sections.Add(newSection);
            var index = noExistingInstances++;
            // First needs a record for the source instance; the placeholder above supplies one
            // when the section had no records at all.
            var sourceInstance = DataCollectorSubmissionRepeatedSections.First(s => s.DataCollectorSubmissionSectionInstanceID == sourceSection.InstanceID.ToString());
            //Update the index of the DataCollectorSubmissionRepeatedSections sections that come after the repeated section
            //so the repeat sections can be ordered by their index correctly for output
            foreach (var inst in DataCollectorSubmissionRepeatedSections.Where(s => s.DataCollectorSectionReferenceID == sourceSection.ID.ToString()).Where(s => s.OrderIndex > sourceInstance.OrderIndex))
            {
                // Makes room after the source: with instances at 0, 1 and 2, repeating the one at
                // 1 moves 2 to 3, and the new instance takes 2.
                inst.OrderIndex++;
            }

            DataCollectorSubmissionRepeatedSections.Add(new DataCollectorSubmissionRepeatedSection
            {
                UniqueKey = $"{DataCollectorSubmission.DataCollectorSubmissionLocalReferenceID}_{newSection.InstanceID}",
                DataCollectorSubmissionLocalReferenceID = DataCollectorSubmission.DataCollectorSubmissionLocalReferenceID,
                DataCollectorSectionReferenceID = newSection.ID.ToString(),
                DataCollectorSubmissionSectionInstanceID = newSection.InstanceID.ToString(),
                OrderIndex = sourceInstance.OrderIndex + 1,
                IsOrphanedOneToManySection = false
            });
            // Sets the index shown on the new section and on each of its fields.
            var orderIndex = sourceInstance.OrderIndex + 1;
            newSection.RepeatingSectionIndex = orderIndex;
            //Set the Repeating section index of all the fields in the newly added section so that the formatting reflects expected index
            foreach (var field in newSection.Fields)
            {
                field.RepeatingSectionIndex = orderIndex;
            }
            //Persist it all on the draft repeating section object so that data is not lost on app suspend
            await UserDatabase.PersistDraftDataCollectorSubmissionRepeatedSectionsAsync(DataCollectorSubmissionRepeatedSections.Select(s => new DraftDataCollectorSubmissionRepeatedSection(s)).ToList());
            // Only copied values need draft rows, since an empty clone has nothing to save yet;
            // only this case marks the repeated sections dirty here.
            if (copyFieldData)
            {
                // Fields without a value are skipped, and PersistDraftSubmission still writes only
                // fields that are dirty and not exempt from drafts.
                foreach (var field in newSection.Fields.Where(f => f.HasValue))
                {
                    await PersistDraftSubmission(field);
                }
                IsRepeatedSectionsDirty = true;
            }

            //We will pass this information to the page so it can update the add and remove icons
            furtherSectionsAllowed = AllowFurtherRepeatingSection(sourceSection.ID);
            //Need to recreate the evaluator to insure the cloned fields have subscriptions
            BranchingEvaluator?.Dispose(); //Scenario where, refresh and backup persisted draft causes double subscription
            BranchingEvaluator = new BranchingAndCalculationsEvaluator(BranchingRules, Sections, DataCollectorSubmission.IsOneToManySubmission, DataCollector.IsOneToMany);

            return new Tuple<Section, bool>(newSection, furtherSectionsAllowed);
        }

        return null;
    }

    /// <summary>
    /// Removes the given section instance when its section has more than one instance. Returns
    /// whether it was removed and whether another instance may now be added. The evaluator is
    /// rebuilt even when nothing was removed.
    /// </summary>
    public async Task<(bool, bool)> RemoveRepeatingSection(Guid sourceSectionInstance)
    {
        var furtherSectionsAllowed = false;
        var actionPerformed = false;
        var sourceSection = Sections.FirstOrDefault(s => s.InstanceID == sourceSectionInstance);
        var noExistingInstances = Sections.Where(s => s.ID == sourceSection?.ID).Count();

        // The last instance of a section is never removed, so each section always keeps at least
        // one.
        if (sourceSection != null && noExistingInstances > 1)
        {
            Sections.Remove(sourceSection);
            noExistingInstances--;
            // Looks up the record of the removed instance; its OrderIndex decides which later
            // records move down.
            var sourceInstance = DataCollectorSubmissionRepeatedSections.First(s => s.DataCollectorSubmissionSectionInstanceID == sourceSection.InstanceID.ToString());
            //Update the index of the DataCollectorSubmissionRepeatedSections sections that come after the repeated section
            //so the repeat sections can be ordered by their index correctly for output
            foreach (var instance in DataCollectorSubmissionRepeatedSections.Where(s => s.DataCollectorSectionReferenceID == sourceSection.ID.ToString()).Where(s => s.OrderIndex > sourceInstance.OrderIndex))
            {
                // Closes the gap: with instances at 0, 1, 2 and 3, removing the one at 1 moves 2
                // to 1 and 3 to 2.
                instance.OrderIndex--;
            }
            DataCollectorSubmissionRepeatedSections.Remove(sourceInstance);
            //Persist it all on the draft repeating section object so that data is not lost on app suspend
            await UserDatabase.PersistDraftDataCollectorSubmissionRepeatedSectionsAsync(DataCollectorSubmissionRepeatedSections.Select(s => new DraftDataCollectorSubmissionRepeatedSection(s)).ToList());
            //We have to mark the form as dirty, so the can save and refresh happen when the form is saved / moved away from and back to
            //In the repeating section only scenario, if a form moves away from and back to (the form caches repeating sections in viewModel.Sections),  and have not been refreshed from SQLite, repeating sections don't undergo un-repeat (deletion from DB) when form is saved 
            IsRepeatedSectionsDirty = true;
            actionPerformed = true;
        }
        if (sourceSection != null)
        {
            //We will pass this information to the page so it can update the add and remove icons
            furtherSectionsAllowed = AllowFurtherRepeatingSection(sourceSection.ID);
        }
        //Need to recreate the evaluator to insure the cloned fields have subscriptions
        BranchingEvaluator?.Dispose(); //Scenario where, refresh and backup persisted draft causes double subscription
        BranchingEvaluator = new BranchingAndCalculationsEvaluator(BranchingRules, Sections, DataCollectorSubmission.IsOneToManySubmission, DataCollector.IsOneToMany);

        return (actionPerformed, furtherSectionsAllowed);
    }

    /// <summary>
    /// Passes the current edit permission to the evaluator; returns null when no form has loaded.
    /// </summary>
    public BranchingEvaluationResult EvaluateBranching(bool isDoNotPublishSelected) => BranchingEvaluator?.EvaluateBranching(AllowFurtherUpdate, isDoNotPublishSelected);

    /// <summary>
    /// Does nothing before the evaluator exists.
    /// </summary>
    public void PopulateDateCalculationFields(bool isSubmit = false, bool todayOnly = false)
    {
        BranchingEvaluator?.PopulateDateCalculationFields(isSubmit, todayOnly);
    }

    /// <summary>
    /// Reports whether giving the field newValue would hide a field that already holds data. Take a
    /// select field whose current option is the one that repeats its section: if another option is
    /// chosen, the result is true when any instance of that section after this one holds a value.
    /// In every other case the evaluator decides, and a missing evaluator gives false.
    /// </summary>
    public bool WillUpdateHidePopulatedField(Field field, object newValue, bool isDoNotPublishSelected)
    {
        if (field is SelectField)
        {
            var section = Sections.FirstOrDefault(s => s.Fields.Contains(field));

            if (!string.IsNullOrEmpty(section?.RepeatSectionWhenOptionSelected) &&
                (field as SelectField)?.Value?.ReferenceID.ToString() == section?.RepeatSectionWhenOptionSelected)
            {
                if (!((newValue as SelectOption)?.ReferenceID.ToString() == section.RepeatSectionWhenOptionSelected))
                {
                    var foundPrimary = false;

                    // Walks the instances in Sections order and checks only those after the
                    // field's own instance.
                    foreach (var s in Sections.Where(s => s.ID == section.ID).ToList())
                    {
                        if (foundPrimary)
                        {
                            if (s.Fields.Any(f => f.HasValue))
                                return true;
                        }

                        // Becomes true at the field's own instance and stays true for the rest of
                        // the walk.
                        foundPrimary = foundPrimary || s == section;
                    }
                }
            }
        }

        return BranchingEvaluator?.WillUpdateHidePopulatedField(field, newValue, isDoNotPublishSelected) == true;
    }

    /// <summary>
    /// Stores the chosen target app for file-from-site; choosing the same ID again, including null
    /// for none, does nothing.
    /// </summary>
    public async Task PersistDraftSubmissionFileToSite(SelectOption selectedApp)
    {
        //Anytime this is used it reflect user wanting to send to another app, so we need the changed bool to be set to true so on exit, it triggers a save etc.
        if (SelectedFileFromSiteAppID != selectedApp?.ID)
        {
            SelectedFileFromSiteAppID = selectedApp?.ID;
            // Goes through the property so that IsFileFromSiteDirty is set and the change is saved
            // on exit.
            SelectedFileFromSiteAppName = selectedApp?.Title;

            // Writes the draft header once, as PersistDraftSubmission does, before the
            // file-from-site choice is stored.
            if (!IsDraftSubmissionSaved)
            {
                // Don't exit here based on whether a field is dirty, as persist will probably get called for lots of selects
                var draftDataCollectorSubmission = new DraftDataCollectorSubmission(DataCollectorSubmission);
                await UserDatabase.PersistDraftDataCollectorSubmissionAsync(draftDataCollectorSubmission);

                IsDraftSubmissionSaved = true;
            }
            await UserDatabase.PersistDraftSubmissionFileToSiteAsync(selectedApp?.ID, selectedApp?.Title);
        }
    }

    /// <summary>
    /// Takes one stored draft as the submission and sets SubmissionReference, AppId, the edit mode
    /// and the file-from-site choice from it. When no draft matches, nothing changes and the blank
    /// submission stays.
    /// </summary>
    private async Task LoadDraftSubmission()
    {
        var drafts = await UserDatabase.GetDraftDataCollectorSubmissionAsync();

        // Because && binds tighter than ||, a draft matches when AppId is 0 and it is not a linked
        // child, or when its form ID equals AppId; the first match is taken.
        if (drafts != null && drafts.Any(d => d.IsLinkedAppChild == false && AppId == 0 || d.DataCollectorID == AppId))
        {
            DataCollectorSubmission =
                drafts.First(d => d.IsLinkedAppChild == false && AppId == 0 || d.DataCollectorID == AppId);
            SubmissionReference = DataCollectorSubmission.DataCollectorSubmissionLocalReferenceID;
            AppId = DataCollectorSubmission.DataCollectorID;

            // When the database already holds this reference at this revision, the draft edits it;
            // otherwise the draft is still a new record.
            var submissionHasBeenSaved = await UserDatabase.HasSubmission(DataCollectorSubmission.DataCollectorSubmissionLocalReferenceID, DataCollectorSubmission.RevisionNumber);

            SubmissionTask = submissionHasBeenSaved ? EditMode.Edit : EditMode.Create;
            SelectedFileFromSiteAppID = DataCollectorSubmission.SelectedFileFromSiteAppID;
            _selectedFileFromSiteAppName = DataCollectorSubmission.SelectedFileFromSiteAppName;
        }
    }

    /// <summary>
    /// Returns the stored media for a submission field. When loading from a draft and the field has
    /// any draft media, every stored row for that field is replaced by the draft rows.
    /// </summary>
    private async Task<List<DataCollectorSubmissionMedia>> GetSubmissionMedia(string dataCollectorSubmissionFieldReferenceID)
    {
        var dataCollectorSubmissionMedia = await UserDatabase.GetDataCollectorSubmissionMediaAsync(dataCollectorSubmissionFieldReferenceID);

        if (LoadFromDraft)
        {
            var drafts = await UserDatabase.GetDraftDataCollectorSubmissionMediaAsync(dataCollectorSubmissionFieldReferenceID);

            if (drafts != null && drafts.Any())
            {
                dataCollectorSubmissionMedia.RemoveAll(x =>
                    x.DataCollectorSubmissionFieldReferenceID == dataCollectorSubmissionFieldReferenceID);
                dataCollectorSubmissionMedia.AddRange(drafts.Where(d =>
                    d.DataCollectorSubmissionFieldReferenceID == dataCollectorSubmissionFieldReferenceID));
            }
        }

        return dataCollectorSubmissionMedia;
    }

    /// <summary>
    /// Merges repeated-section records per section. When the draft has any record for a section,
    /// all stored records of that section are dropped and the draft's records are used. For
    /// example, stored instances X and Y plus a draft holding X, Y and Z yield X, Y and Z from the
    /// draft.
    /// </summary>
    private async Task<List<DataCollectorSubmissionRepeatedSection>> GetSubmissionRepeatedSections()
    {
        var dataCollectorSubmissionRepeatedSections = await UserDatabase.GetDataCollectorSubmissionRepeatedSectionsAsync(DataCollectorSubmission.DataCollectorSubmissionLocalReferenceID);

        if (LoadFromDraft)
        {
            var drafts = await UserDatabase.GetDraftDataCollectorSubmissionRepeatedSectionsAsync(DataCollectorSubmission.DataCollectorSubmissionLocalReferenceID);

            if (drafts != null && drafts.Any())
            {
                var sectionsInDraft = drafts.Select(d => d.DataCollectorSectionReferenceID);
                dataCollectorSubmissionRepeatedSections.RemoveAll(x => sectionsInDraft.Contains(x.DataCollectorSectionReferenceID));
                dataCollectorSubmissionRepeatedSections.AddRange(drafts);
            }
        }

        return dataCollectorSubmissionRepeatedSections;
    }

    /// <summary>
    /// Merges field rows by submission field reference: a stored row with a draft copy is replaced
    /// by that copy, and draft rows with no stored match are added.
    /// </summary>
    private async Task<List<DataCollectorSubmissionField>> GetSubmissionFields()
    {
        var dataCollectorSubmissionFields = await UserDatabase.GetDataCollectorSubmissionFieldAsync(DataCollectorSubmission.DataCollectorSubmissionLocalReferenceID);

        if (LoadFromDraft)
        {
            var drafts = await UserDatabase.GetDraftDataCollectorSubmissionFieldAsync(DataCollectorSubmission.DataCollectorSubmissionLocalReferenceID);

            if (drafts != null && drafts.Any())
            {
                // Kept for SetFieldlDirtyFlag so that fields with draft values count as changed.
                DraftDataCollectorSubmissionFieldReferenceIDs = drafts.Select(d => d.DataCollectorSubmissionFieldReferenceID).ToList();
                dataCollectorSubmissionFields.RemoveAll(x => DraftDataCollectorSubmissionFieldReferenceIDs.Contains(x.DataCollectorSubmissionFieldReferenceID));
                dataCollectorSubmissionFields.AddRange(drafts);
            }
        }

        return dataCollectorSubmissionFields;
    }

    /// <summary>
    /// For a draft, the submission was already set by LoadDraftSubmission, or is still the blank
    /// one if no draft matched, so true is returned without a lookup.
    /// </summary>
    private async Task<bool> LoadSubmission()
    {
        if (LoadFromDraft)
            return true;
        DataCollectorSubmission = await UserDatabase.GetDataCollectorSubmissionAsync(SubmissionReference);
        LocalDiagnostics.LogEvent($"Submission loaded: {DataCollectorSubmission?.DataCollectorSubmissionID ?? 0}");
        return DataCollectorSubmission != null;
    }

    /// <summary>
    /// Turns one form section into one Section per instance. Instance IDs come from the paired
    /// fields and are ordered by the OrderIndex of their records; an instance without a record goes
    /// last through int.MaxValue. For example, instances a at 1, b at 0 and c without a record give
    /// b, a, c. A section whose fields carry no instance IDs becomes one Section with a new GUID,
    /// and its fields are built with a null instance ID.
    /// </summary>
    private async Task<List<Section>> BuildSection(DataCollectorSection dcSection, List<FieldSubmissionPair> sectionFields, IEnumerable<DataCollectorSubmissionRepeatedSection> repeatedSections)
    {
        var result = new List<Section>();

        // Only fields carrying an instance ID are grouped here, and Distinct keeps one entry per
        // instance.
        var instances = sectionFields.Where(f => !string.IsNullOrEmpty(f.SectionInstanceID)).Select(f => f.SectionInstanceID).Distinct();

        if (instances.Any())
        {
            //Sorting was getting all whacky and is mission critical, so decided to use a dictionary and sort that to get the sections through correct order
            var dict = new Dictionary<string, int>();

            foreach (var instance in instances)
                dict[instance] = repeatedSections.FirstOrDefault(r => r.DataCollectorSubmissionSectionInstanceID == instance)?.OrderIndex ?? int.MaxValue;

            // Dictionary order is not defined, so the order comes only from sorting by OrderIndex.
            foreach (var instance in dict.OrderBy(x => x.Value))
            {
                string sectionInstanceId = String.IsNullOrEmpty(instance.Key) ? Guid.NewGuid().ToString() : instance.Key;
                // AllowedSectionInstancesCount is at least 1, so a section with RepeatingSections
                // 0 still has its one instance.
                result.Add(new Section
                {
                    Fields = await BuildFieldList(sectionFields.Where(f => f.SectionInstanceID == instance.Key).ToList(), dcSection, sectionInstanceId),
                    ID = new Guid(dcSection.DataCollectorSectionReferenceID),
                    InstanceID = Guid.Parse(sectionInstanceId),
                    Title = dcSection.Title,
                    CollapseOnMobile = dcSection.CollapseOnMobile,
                    ToolTipPDFFilename = dcSection.ToolTipDocumentFileName,
                    ToolTipText = dcSection.ToolTipText,
                    AllowedSectionInstancesCount = Math.Max(1, dcSection.RepeatingSections),
                    RepeatSectionWhenOptionSelected = dcSection.RepeatSectionWhenOptionSelected,
                    IsOrphanedOneToManySection = repeatedSections.FirstOrDefault(r => r.DataCollectorSubmissionSectionInstanceID == instance.Key)?.IsOrphanedOneToManySection ?? false,
                    IsLinkedApp = dcSection.IsLinkedApp,
                    LinkedAppFormId = dcSection.LinkedAppFormId,
                    LinkedAppResponseFieldValue = dcSection.LinkedAppResponseFieldValue,
                    LinkedAppLinkedText = dcSection.LinkedAppLinkedText,
                    LinkedAppSummaryLabelFields = dcSection.LinkedAppSummaryLabelFields
                });
            }
        }
        else
        {
            var instanceId = Guid.NewGuid();

            result.Add(new Section
            {
                Fields = await BuildFieldList(sectionFields, dcSection, null),
                ID = new Guid(dcSection.DataCollectorSectionReferenceID),
                InstanceID = instanceId,
                Title = dcSection.Title,
                CollapseOnMobile = dcSection.CollapseOnMobile,
                ToolTipPDFFilename = dcSection.ToolTipDocumentFileName,
                ToolTipText = dcSection.ToolTipText,
                AllowedSectionInstancesCount = Math.Max(1, dcSection.RepeatingSections),
                RepeatSectionWhenOptionSelected = dcSection.RepeatSectionWhenOptionSelected,
                IsOrphanedOneToManySection = false,
                IsLinkedApp = dcSection.IsLinkedApp,
                LinkedAppFormId = dcSection.LinkedAppFormId,
                LinkedAppResponseFieldValue = dcSection.LinkedAppResponseFieldValue,
                LinkedAppLinkedText = dcSection.LinkedAppLinkedText,
                LinkedAppSummaryLabelFields = dcSection.LinkedAppSummaryLabelFields
            });
        }

        return result;
    }

    /// <summary>
    /// Caches last for this view model's lifetime and are never cleared, so a reload reuses what
    /// was read the first time, and several fields can share one list.
    /// </summary>
    private readonly Dictionary<string, List<SelectOption>> _selectOptionsCache = new Dictionary<string, List<SelectOption>>();

    /// <summary>
    /// Loads a field's options once, sorted by SortOrder, with each option reference turned into a
    /// Guid.
    /// </summary>
    private async Task<List<SelectOption>> GetSelectOptionsCached(string dataCollectorFieldReferenceID)
    {
        if (!_selectOptionsCache.TryGetValue(dataCollectorFieldReferenceID, out var options))
        {
            options = (await UserDatabase.GetDataCollectorOptionAsync(dataCollectorFieldReferenceID)).OrderBy(o => o.SortOrder).Select(o => new SelectOption()
            {
                ReferenceID = new Guid(o.DataCollectorOptionReferenceID),
                Title = o.Value,
            }).ToList();
            _selectOptionsCache[dataCollectorFieldReferenceID] = options;
        }
        return options;
    }

    /// <summary>
    /// Caches per global data field for cascading columns, options, and the multi-select and
    /// cascading flags, each filled on first use in the same way as the select option cache.
    /// </summary>
    private readonly Dictionary<int, List<CascadingColumn>> _gdfCascadingColumnsCache = new Dictionary<int, List<CascadingColumn>>();
    private readonly Dictionary<int, List<SelectOption>> _gdfOptionsCache = new Dictionary<int, List<SelectOption>>();
    private readonly Dictionary<int, bool> _isGdfMultiSelecCache = new Dictionary<int, bool>();
    private readonly Dictionary<int, bool> _isGdfCascadingSelectCache = new Dictionary<int, bool>();

    /// <summary>
    /// BuildFieldList calls this only for cascading global data fields and passes an empty list
    /// otherwise.
    /// </summary>
    private async Task<List<CascadingColumn>> GetGlobalDataFieldCascadingColumnsCached(int globalDataFieldId)
    {
        if (!_gdfCascadingColumnsCache.TryGetValue(globalDataFieldId, out var columns))
        {
            columns = (await UserDatabase.GetGlobalDataFieldCascadingColumnsAsync(globalDataFieldId)).Select(c => new CascadingColumn
            {
                ColumnId = c.GlobalDataFieldCascadingColumnId,
                SortOrder = c.SortOrder,
                Title = c.Title
            }).ToList();
            _gdfCascadingColumnsCache[globalDataFieldId] = columns;
        }
        return columns;
    }

    private async Task<List<SelectOption>> GetGlobalDataFieldOptionsCached(int globalDataFieldId)
    {
        if (!_gdfOptionsCache.TryGetValue(globalDataFieldId, out var options))
        {
            // Options keep their cascading column and PDF link as well as the title.
            options = (await UserDatabase.GetGlobalDataFieldOptionAsync(globalDataFieldId)).OrderBy(o => o.SortOrder).Select(o => new SelectOption
            {
                ReferenceID = new Guid(o.ReferenceId),
                Title = o.Title,
                CascadingColumnId = o.CascadingColumnId,
                PdfUrl = o.PdfUrl
            }).ToList();
            _gdfOptionsCache[globalDataFieldId] = options;
        }
        return options;
    }

    private async Task<bool> IsGlobalDataFieldMultiSelectCached(int globalDataFieldId)
    {
        if (!_isGdfMultiSelecCache.TryGetValue(globalDataFieldId, out var isMulti))
        {
            isMulti = await UserDatabase.IsGlobalDataFieldMultiSelectAsync(globalDataFieldId);
            _isGdfMultiSelecCache[globalDataFieldId] = isMulti;
        }
        return isMulti;
    }

    private async Task<bool> IsGlobalDataFieldCascadingSelectCached(int globalDataFieldId)
    {
        if (!_isGdfCascadingSelectCache.TryGetValue(globalDataFieldId, out var isCascading))
        {
            isCascading = await UserDatabase.IsGlobalDataFieldCascadingSelectAsync(globalDataFieldId);
            _isGdfCascadingSelectCache[globalDataFieldId] = isCascading;
        }
        return isCascading;
    }

    /// <summary>
    /// Returns the media of a stored field that belong to the same submission; a field with no
    /// stored value has none.
    /// </summary>
    private async Task<List<DataCollectorSubmissionMedia>> GetMedia(FieldSubmissionPair itemField)
    {
        if (itemField.Submission != null)
        {
            return ((await GetSubmissionMedia(itemField.Submission.DataCollectorSubmissionFieldReferenceID))).Where(m =>
                m.DataCollectorSubmissionLocalReferenceID == itemField.Submission.DataCollectorSubmissionLocalReferenceID).ToList();
        }

        return new List<DataCollectorSubmissionMedia>();
    }

    /// <summary>
    /// Calculation and date calculation rules are cached per form field, in the same way as select
    /// options.
    /// </summary>
    private readonly Dictionary<string, List<DataCollectorFieldCalculationRule>> _calculatrionRulesCache = new Dictionary<string, List<DataCollectorFieldCalculationRule>>();

    private async Task<List<DataCollectorFieldCalculationRule>> GetCalculationRulesCached(string dataCollectorFieldReferenceID)
    {
        if (!_calculatrionRulesCache.TryGetValue(dataCollectorFieldReferenceID, out var options))
        {
            options = await UserDatabase.GetCalculationRulesAsync(dataCollectorFieldReferenceID);
            _calculatrionRulesCache[dataCollectorFieldReferenceID] = options;
        }
        return options;
    }

    private readonly Dictionary<string, List<DataCollectorFieldDateCalculationRule>> _dateCalculatrionRulesCache = new Dictionary<string, List<DataCollectorFieldDateCalculationRule>>();

    private async Task<List<DataCollectorFieldDateCalculationRule>> GetDateCalculationRulesCached(string dataCollectorFieldReferenceID)
    {
        if (!_dateCalculatrionRulesCache.TryGetValue(dataCollectorFieldReferenceID, out var options))
        {
            options = await UserDatabase.GetDateCalculationRulesAsync(dataCollectorFieldReferenceID);
            _dateCalculatrionRulesCache[dataCollectorFieldReferenceID] = options;
        }

        return options;
    }

    /// <summary>
    /// Thin wrappers over UserDatabase for callers outside this class.
    /// </summary>
    public async Task<DataCollector> GetDataCollectorAsync(int dataCollectorId)
    {
        return await UserDatabase.GetDataCollectorAsync(dataCollectorId);
    }

    public async Task<List<DataCollectorSubmissionField>> GetDataCollectorSubmissionFieldsAsync(string dataCollectorSubmissionReferenceID, List<string> fieldReferenceIds)
    {
        return await UserDatabase.GetDataCollectorSubmissionFieldsAsync(dataCollectorSubmissionReferenceID, fieldReferenceIds);
    }

    /// <summary>
    /// After load, a field counts as dirty only when it came with a draft value or its value was
    /// set during load; every other field starts clean.
    /// </summary>
    public void SetFieldlDirtyFlag(Field field) => field.IsDirty = (LoadFromDraft && DraftDataCollectorSubmissionFieldReferenceIDs.Contains(field.DataCollectorSubmissionField.DataCollectorSubmissionFieldReferenceID)) || field.ValueSetOnLoad;

    /// <summary>
    /// Logs which submission's draft is being deleted, using the loaded submission's reference when
    /// none is given.
    /// </summary>
    public async Task DeleteDraftSubmission(string dataCollectorSubmissionLocalReferenceID = null)
    {
        string submissionReferenceId = dataCollectorSubmissionLocalReferenceID ?? DataCollectorSubmission.DataCollectorSubmissionLocalReferenceID;
        LocalDiagnostics.LogEvent($"DeleteDraftSubmission {submissionReferenceId} {DataCollectorSubmission.DataCollectorSubmissionID}");
        await UserDatabase.DeleteDraftSubmissionAsync(dataCollectorSubmissionLocalReferenceID);
    }

    /// <summary>
    /// Writes one field's current value to the draft tables so that edits survive suspension.
    /// Nothing is written while IsBusy is set, after a successful save, or for fields that are
    /// clean or exempt from drafts. The first write also stores the draft submission header. Photo,
    /// sketch and video fields also replace the field's draft media, with an empty set when the
    /// sketch or video is cleared. Errors are logged, not thrown.
    /// </summary>
    public async Task PersistDraftSubmission(Field field)
    {
        try
        {
            if (!IsBusy && !IsSubmissionSaved && field.IsDirty && !field.IsExemptFromDraft)
            {
                LocalDiagnostics.LogEvent($"PersistDraftSubmission: {field.FieldName} {field.ID} {field.DataCollectorSubmissionField?.UniqueKey}");

                if (!IsDraftSubmissionSaved)
                {
                    var draftDataCollectorSubmission = new DraftDataCollectorSubmission(DataCollectorSubmission);
                    await UserDatabase.PersistDraftDataCollectorSubmissionAsync(draftDataCollectorSubmission);

                    IsDraftSubmissionSaved = true;
                }

                // The draft row takes the field's value in its submission form together with the
                // field's current section instance ID.
                var draftDataCollectorSubmissionField = new DraftDataCollectorSubmissionField(field.DataCollectorSubmissionField)
                {
                    SubmissionValue = field.NewSubmissionValue(),
                    SectionInstanceID = field.SectionInstanceID.ToString()
                };

                await UserDatabase.PersistDraftDataCollectorSubmissionFieldAsync(draftDataCollectorSubmissionField);

                if (field is PhotoField photoField)
                {
                    var photoFields = photoField.NewSubmissionMediaValue();
                    // All current photos are written together; a null photo list is passed on as
                    // null.
                    await UserDatabase.PersistDraftDataCollectorSubmissionMediaAsync(draftDataCollectorSubmissionField.DataCollectorSubmissionFieldReferenceID,
                        photoFields?.Select(m => new DraftDataCollectorSubmissionMedia(m)));
                }
                else if (field is SketchField sketchField)
                {
                    var sketchField2 = sketchField.NewSubmissionMediaValue();

                    if (sketchField2 != null)
                        await UserDatabase.PersistDraftDataCollectorSubmissionMediaAsync(draftDataCollectorSubmissionField.DataCollectorSubmissionFieldReferenceID, new DraftDataCollectorSubmissionMedia[] { new DraftDataCollectorSubmissionMedia(sketchField2) });
                    else
                        await UserDatabase.PersistDraftDataCollectorSubmissionMediaAsync(draftDataCollectorSubmissionField.DataCollectorSubmissionFieldReferenceID, new DraftDataCollectorSubmissionMedia[] { });
                }
                else if (field is VideoField videoField)
                {
                    var submissionMediaValue = videoField.NewSubmissionMediaValue();

                    if (submissionMediaValue != null)
                    {
                        await UserDatabase.PersistDraftDataCollectorSubmissionMediaAsync(draftDataCollectorSubmissionField.DataCollectorSubmissionFieldReferenceID, new DraftDataCollectorSubmissionMedia[] { new DraftDataCollectorSubmissionMedia(submissionMediaValue) });
                    }
                    else
                    {
                        await UserDatabase.PersistDraftDataCollectorSubmissionMediaAsync(draftDataCollectorSubmissionField.DataCollectorSubmissionFieldReferenceID, new DraftDataCollectorSubmissionMedia[] { });
                    }
                }
            }
        }
        catch (Exception ex)
        {
            LocalDiagnostics.LogEvent($"Error persisting draft: " + ex.Message);
            Logging.LogException(ex);
        }
    }

    /// <summary>
    /// Passes the forward target and updateAssignedToOnly to the database, then refreshes the
    /// record list; a linked child does not start a sync.
    /// </summary>
    public async Task Forward(int forwardToUserId, bool updateAssignedToOnly = false)
    {
        await UserDatabase.ForwardDataCollectorSubmissionAsync(DataCollectorSubmission.DataCollectorSubmissionLocalReferenceID, forwardToUserId, updateAssignedToOnly);
        await RootViewModel.RefreshRecordsInList(AppType.DataCollector, DataCollectorSubmission.DataCollectorID, false);

        if (!_isLinkedAppChild)
            RootViewModel.InitiateSync(false, true);
    }

    /// <summary>
    /// Saves or submits the form. Returns the saved submission with its rows, or null when busy,
    /// when nothing needs saving, or when the write fails. Rows and media are gathered from
    /// Sections, statuses and timestamps are set, linked apps are updated on submit or forward, and
    /// everything is written in one database call. Failures show an alert instead of throwing.
    /// </summary>
    public async Task<DataCollectorSubmissionWithFields> PersistSaveCommand(bool isSubmit, int? forwardToUserId = null)
    {
        DataCollectorSubmissionWithFields retval = null;

        if (IsBusy)
            return retval;

        IsBusy = true;

        try
        {
            // Saves only when something changed, the version changed, a submit meets a record not
            // yet marked complete, or the record is forwarded to a different user; otherwise
            // nothing is written and null is returned.
            if (HasSubmissionChanged || HasVersionChanged || (isSubmit && (DataCollectorSubmission.Status == 0 || DataCollectorSubmission.ClientCompletedTimeStamp == null)) || (forwardToUserId.HasValue && DataCollectorSubmission.AssignedTo != forwardToUserId.Value))
            {
                LocalDiagnostics.LogEvent($"PersistSaveCommand: {DataCollectorSubmission.DataCollectorSubmissionID}  {DataCollectorSubmission.DataCollectorSubmissionLocalReferenceID}{(isSubmit ? "(Submit)" : "(Save)")}");

                var isSubmissionComplete = await IsSubmissionComplete();

                // The completion time is kept from the first complete submit, while each submit
                // gets a new client reference and a new submitted time.
                if (isSubmissionComplete && isSubmit)
                {
                    if (DataCollectorSubmission.ClientCompletedTimeStamp == null)
                    {
                        DataCollectorSubmission.ClientCompletedTimeStamp = DateTimeHelper.NowCorrected();
                        DataCollectorSubmission.ClientCompletedTimeZone = DateTimeHelper.GetCurrentTimeZone();
                    }

                    DataCollectorSubmission.ClientReferenceId = Guid.NewGuid().ToString();

                    DataCollectorSubmission.ClientSubmittedTimeStamp = DateTimeHelper.NowCorrected();
                    DataCollectorSubmission.ClientSubmittedTimeZone = DateTimeHelper.GetCurrentTimeZone();
                    DataCollectorSubmission.IsServerSideDraftAfterSubmission = false;
                }

                // A plain save after a submit leaves this true, which GetSyncStatus shows as
                // NotCompleted.
                DataCollectorSubmission.HasEditAfterSubmit = !isSubmit;

                var outbound = !string.IsNullOrEmpty(DataCollectorSubmission.Author)
                               && DataCollectorSubmission.Author.ToLower() != ApplicationVariable.CurrentUserName;

                // Stamps the submission with the form version used, which IsLatestVersion compares
                // against later.
                DataCollectorSubmission.DataCollectorVersion = DataCollector.Version;
                DataCollectorSubmission.ClientModifiedTimeStamp = DateTimeHelper.NowCorrected();
                DataCollectorSubmission.ClientModifiedTimeZone = DateTimeHelper.GetCurrentTimeZone();
                DataCollectorSubmission.SelectedFileFromSiteAppID = SelectedFileFromSiteAppID;
                DataCollectorSubmission.SelectedFileFromSiteAppName = SelectedFileFromSiteAppName;

                // Every field of every section instance is gathered, including sections hidden by
                // branching.
                var fields = Sections.Cast<Section>().SelectMany(section => section.Fields.Cast<Field>()).Select(field => field).ToList();

                LocalDiagnostics.LogEvent($"RS: {DataCollectorSubmissionRepeatedSections?.Count() ?? 0} F: {fields.Count()} FP: {fields.Where(f => f.HasValue).Count()}");

                foreach (var field in fields)
                {
                    // Copies each field's current value into its submission row before the rows
                    // are collected.
                    field.UpdateDataCollectorSubmissionField();
                    
                    // Linked-app values are pushed only on submit or forward; UpdateLinkedApps
                    // runs once per field, and each call walks every linked field.
                    if (isSubmit || forwardToUserId != null)
                        await UpdateLinkedApps(field);
                }

                // Drops rows of removed section instances, whose instance ID is no longer in the
                // repeated-section list; rows without an instance ID are always kept.
                var submmissionItems = fields.Select(f => f.DataCollectorSubmissionField)
                    .Where(f => string.IsNullOrEmpty(f.SectionInstanceID) || DataCollectorSubmissionRepeatedSections.Where(r => r.DataCollectorSubmissionSectionInstanceID == f.SectionInstanceID).Any()).ToList();
                
                if(ScheduleField != null)
                    submmissionItems.Add(ScheduleField);

                // Media come from every field that has a media list, whatever the section's
                // visibility.
                var mediaLists = 
                    (from s in Sections.Cast<Section>()
                        from f in s.Fields.Cast<Field>()
                        where f.DataCollectorSubmissionMedia != null
                        select new { s, f }).Select(a => a.f.DataCollectorSubmissionMedia).ToList();

                LocalDiagnostics.LogEvent($"{mediaLists.Count()} media files included");

                var media = new List<DataCollectorSubmissionMedia>();

                // Empty media lists add nothing.
                foreach (var mediaList in mediaLists.Where(l => l.Count() > 0))
                {
                    foreach (var m in mediaList)
                    {
                        // On submit, the media of an incomplete form are held back as NotUploaded,
                        // and for a complete form any media not yet uploaded become PendingUpload;
                        // plain saves leave the sync status as it is.
                        if (isSubmit)
                        {
                            if (!isSubmissionComplete)
                                m.SyncStatus = (int)MediaSyncStatus.NotUploaded;
                            else if (m.SyncStatus == (int)MediaSyncStatus.NotUploaded)
                                m.SyncStatus = (int)MediaSyncStatus.PendingUpload;
                        }

                        media.Add(m);
                    }
                }
                
                // Status is 1 only for a complete submit; anything else saves as 0, including a
                // save after an earlier submit.
                DataCollectorSubmission.Status = isSubmissionComplete && isSubmit ? 1 : 0;

                DataCollectorSubmission.CombinedSubmissionAndMediaStatus = DataCollectorSubmission.Status;
                // Each complete submit with a file-from-site target raises that target's
                // submission version by one.
                if (DataCollectorSubmission.SelectedFileFromSiteAppID != null && DataCollectorSubmission.Status == 1)
                {
                    DataCollectorSubmission.FileFromSiteSubmissionVersion++;
                }

                if (isSubmit)
                {
                    // On submit, every saved row is marked for locking and child submissions are
                    // updated; Guid.Empty is passed when the submission has no static reference.
                    submmissionItems.ForEach(s => s.PopulatedForLock = true);
                    await UserDatabase.UpdateChildSubmissionsAfterParentSubmittedAsync(DataCollectorSubmission.FormSubmissionStaticReferenceId ?? Guid.Empty);
                }

                // The submission, its repeated sections, its rows and its media go to the database
                // in a single call.
                var result = await UserDatabase.PersistDataCollectorSubmissionAsync(DataCollectorSubmission, DataCollectorSubmissionRepeatedSections, submmissionItems, media);

                // A False result shows the newer-revision alert, and any other result that is not
                // True shows a general error; in both cases the record stays unsaved and null is
                // returned.
                if (result == MethodResult.True)
                {
                    // Blocks any later draft writes for this view model.
                    IsSubmissionSaved = true;
                    retval = new DataCollectorSubmissionWithFields() { DataCollectorSubmission = DataCollectorSubmission, DataCollectorSubmissionFields = submmissionItems };

                    await RootViewModel.RefreshRecordsInList(AppType.DataCollector, DataCollectorSubmission.DataCollectorID, false);

                    // Refreshing records updates the synchronisation status - we want that update to take priority
                    if (isSubmit || forwardToUserId != null)
                    {
                        await UserDatabase.SetDataCollectorHasSubmittedEntryToday(DataCollectorSubmission.DataCollectorID, true);
                        await RootViewModel.LoadFromDatabase();
                    }

                    // A plain save and a linked child's submit do not start a sync.
                    if (isSubmit && !_isLinkedAppChild)
                        RootViewModel.InitiateSync(false, true);
                }
                else
                {
                    if (result == MethodResult.False)
                    {
                        await Application.Current.MainPage.DisplayAlert(
                            AppResources.Alert,
                            "There is a newer revision of this record. Your changes could not be saved at this time.",
                            AppResources.OK);
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(
                            AppResources.Alert,
                            "An error occurred while saving your changes. Please try again.",
                            AppResources.OK);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);

            await Application.Current.MainPage.DisplayAlert(
                AppResources.Alert,
                "An error occurred while saving your changes. Please try again.",
                AppResources.OK);
        }
        finally
        {
            IsBusy = false;
        }

        return retval;
    }

    /// <summary>
    /// Checks whether the form may be submitted as complete. A mandatory file-from-site target must
    /// be chosen. In each section not hidden by branching, invalid fields always fail the check.
    /// Unfilled mandatory fields, linked-app references still holding Guid.Empty, incomplete child
    /// submissions and unmet photo requirements fail it only when the section is not collapsed. If
    /// nothing fails, the result is true.
    /// </summary>
    public async Task<bool> IsSubmissionComplete()
    {
        if (IsFileFromSiteEnabled && IsFileFromSiteMandatory)
        {
            if (SelectedFileFromSiteAppID == null)
            {
                return false;
            }
        }

        // Counted once before the loop; a count above zero fails the check at the first visible
        // section that is not collapsed.
        var incompleteItemcount = await UserDatabase.CountIncompleteChildSubmissionsByStaticReferenceIdAsync(DataCollectorSubmission.FormSubmissionStaticReferenceId);

        foreach (var section in Sections.Where(s => s.IsHiddenByBranching == false))
        {
            // Fields hidden by branching and locked fields are not required.
            var hasMandatoryFieldsWithoutValues =
                section.Fields.Any(f => f.IsMandatory && !f.HasValue && !f.IsHiddenByBranching && !f.IsLocked);

            hasMandatoryFieldsWithoutValues = hasMandatoryFieldsWithoutValues ||
                                              section.Fields.Any(f =>
                                                  f.LinkedAppSubmissionStaticReferences is not null &&
                                                  f.LinkedAppSubmissionStaticReferences.Any(r => r == Guid.Empty));

            hasMandatoryFieldsWithoutValues = hasMandatoryFieldsWithoutValues || incompleteItemcount > 0;

            if (!section.IsCollapsed & hasMandatoryFieldsWithoutValues)
                return false;

            // Invalid values block completion even in a collapsed section.
            var invalidFields = section.Fields.Any(f => f.IsValid == false);

            if (invalidFields)
                return false;

            var invalidPhotos = section.Fields.OfType<PhotoField>().Any(f => f.IsMandatoryRequirementMatched() == false && !f.IsHiddenByBranching && !f.IsLocked);

            if (!section.IsCollapsed && invalidPhotos)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Builds one Field per pair according to its control type. With no stored value, the field is
    /// created empty for this submission and instance; otherwise it is built from the stored row,
    /// with options, rules or media loaded through the caches and GetMedia. A field is then locked
    /// when the last login cannot edit or delete data and either the field or its section locks
    /// once populated.
    /// </summary>
    private async Task<List<Field>> BuildFieldList(List<FieldSubmissionPair> itemFields, DataCollectorSection section, string sectionInstanceId)
    {
        var fields = new List<Field>();
        
        foreach (var itemField in itemFields)
        {
            // A stored value saved without an instance ID is adopted by the instance being built,
            // so it is saved under that ID later.
            if (itemField.Submission != null && string.IsNullOrEmpty(itemField.Submission.SectionInstanceID))
            {
                itemField.Submission.SectionInstanceID = sectionInstanceId;
            }
            
            Field field = null;

            switch ((DataCollectorControlType)itemField.Field.FieldType)
            {
                case DataCollectorControlType.Currency:
                    field = itemField.Submission == null ? new CurrencyField(itemField.Field, itemField.Validation, DataCollectorSubmission.DataCollectorSubmissionLocalReferenceID, sectionInstanceId) : new CurrencyField(itemField.Field, itemField.Validation, itemField.Submission);
                    break;

                case DataCollectorControlType.Text:
                    field = itemField.Submission == null ? new TextField(itemField.Field, itemField.Validation, DataCollectorSubmission.DataCollectorSubmissionLocalReferenceID, sectionInstanceId) : new TextField(itemField.Field, itemField.Validation, itemField.Submission);
                    break;

                case DataCollectorControlType.Date:
                    field = itemField.Submission == null ? new DateField(itemField.Field, itemField.Validation, DataCollectorSubmission.DataCollectorSubmissionLocalReferenceID, sectionInstanceId) : new DateField(itemField.Field, itemField.Validation, itemField.Submission);
                    break;

                case DataCollectorControlType.DateAndTime:
                    field = itemField.Submission == null ? new DateTimeField(itemField.Field, itemField.Validation, DataCollectorSubmission.DataCollectorSubmissionLocalReferenceID, sectionInstanceId) : new DateTimeField(itemField.Field, itemField.Validation, itemField.Submission);
                    break;

                case DataCollectorControlType.Location:
                    field = itemField.Submission == null ? new LocationField(itemField.Field, DataCollectorSubmission.DataCollectorSubmissionLocalReferenceID, sectionInstanceId) : new LocationField(itemField.Field, itemField.Submission);
                    break;

                case DataCollectorControlType.MultipleSelect:
                    var multiSelectOptions = await GetSelectOptionsCached(itemField.Field.DataCollectorFieldReferenceID);
                    field = itemField.Submission == null ? new MultiSelectField(itemField.Field, DataCollectorSubmission.DataCollectorSubmissionLocalReferenceID, sectionInstanceId, multiSelectOptions) : new MultiSelectField(itemField.Field, itemField.Submission, multiSelectOptions);
                    break;

                case DataCollectorControlType.Note:
                    field = itemField.Submission == null ? new NoteField(itemField.Field, DataCollectorSubmission.DataCollectorSubmissionLocalReferenceID, sectionInstanceId) : new NoteField(itemField.Field, itemField.Submission);
                    break;

                case DataCollectorControlType.Number:
                    field = itemField.Submission == null ? new NumberField(itemField.Field, itemField.Validation, DataCollectorSubmission.DataCollectorSubmissionLocalReferenceID, sectionInstanceId) : new NumberField(itemField.Field, itemField.Validation, itemField.Submission);
                    break;

                case DataCollectorControlType.Photo:
                    if (itemField.Submission == null)
                    {
                        field = new PhotoField(itemField.Field, itemField.Validation, DataCollectorSubmission.DataCollectorSubmissionLocalReferenceID, sectionInstanceId);
                    }
                    else
                    {
                        var submissionMedia = await GetMedia(itemField);
                        field = new PhotoField(itemField.Field, itemField.Validation, itemField.Submission, submissionMedia);
                    }

                    break;

                case DataCollectorControlType.Select:
                    var selectOptions = await GetSelectOptionsCached(itemField.Field.DataCollectorFieldReferenceID);
                    field = itemField.Submission == null ? new SelectField(itemField.Field, DataCollectorSubmission.DataCollectorSubmissionLocalReferenceID, sectionInstanceId, selectOptions) : new SelectField(itemField.Field, itemField.Submission, selectOptions);
                    break;

                case DataCollectorControlType.SketchOrSignature:
                    if (itemField.Submission == null)
                    {
                        field = new SketchField(itemField.Field, DataCollectorSubmission.DataCollectorSubmissionLocalReferenceID, sectionInstanceId);
                    }
                    else
                    {
                        var submissionMedia = await GetMedia(itemField);
                        field = new SketchField(itemField.Field, itemField.Submission, submissionMedia);
                    }

                    break;

                case DataCollectorControlType.Time:
                    field = itemField.Submission == null ? new TimeField(itemField.Field, itemField.Validation, DataCollectorSubmission.DataCollectorSubmissionLocalReferenceID, sectionInstanceId) : new TimeField(itemField.Field, itemField.Validation, itemField.Submission);
                    break;

                case DataCollectorControlType.GlobalDataField:
                    // GlobalDataFieldId must be set for this control type, since reading Value
                    // requires it.
                    var gdfOptions = await GetGlobalDataFieldOptionsCached(itemField.Field.GlobalDataFieldId.Value);
                    var allowMultiSelect = await IsGlobalDataFieldMultiSelectCached(itemField.Field.GlobalDataFieldId.Value);
                    var isCascadingSelect = await IsGlobalDataFieldCascadingSelectCached(itemField.Field.GlobalDataFieldId.Value);
                    // Cascading columns are read only for cascading fields; other fields get an
                    // empty list.
                    var cascadingColumns = isCascadingSelect ? await GetGlobalDataFieldCascadingColumnsCached(itemField.Field.GlobalDataFieldId.Value) : [];
            
                    field = itemField.Submission == null ? new GlobalDataFieldField(itemField.Field, DataCollectorSubmission.DataCollectorSubmissionLocalReferenceID, sectionInstanceId, gdfOptions, allowMultiSelect, isCascadingSelect, cascadingColumns) : new GlobalDataFieldField(itemField.Field, itemField.Submission, gdfOptions, allowMultiSelect, isCascadingSelect, cascadingColumns);              
                    break;


                case DataCollectorControlType.Timer:
                    field = itemField.Submission == null ? new TimerField(itemField.Field, DataCollectorSubmission.DataCollectorSubmissionLocalReferenceID, sectionInstanceId) : new TimerField(itemField.Field, itemField.Submission);
                    break;

                case DataCollectorControlType.Calculation:
                    var calculationOptions = await GetCalculationRulesCached(itemField.Field.DataCollectorFieldReferenceID);
                    field = itemField.Submission == null ? new CalculationField(itemField.Field, calculationOptions, DataCollectorSubmission.DataCollectorSubmissionLocalReferenceID, sectionInstanceId) : new CalculationField(itemField.Field, calculationOptions, itemField.Submission);
                    break;

                case DataCollectorControlType.SetValue:
                    var setValueOptions = await GetSelectOptionsCached(itemField.Field.DataCollectorFieldReferenceID);
                    field = itemField.Submission == null ? new SetValueField(itemField.Field, DataCollectorSubmission.DataCollectorSubmissionLocalReferenceID, sectionInstanceId, setValueOptions) : new SetValueField(itemField.Field, itemField.Submission, setValueOptions);
                    break;

                case DataCollectorControlType.DateCalculation:
                    var dateCalculationOptions = await GetDateCalculationRulesCached(itemField.Field.DataCollectorFieldReferenceID);
                    field = itemField.Submission == null ? new DateCalculationField(itemField.Field, dateCalculationOptions, DataCollectorSubmission.DataCollectorSubmissionLocalReferenceID, sectionInstanceId) : new DateCalculationField(itemField.Field, dateCalculationOptions, itemField.Submission);
                    break;

                case DataCollectorControlType.Video:
                    if (itemField.Submission == null)
                    {
                        field = new VideoField(itemField.Field, itemField.Validation, DataCollectorSubmission.DataCollectorSubmissionLocalReferenceID, sectionInstanceId);
                    }
                    else
                    {
                        var submissionMedia = await GetMedia(itemField);
                        field = new VideoField(itemField.Field, itemField.Validation, itemField.Submission, submissionMedia);
                    }

                    break;
            }

            // Locking is skipped when no login is recorded, because the property pattern does not
            // match null.
            if (ApplicationVariable.LastSuccessfulLogin is { CanEditDeleteData: false } && (itemField.Field.LockOncePopulated || section.LockFieldsOncePopulated))
            {
                field.ApplyLocking();
            }

            fields.Add(field);
        }
        
        return fields;
    }

    /// <summary>
    /// Works out a submission's list status from its stored status and its assign and submit times,
    /// all converted to UTC. Deleted and PendingSync stay as they are. A save after submit gives
    /// NotCompleted. A submitted record is Synced when it was submitted after both assign times,
    /// and otherwise Outbound_Submitted or Inbound_Submitted depending on which assign time is
    /// later. An unsubmitted record becomes Outbound or Inbound in the same way.
    /// </summary>
    public SynchronisationStatus GetSyncStatus(DataCollectorSubmission dataCollectorSubmission)
    {
        // Uses the combined submission and media status when present, and the submission status
        // otherwise.
        var status = (SynchronisationStatus)(dataCollectorSubmission.CombinedSubmissionAndMediaStatus ?? dataCollectorSubmission.Status);

        if (status != SynchronisationStatus.Deleted && status != SynchronisationStatus.PendingSync)
        {
            // The assigned-to time counts only when it has a time zone.
            var assignTimestamp = dataCollectorSubmission.AssignedToTimeZone is not null
                ? DateTimeHelper.FromLocalTimeToUTC(dataCollectorSubmission.AssignedToTimeStamp, dataCollectorSubmission.AssignedToTimeZone)
                : (DateTime?)null;

            var assignedByTimeStamp = DateTimeHelper.FromLocalTimeToUTC(dataCollectorSubmission.AssignedByTimeStamp, dataCollectorSubmission.AssignedByTimeZone);
            var submittedTimeStamp = DateTimeHelper.FromLocalTimeToUTC(dataCollectorSubmission.ClientSubmittedTimeStamp, dataCollectorSubmission.ClientSubmittedTimeZone);

            if (dataCollectorSubmission.HasEditAfterSubmit is true)
            {
                status = SynchronisationStatus.NotCompleted;
            }
            else if (submittedTimeStamp is not null && dataCollectorSubmission.IsServerSideDraftAfterSubmission is not true)
            {
                // Missing times count as DateTime.MinValue. For example, with assigned to at 10:00
                // and assigned by at 09:00, a submit at 11:00 gives Synced and a submit at 09:30
                // gives Outbound_Submitted.
                if (submittedTimeStamp.Value > (assignTimestamp ?? DateTime.MinValue) &&
                    submittedTimeStamp.Value > (assignedByTimeStamp ?? DateTime.MinValue))
                {
                    status = SynchronisationStatus.Synced;
                }
                else if (((assignTimestamp ?? DateTime.MinValue) > (assignedByTimeStamp ?? DateTime.MinValue)))
                {
                    status = SynchronisationStatus.Outbound_Submitted;
                }
                else
                {
                    status = SynchronisationStatus.Inbound_Submitted;
                }
            }
            else if (((assignTimestamp ?? DateTime.MinValue) > (assignedByTimeStamp ?? DateTime.MinValue)))
            {
                status = SynchronisationStatus.Outbound;
            }
            else if (((assignTimestamp ?? DateTime.MinValue) < (assignedByTimeStamp ?? DateTime.MinValue)))
            {
                status = SynchronisationStatus.Inbound;
            }
            else
            {
                // Reached when both times are equal after the MinValue substitution. Both present
                // and equal gives Inbound; one missing and the other exactly MinValue gives
                // NotCompleted; both missing keeps the stored status.
                if (assignedByTimeStamp is not null || assignTimestamp is not null)
                {
                    if (assignedByTimeStamp == assignTimestamp)
                    {
                        status = SynchronisationStatus.Inbound;
                    }
                    else
                    {
                        status = SynchronisationStatus.NotCompleted;
                    }
                }
            }
        }

        return status;
    }

    /// <summary>
    /// Looks for a video in a visible section whose stored media record, found by file name, is not
    /// yet Uploaded. Only fields of exactly type VideoField count, videos without a media record
    /// are ignored, and every field is checked even after a match.
    /// </summary>
    public async Task<bool> DoesSubmissionContainUnSyncedVideo()
    {
        bool result = false;

        foreach (var section in Sections.Where(s => s.IsHiddenByBranching == false))
        {
            foreach (var field in section.Fields)
            {
                if (field.GetType() == typeof(VideoField))
                {
                    var videoField = (VideoField)field;

                    if (videoField.Value != null)
                    {
                        var userMedia = await UserDatabase.GetDataCollectorSubmissionMediaByFilenameAsync(videoField.Value.Filename);

                        if (userMedia != null)
                        {
                            if (userMedia.SyncStatus != (int)MediaSyncStatus.Uploaded)
                            {
                                result = true;
                            }
                        }
                    }
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Copies updatedField's value into the stored submissions linked from this form. For each
    /// field with linked references, only the first linked submission is read. In it, every row
    /// whose form field has the same title and type as updatedField receives the value, and that
    /// submission is marked for sync.
    /// </summary>
    private async Task UpdateLinkedApps(Field updatedField)
    {
        foreach (var field in Sections.SelectMany(s => s.Fields).Where(f => f.LinkedAppSubmissionStaticReferences != null && f.LinkedAppSubmissionStaticReferences.Any()))
        {
            var dataCollectorSubmission = await UserDatabase.GetDataCollectorSubmissionBySubmissionStaticReferenceIdAsync(field.LinkedAppSubmissionStaticReferences.FirstOrDefault());
            
            if (dataCollectorSubmission != null)
            {
                var dataCollectorSubmissionFields = await UserDatabase.GetDataCollectorSubmissionFieldAsync(dataCollectorSubmission.DataCollectorSubmissionLocalReferenceID);
                var dataCollector = await UserDatabase.GetDataCollectorAsync(dataCollectorSubmission.DataCollectorID);
                if (dataCollector != null)
                {
                    var dataCollectorFields = await UserDatabase.GetDataCollectorFieldAsync(dataCollector.DataCollectorReferenceID, false);

                    foreach (var linkedAppfield in dataCollectorSubmissionFields)
                    {
                        var dataCollectorField = dataCollectorFields.Where(d => d.DataCollectorFieldReferenceID == linkedAppfield.DataCollectorFieldReferenceID).FirstOrDefault();

                        if (dataCollectorField != null && updatedField.DataCollectorField.Title == dataCollectorField.Title && updatedField.DataCollectorField.FieldType == dataCollectorField.FieldType)
                        {
                            if (updatedField.DataCollectorField.FieldType == (int)DataCollectorControlType.Select)
                            {
                                // Matches by title against the linked field's own option list and
                                // serialises the match; no match stores null.
                                var options = await GetSelectOptionsCached(linkedAppfield.DataCollectorFieldReferenceID);
                                SelectOption option = options.FirstOrDefault(o => o.Title == ((SelectField)updatedField).Value?.Title);
                                linkedAppfield.SubmissionValue = option == null ? null : OptionHelper.SerialiseOptions(new SelectOption[] { option });
                            }
                            else if (updatedField.DataCollectorField.FieldType == (int)DataCollectorControlType.MultipleSelect)
                            {
                                var options = await GetSelectOptionsCached(linkedAppfield.DataCollectorFieldReferenceID);
                                // Keeps every linked option whose title appears among the selected
                                // values, in the linked field's option order.
                                var selectOptions = options.Where(o => ((MultiSelectField)updatedField).Value.Any(opt => opt.Title == o.Title)).ToList();
                                linkedAppfield.SubmissionValue = OptionHelper.SerialiseOptions(selectOptions);
                            }
                            else
                            {
                                linkedAppfield.SubmissionValue = updatedField.NewSubmissionValue();
                            }

                            await UserDatabase.PersistDataCollectorSubmissionFieldAsync(linkedAppfield);
                            // The changed row is written, and its submission is flagged so that it
                            // is included in the next sync.
                            await UserDatabase.MarkSubmissionPendingSync(dataCollectorSubmission.DataCollectorSubmissionID);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Lists optional photo fields in visible sections that hold photos but fewer than their
    /// MinPhotos, as pairs of title and minimum; for example, a minimum of 3 with one photo adds
    /// (title, 3). Mandatory photo fields are left to IsSubmissionComplete, and only exact
    /// PhotoField instances are checked.
    /// </summary>
    public List<(string, int)> ValidateMinPhotos()
    {
        var fieldErrors = new List<(string, int)>();
        foreach (var section in Sections.Where(s => s.IsHiddenByBranching == false))
        {
            foreach (var field in section.Fields)
            {
                if (!field.IsMandatory && field.GetType() == typeof(PhotoField))
                {
                    var photoField = (PhotoField)field;
                    var minPhotos = photoField?.Validation?.MinPhotos ?? 0;
                    // A field whose HasValue is false is not reported, whatever its minimum.
                    if (photoField.HasValue)
                    {
                        if (minPhotos > (photoField.Value?.Count ?? 0))
                        {
                            fieldErrors.Add((field.DataCollectorField.Title, minPhotos));
                        }
                    }
                }
            }
        }
        return fieldErrors;
    }
}
