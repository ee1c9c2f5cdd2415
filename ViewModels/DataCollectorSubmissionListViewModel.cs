/*
 * Builds the list of submission rows for one data collector, or for an inbox of newly received
 * submissions from several collectors, using the local user database. Each submission and its
 * stored field values become a DataCollectorSubmissionItem that carries up to three header texts,
 * a sync status worked out from timestamps and a schedule date. Loads run through LoadItemsCommand
 * under the IsBusy guard, sort the items by status bucket, schedule date and a status-specific
 * date, and hand them to the main thread with MergeRange. Per-instance dictionaries cache
 * collectors, copy flags and cascading-select data across loads. ReOrder re-sorts the same items
 * later, and the remaining public methods copy, forward, hide, remove or email one submission.
 */
using MitaNex.Mobile.Comparers;
using MitaNex.Mobile.Converters;
using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Enums;
using MitaNex.Mobile.Extensions;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Interfaces;
using MitaNex.Mobile.Models;
using MitaNex.Mobile.Models.API.ResponseModel;
using MitaNex.Mobile.Models.Database;
using MitaNex.Mobile.Models.Domain;
using MitaNex.Mobile.Models.Domain.Forms;
using MitaNex.Mobile.Resources.Translations;
using MitaNex.Mobile.Services;
using MitaNex.Mobile.Timers;
using MitaNex.Mobile.Views;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.ApplicationModel.Communication;
using System.Collections.ObjectModel;
using System.Globalization;

namespace MitaNex.Mobile.ViewModels;

public class DataCollectorSubmissionListViewModel : BaseViewModel
{
    /// <summary>
    /// Backing fields for SortOn1st to SortOn3rd, which write through SetProperty so that bound
    /// views get change notifications.
    /// </summary>
    private bool sortOn1st;
    public bool sortOn2nd;
    public bool sortOn3rd;
    /// <summary>
    /// Collectors by id, filled lazily by GetDataCollector, and a not-found result is kept here as
    /// null. ExecuteLoadItemsCommand removes the AppId entry so that each load reads that collector
    /// from the database again. The inbox load reads collectors directly and does not use this
    /// cache.
    /// </summary>
    private Dictionary<int, DataCollector> _dataCollectorDict;
    /// <summary>
    /// Copy flags by collector id, filled by DataCollectorIsCopyable. Nothing in this class removes
    /// entries, so a flag stays cached for the life of the view model.
    /// </summary>
    private readonly Dictionary<int, bool> _dataCollectorIsCopyableDict;
    /// <summary>
    /// Set when a single-app load is requested while another load is running, and consumed in that
    /// load's finally block to start one more pass.
    /// </summary>
    private bool _reloadRequested;

    // Caches for cascaded column and option lookups
    private Dictionary<int, List<GlobalDataFieldCascadingColumn>> _cascadingColumnsCache = [];
    /// <summary>
    /// Cascading options per global data field id, filled on first use by
    /// GetGlobalDataFieldSelectedOptionValue.
    /// </summary>
    private Dictionary<int, List<GlobalDataFieldCascadingOption>> _cascadingOptionsCache = [];
    /// <summary>
    /// Maps an option reference, as a string, to its column id. It is built only once, when still
    /// null, from the options list passed on that first call, and every later call reuses it
    /// unchanged whatever global data field is being shown.
    /// </summary>
    private Dictionary<string, int> _cascadingOptionToColumnIdCache;

    // Cache for whether a field is cascaded select
    private readonly Dictionary<int, bool> _globalDataFieldCascadingSelectCache = [];

    /// <summary>
    /// Sets up the list for a single app and starts loading it right away. Items, SortOptions and
    /// both dictionaries must exist before LoadItemsCommand runs, because the load writes into
    /// them. The default sort is newest modified first.
    /// </summary>
    public DataCollectorSubmissionListViewModel(int appId, string title)
    {
        Items = [];
        SortOptions = [];
        // Command runs the async lambda without awaiting it, so the constructor returns before the
        // load has finished.
        LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
        ViewPropertiesCommand = new Command<DataCollectorSubmissionItem>(async (item) => await ViewProperties(item));
        AppId = appId;
        Title = title;
        // The default sort option holds the modified-date field name. ReOrder checks for that name
        // to choose the status-based ordering instead of a plain property sort.
        CurrentSortOption = new SortOption
        {
            FieldName = AppResources.ModifiedDateTime,
            SortOrder = Sort.Descending,
            PropertyName = "ModifiedDateTime",
            SortType = DataCollectorControlType.DateAndTime
        };
        HasBeenReOrdered = false;

        // Created before the Execute call below, because the load reads and writes these caches
        // through GetDataCollector.
        _dataCollectorDict = [];
        _dataCollectorIsCopyableDict = [];
        LoadItemsCommand.Execute(null);

        // Registers the handler that the media sync tracker calls with a completion fraction and a
        // submission reference id, so a row can show upload progress.
        DependencyService.Get<IMediaSyncProgressTracker>()
            .SetViewModelCallBack(UpdateItemMediaSyncProgress);
    }

    /// <summary>
    /// Sets up the inbox list. AppId keeps its default of zero, and loading goes through
    /// ExecuteLoadInboxItemsCommand.
    /// </summary>
    public DataCollectorSubmissionListViewModel(string title, bool isInbox)
    {
        Items = [];
        SortOptions = [];
        LoadItemsCommand = new Command(async () => await ExecuteLoadInboxItemsCommand());
        ViewPropertiesCommand = new Command<DataCollectorSubmissionItem>(async (item) => await ViewProperties(item));
        Title = title;
        CurrentSortOption = new SortOption
        {
            FieldName = AppResources.ModifiedDateTime,
            SortOrder = Sort.Descending,
            PropertyName = "ModifiedDateTime",
            SortType = DataCollectorControlType.DateAndTime
        };
        HasBeenReOrdered = false;
        // Set before the load starts, so every item it builds gets IsCreatedFromInbox = true.
        IsInbox = isInbox;

        _dataCollectorDict = [];
        _dataCollectorIsCopyableDict = [];
        LoadItemsCommand.Execute(null);

        DependencyService.Get<IMediaSyncProgressTracker>()
            .SetViewModelCallBack(UpdateItemMediaSyncProgress);
    }

    public bool SortOn1st { get => sortOn1st; set => SetProperty(ref sortOn1st, value); }

    public bool SortOn2nd
    {
        get { return sortOn2nd; }
        set { SetProperty(ref sortOn2nd, value); }
    }

    public bool SortOn3rd
    {
        get { return sortOn3rd; }
        set { SetProperty(ref sortOn3rd, value); }
    }

    public string SearchText { get; set; }
    public SortOption CurrentSortOption { get; set; }
    /// <summary>
    /// Becomes true after the first successful ReOrder call. The constructors reset it to false.
    /// </summary>
    public bool HasBeenReOrdered { get; set; }
    /// <summary>
    /// Collector id of the single-app list. It is zero for the inbox list.
    /// </summary>
    public int AppId { get; set; }
    public RangeObservableCollection<DataCollectorSubmissionItem> Items { get; set; }
    public ObservableCollection<SortOption> SortOptions { get; set; }
    public Command LoadItemsCommand { get; set; }
    public Command ViewPropertiesCommand { get; set; }
    public bool IsInbox { get; set; }

    /// <summary>
    /// Field definitions for AppId, loaded by ExecuteLoadItemsCommand. The two-argument CreateItem
    /// reads them, so AddSubmission and CopySubmission depend on a single-app load having finished
    /// first.
    /// </summary>
    List<DataCollectorField> DataCollectorFields { get; set; }

    /// <summary>
    /// Returns the cached collector, or reads it from the database and caches it. TryAdd does not
    /// overwrite: if two overlapping calls both miss the cache, the first value stored is kept and
    /// each caller still returns the value it read itself.
    /// </summary>
    private async Task<DataCollector> GetDataCollector(int dataCollectorId)
    {
        if (!_dataCollectorDict.TryGetValue(dataCollectorId, out var dataCollector))
        {
            dataCollector = await UserDatabase.GetDataCollectorAsync(dataCollectorId);

            try
            {
                _ = _dataCollectorDict.TryAdd(dataCollectorId, dataCollector);
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
            }
        }
        return dataCollector;
    }

    /// <summary>
    /// Gives false when the collector can't be found.
    /// </summary>
    public async Task<bool> AllowMobileForwarding(int dataCollectorId) => (await GetDataCollector(dataCollectorId))?.AllowMobileForwarding ?? false;

    /// <summary>
    /// Gives null when the collector can't be found.
    /// </summary>
    public async Task<string> DataCollectorReferenceId(int dataCollectorId) => (await GetDataCollector(dataCollectorId))?.DataCollectorReferenceID;

    /// <summary>
    /// Copy flag for a collector, asked of the database once per id by reference id and then
    /// cached. The collector must exist, because its reference id is read without a null check.
    /// </summary>
    private async Task<bool> DataCollectorIsCopyable(int dataCollectorId)
    {
        if (_dataCollectorIsCopyableDict.TryGetValue(dataCollectorId, out var isCopyable))
        {
            return isCopyable;
        }

        var dataCollector = await GetDataCollector(dataCollectorId);
        isCopyable = await UserDatabase.DataCollectorIsCopyable(dataCollector.DataCollectorReferenceID);

        _dataCollectorIsCopyableDict.Add(dataCollectorId, isCopyable);
        return isCopyable;
    }

    /// <summary>
    /// Builds a comma-separated summary only for a submission of a one-to-many collector whose own
    /// IsOneToManySubmission flag is false. In every other case it returns null. It walks the
    /// fields marked IncludeInSectionSummary in SortOrder, finds each field's stored value for this
    /// submission, formats it by control type and skips empty results. For example, a Text field
    /// holding "North" followed by a Date field with no value gives "North".
    /// </summary>
    private string GetRepeatingSectionContentForOrphanedO2MRecord(List<DataCollectorSubmissionField> submissionFields, DataCollectorSubmission dcs, DataCollector dataCollector, List<DataCollectorField> dataCollectorFields)
    {
        if (dataCollector.IsOneToMany is true)
        {
            if (dcs.IsOneToManySubmission == false)
            {
                List<string> fieldValues = [];

                foreach (DataCollectorField field in dataCollectorFields
                    .Where(f => f.IncludeInSectionSummary == true)
                    .OrderBy(f => f.SortOrder))
                {
                    // Matches on both the field reference and the submission's local reference,
                    // because the list can hold values from many submissions of the collector.
                    DataCollectorSubmissionField submission = submissionFields
                        .FirstOrDefault(f => f.DataCollectorFieldReferenceID == field.DataCollectorFieldReferenceID
                            && f.DataCollectorSubmissionLocalReferenceID == dcs.DataCollectorSubmissionLocalReferenceID);

                    if (submission != null)
                    {
                        var fieldValue = submission.SubmissionValue;

                        // Control types not listed here keep the raw stored value. In this summary
                        // GlobalDataField goes through the plain option helper, unlike
                        // GetFieldContent, which applies cascading column order.
                        switch ((DataCollectorControlType)field.FieldType)
                        {
                            case DataCollectorControlType.Select:
                            case DataCollectorControlType.MultipleSelect:
                            case DataCollectorControlType.GlobalDataField:
                            case DataCollectorControlType.SetValue:
                                fieldValue = OptionHelper.GetSelectedOptionValue(submission.SubmissionValue);
                                break;

                            case DataCollectorControlType.Date:
                                // Date uses the current culture's short date pattern, DateAndTime
                                // uses the "g" general short date and time format, and Time uses
                                // 24-hour "HH:mm".
                                fieldValue = DateTimeHelper.GetDateTimeValue(submission.SubmissionValue, CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern);
                                break;

                            case DataCollectorControlType.DateAndTime:
                                fieldValue = DateTimeHelper.GetDateTimeValue(submission.SubmissionValue, "g");
                                break;

                            case DataCollectorControlType.Time:
                                fieldValue = DateTimeHelper.GetDateTimeValue(submission.SubmissionValue, "HH:mm");
                                break;

                            case DataCollectorControlType.Location:
                                // Location parts are stored with '#' between them and shown with
                                // commas, so "51.5#-0.1" becomes "51.5,-0.1".
                                fieldValue = submission.SubmissionValue?.Replace("#", ",");
                                break;

                            case DataCollectorControlType.Timer:
                                // Timer, Calculation and DateCalculation wrap the field and its
                                // value in their field classes to reuse each one's summary text,
                                // with no second argument passed for the calculation types.
                                TimerField timerField = new TimerField(field, submission);
                                fieldValue = timerField.TextValueForSummary;
                                break;
                            case DataCollectorControlType.Calculation:
                                CalculationField calculationField = new CalculationField(field, null, submission);
                                fieldValue = calculationField.TextValueForSummary;
                                break;
                            case DataCollectorControlType.DateCalculation:
                                DateCalculationField dateCalculationField = new DateCalculationField(field, null, submission);
                                fieldValue = dateCalculationField.TextValueForSummary;
                                break;
                        }

                        if (!string.IsNullOrEmpty(fieldValue))
                        {
                            fieldValues.Add(fieldValue);
                        }
                    }
                }
                return string.Join(", ", fieldValues);
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the first field definition whose reference id matches. It returns null for a null or
    /// empty id or when nothing matches, and a header position with no field configured ends up
    /// that way.
    /// </summary>
    private DataCollectorField GetField(string fieldReferenceID, List<DataCollectorField> fields)
    {
        DataCollectorField dataCollectorField = null;
        if (!string.IsNullOrEmpty(fieldReferenceID))
        {
            dataCollectorField = fields
                .Where(f => f.DataCollectorFieldReferenceID == fieldReferenceID)
                .FirstOrDefault();
        }
        return dataCollectorField;
    }

    /// <summary>
    /// Reads the schedule date value of this submission and returns null when no field is
    /// configured or the value is empty. DateTime.Parse uses the current culture and throws on text
    /// it can't read, which fails CreateItem, and the load loops then log that submission and leave
    /// it out of the list.
    /// </summary>
    private DateTime? GetDateFieldContent(string fieldReferenceId, List<DataCollectorSubmissionField> submissionFields, DataCollectorSubmission dcs)
    {
        if (!string.IsNullOrEmpty(fieldReferenceId))
        {
            DataCollectorSubmissionField headerField = submissionFields.FirstOrDefault(f => f.DataCollectorFieldReferenceID == fieldReferenceId && f.DataCollectorSubmissionLocalReferenceID == dcs.DataCollectorSubmissionLocalReferenceID);
            if (!string.IsNullOrEmpty(headerField?.SubmissionValue))
            {
                return DateTime.Parse(headerField.SubmissionValue);
            }
        }
        return null;
    }

    /// <summary>
    /// Gives the display text of one header field for one submission, or null when there is no
    /// field, no reference id or no stored value. Date and DateAndTime values that parse to
    /// DateTime.MinValue give an empty string instead of a date. Other types that aren't listed
    /// show the raw stored value.
    /// </summary>
    private async Task<string> GetFieldContent(DataCollectorField headerField, List<DataCollectorSubmissionField> submissionFields, DataCollectorSubmission dcs)
    {
        string mainValue = null;

        if (headerField != null && !string.IsNullOrEmpty(headerField.DataCollectorFieldReferenceID))
        {
            DataCollectorSubmissionField headerSubmissionField = submissionFields.FirstOrDefault(f => f.DataCollectorFieldReferenceID == headerField.DataCollectorFieldReferenceID && f.DataCollectorSubmissionLocalReferenceID == dcs.DataCollectorSubmissionLocalReferenceID);

            if (headerSubmissionField != null)
            {
                switch ((DataCollectorControlType)headerField.FieldType)
                {
                    case DataCollectorControlType.Select:
                    case DataCollectorControlType.MultipleSelect:
                    case DataCollectorControlType.SetValue:
                        mainValue = OptionHelper.GetSelectedOptionValue(headerSubmissionField.SubmissionValue);
                        break;

                    case DataCollectorControlType.GlobalDataField:
                        // Requires GlobalDataFieldId to have a value on a GlobalDataField field,
                        // since Value is read directly.
                        mainValue = await GetGlobalDataFieldSelectedOptionValue(headerField.GlobalDataFieldId.Value, headerSubmissionField.SubmissionValue);
                        break;

                    case DataCollectorControlType.Date:
                        var dateValue = DateTimeHelper.GetParsedDateTimeValue(headerSubmissionField.SubmissionValue);
                        mainValue = dateValue != DateTime.MinValue ? DateTimeHelper.ToLongDate(dateValue) : string.Empty;
                        break;

                    case DataCollectorControlType.DateAndTime:
                        var datetimeValue = DateTimeHelper.GetParsedDateTimeValue(headerSubmissionField.SubmissionValue);
                        mainValue = datetimeValue != DateTime.MinValue ? DateTimeHelper.ToLongDateTime(datetimeValue) : string.Empty;
                        break;

                    case DataCollectorControlType.Time:
                        mainValue = DateTimeHelper.GetDateTimeValue(headerSubmissionField.SubmissionValue, "HH:mm");
                        break;

                    case DataCollectorControlType.Location:
                        mainValue = headerSubmissionField.SubmissionValue?.Replace("#", ",");
                        break;

                    case DataCollectorControlType.Timer:
                        // Timers use the helper's short text here, not the TimerField summary text
                        // used in the repeating-section summary.
                        mainValue = TimerValueHelper.GenerateShortDisplayText(headerSubmissionField.SubmissionValue);
                        break;

                    case DataCollectorControlType.Calculation:
                        CalculationField calculationField = new CalculationField(headerField, null, headerSubmissionField);
                        mainValue = calculationField.TextValueForSummary;
                        break;

                    case DataCollectorControlType.DateCalculation:
                        DateCalculationField dateCalculationField = new DateCalculationField(headerField, null, headerSubmissionField);
                        mainValue = dateCalculationField.TextValueForSummary;
                        break;

                    default:
                        mainValue = headerSubmissionField.SubmissionValue;
                        break;
                }
            }
        }

        return mainValue;
    }

    /// <summary>
    /// Asks the database once per global data field whether it is a cascading select, then answers
    /// from the cache. The indexer write means a second write for the same id replaces the first
    /// instead of throwing.
    /// </summary>
    private async Task<bool> IsGlobalDataFieldCascadingSelectCachedAsync(int globalDataFieldId)
    {
        if (_globalDataFieldCascadingSelectCache.TryGetValue(globalDataFieldId, out bool cachedValue))
        {
            return cachedValue;
        }

        bool result = await UserDatabase.IsGlobalDataFieldCascadingSelectAsync(globalDataFieldId);
        _globalDataFieldCascadingSelectCache[globalDataFieldId] = result;
        return result;
    }

    /// <summary>
    /// The first occurrence of each option reference wins. For example, options (ref 7, column 2)
    /// and then (ref 7, column 5) leave "7" mapped to 2. The set tracks the same keys the
    /// dictionary holds, so a later duplicate is skipped instead of overwriting.
    /// </summary>
    private void InitializeCascadingOptionToColumnIdCache(List<GlobalDataFieldCascadingOption> cascadingOptions)
    {
        if (_cascadingOptionToColumnIdCache == null)
        {
            _cascadingOptionToColumnIdCache = [];

            // Guard against duplicate option keys.
            HashSet<string> seenKeys = [];

            foreach (var option in cascadingOptions)
            {
                string key = option.OptionReferenceId.ToString();

                if (!seenKeys.Contains(key))
                {
                    _cascadingOptionToColumnIdCache[key] = option.ColumnId;
                    seenKeys.Add(key);
                }
            }
        }
    }

    /// <summary>
    /// Turns a stored global data field selection into display text, and gives an empty string for
    /// an empty value. For a cascading select, the selected options are ordered by the SortOrder of
    /// each option's column and then by text with AlphanumericComparer, and joined with ", ". An
    /// option whose column can't be found sorts last, using int.MaxValue. For example, "Town" in a
    /// column with SortOrder 2 and "Region" in a column with SortOrder 1 give "Region, Town".
    /// </summary>
    private async Task<string> GetGlobalDataFieldSelectedOptionValue(int globalDataFieldId, string submissionValue)
    {
        if (string.IsNullOrEmpty(submissionValue)) return string.Empty;

        string outputValue = string.Empty;

        bool isCascadingSelectCached = await IsGlobalDataFieldCascadingSelectCachedAsync(globalDataFieldId);
        if (isCascadingSelectCached)
        {
            // Check cache for cascading columns
            if (!_cascadingColumnsCache.TryGetValue(globalDataFieldId, out var cascadingColumns))
            {
                cascadingColumns = await UserDatabase.GetGlobalDataFieldCascadingColumnsAsync(globalDataFieldId);
                _cascadingColumnsCache[globalDataFieldId] = cascadingColumns;
            }

            // Check cache for cascading options
            if (!_cascadingOptionsCache.TryGetValue(globalDataFieldId, out var cascadingOptions))
            {
                cascadingOptions = await UserDatabase.GetGlobalDataFieldCascadingOptionsAsync(globalDataFieldId);
                _cascadingOptionsCache[globalDataFieldId] = cascadingOptions;
            }

            //Deserialise the dataValue and obtain the options
            OptionData optionData = OptionHelper.DeserialiseOptions(submissionValue);
            List<Option> options = optionData.OptionList;

            // Create a dictionary for cascading columns
            var columnIdToSortOrder = cascadingColumns.ToDictionary(cc => cc.GlobalDataFieldCascadingColumnId, cc => cc.SortOrder);

            // Initialize or use the cascading option to column ID cache
            InitializeCascadingOptionToColumnIdCache(cascadingOptions);

            // Sort options by column sort order, then alphanumerically by text
            List<Option> sortedOptions = [.. options
                .Select(option => new
                {
                    Option = option,
                    ColumnSortOrder = _cascadingOptionToColumnIdCache.TryGetValue(option.Ref, out var columnId) &&
                                      columnIdToSortOrder.TryGetValue(columnId, out var sortOrder)
                                      ? sortOrder
                                      : int.MaxValue
                })
                .OrderBy(x => x.ColumnSortOrder)
                .ThenBy(x => x.Option.Text, new AlphanumericComparer())
                .Select(x => x.Option)];

            // Get the correct option text values
            outputValue = string.Join(", ", sortedOptions.Select(option => option.Text));
        }
        else
        {
            // A field that is not cascading uses the same option text helper as Select fields.
            outputValue = OptionHelper.GetSelectedOptionValue(submissionValue);
        }
        return outputValue;
    }

    /// <summary>
    /// Copies a submission in the database and appends the copy to the list. The copy is added only
    /// when it comes back with at least one field value, and the list is then re-sorted with the
    /// current sort option. If a load is running, IsBusy makes this return at once and nothing is
    /// copied.
    /// </summary>
    public async Task CopySubmission(string dataCollectorSubmissionLocalReferenceID)
    {
        if (IsBusy)
            return;

        IsBusy = true;

        try
        {
            DataCollectorSubmissionWithFields dataCollectorSubmissionWithFields = await this.UserDatabase.CopySubmission(dataCollectorSubmissionLocalReferenceID);

            if (dataCollectorSubmissionWithFields != null && dataCollectorSubmissionWithFields.DataCollectorSubmission != null)
            {
                var submissionFields = dataCollectorSubmissionWithFields.DataCollectorSubmissionFields;
                if (submissionFields is not null && submissionFields.Any())
                {
                    // AddSubmission appends at the end, so ReOrder is needed to put the copy in
                    // its sorted place.
                    await AddSubmission(dataCollectorSubmissionWithFields.DataCollectorSubmission, dataCollectorSubmissionWithFields.DataCollectorSubmissionFields);
                    ReOrder(CurrentSortOption);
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
    /// Loads the inbox. It groups newly received submissions by collector, reads each collector and
    /// its field definitions and stored values from the database, and builds one item per
    /// submission. A group whose collector isn't found is skipped, and a submission that fails to
    /// build is logged and left out. Unlike the single-app load, a call made while busy is dropped
    /// and not queued again.
    /// </summary>
    private async Task ExecuteLoadInboxItemsCommand()
    {
        if (IsBusy)
            return;

        IsBusy = true;

        try
        {
            List<DataCollectorSubmissionItem> items = [];

            var dcSubmissions = await this.UserDatabase.GetNewlyReceivedDataCollectorSubmissionAsync();

            foreach (var submissionGroup in dcSubmissions.GroupBy(s => s.DataCollectorID))
            {
                int dataCollectorId = submissionGroup.Key;
                DataCollector dataCollector = await this.UserDatabase.GetDataCollectorAsync(dataCollectorId);

                if (dataCollector != null)
                {
                    List<DataCollectorField> dataCollectorFields = await this.UserDatabase.GetDataCollectorFieldAsync(dataCollector.DataCollectorReferenceID, true);
                    List<DataCollectorSubmissionField> dcSubmissionsItems = await this.UserDatabase.GetDataCollectorSubmissionFieldAsync(dataCollectorId, true);
                    // Schedule field values are fetched separately and added to the field list, so
                    // that GetDateFieldContent can find them when it builds the item.
                    if (!string.IsNullOrEmpty(dataCollector.ScheduleFieldReferenceId))
                    {
                        var scheduleDateFields = await this.UserDatabase.GetDataCollectorSubmissionFieldAsync(dataCollectorId, dataCollector.ScheduleFieldReferenceId);
                        dcSubmissionsItems.AddRange(scheduleDateFields);
                    }

                    // Cleared for each group and never refilled here, so the inbox list offers no
                    // sort options.
                    SortOptions.Clear();

                    foreach (var dcs in submissionGroup)
                    {
                        try
                        {
                            var item = await this.CreateItem(dcs, dcSubmissionsItems, dataCollector, dataCollectorFields);
                            items.Add(item);
                        }
                        catch (Exception ex)
                        {
                            Logging.LogException(ex);
                        }
                    }
                }
            }

            // Same ordering as the single-app load, plus assigned group id and then group sort
            // order as tie-breakers, with a missing value counting as 0.
            var orderedItems = items
                .OrderBy(x => GetSortValueForStatus(x.SyncStatus))
                .ThenBy(x => x.ScheduleDate ?? DateTime.MaxValue)
                .ThenByDescending(x => GetSortValueForDates(x))
                .ThenBy(x => x.AssignedToGroupId.GetValueOrDefault())
                .ThenBy(x => x.AssignedToSortOrder.GetValueOrDefault())
                .ToList();

            // The merge is queued on the main thread without waiting, so the code below can run
            // before Items has changed.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                Items.MergeRange(orderedItems);
            });

            // When no newly assigned submissions remain, every modal page is popped and the inbox
            // is left: on a FlyoutPage the detail is replaced with an empty page, otherwise the
            // navigation stack is popped.
            await RootViewModel.UpdateNewlyAssignedSubmissions();
            if (RootViewModel.NewlyAssignedSubmissions.Count == 0)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    while (Application.Current.MainPage.Navigation.ModalStack.Any())
                    {
                        Application.Current.MainPage.Navigation.PopModalAsync();
                    }

                    if (Application.Current.MainPage is FlyoutPage)
                    {
                        (Application.Current.MainPage as FlyoutPage).Detail = new EmptyDetailPage();
                    }
                    else
                        Application.Current.MainPage.Navigation.PopAsync();
                });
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
    /// Loads the single-app list. A call made while busy only sets _reloadRequested, and the
    /// running load then starts one more pass in its finally block. If the collector can't be
    /// found, Items and SortOptions stay as they were.
    /// </summary>
    private async Task ExecuteLoadItemsCommand()
    {
        if (IsBusy)
        {
            // a record that changed while the list loads (its media just sent) is shown once this load is done
            _reloadRequested = true;
            return;
        }

        IsBusy = true;

        try
        {
            DataCollector dataCollector = await GetDataCollector(AppId);
            // Taken from the cached collector before the cache entry is evicted below, so it can
            // be compared with the value read fresh from the database. It is null when nothing was
            // cached.
            bool? allowForwarding = dataCollector?.AllowMobileForwarding;

            List<DataCollectorSubmissionItem> items = [];

            // Evicting the entry forces the next GetDataCollector call to read the database, and
            // the later calls in this method then reuse that fresh result.
            _dataCollectorDict.Remove(AppId);
            if (await GetDataCollector(AppId) != null)
            {
                dataCollector = await GetDataCollector(AppId);
                Title = dataCollector.Name;
                DataCollectorFields = await this.UserDatabase.GetDataCollectorFieldAsync((await GetDataCollector(AppId)).DataCollectorReferenceID, true);
                var dcSubmissions = await this.UserDatabase.GetDataCollectorSubmissionsForAppAsync(AppId);
                var dcSubmissionsItems = await this.UserDatabase.GetDataCollectorSubmissionFieldAsync(AppId, true);

                if (!string.IsNullOrEmpty((await GetDataCollector(AppId)).ScheduleFieldReferenceId))
                {
                    var scheduleDateFields = await this.UserDatabase.GetDataCollectorSubmissionFieldAsync(AppId, (await GetDataCollector(AppId)).ScheduleFieldReferenceId);
                    dcSubmissionsItems.AddRange(scheduleDateFields);
                }

                SortOptions.Clear();
                // Sort options are rebuilt on each load: modified date first, then one option for
                // each header that the first item has.
                SortOptions.Add(new SortOption { FieldName = AppResources.ModifiedDateTime, SortOrder = Sort.Descending, PropertyName = "ModifiedDateTime", SortType = DataCollectorControlType.DateAndTime });

                bool firstRecord = true;
                foreach (var dcs in dcSubmissions)
                {
                    try
                    {
                        var item = await this.CreateItem(dcs, dcSubmissionsItems);
                        items.Add(item);

                        //add sort options once
                        if (firstRecord)
                        {
                            if (!string.IsNullOrEmpty(item.HeaderLevel1FieldName))
                            {
                                SortOptions.Add(new SortOption
                                {
                                    FieldName = item.HeaderLevel1FieldName,
                                    SortOrder = Sort.NotSet,
                                    PropertyName = "HeaderLevel1Contents",
                                    SortType = item.HeaderLevel1Type
                                });
                            }
                            if (!string.IsNullOrEmpty(item.HeaderLevel2FieldName))
                            {
                                SortOptions.Add(new SortOption
                                {
                                    FieldName = item.HeaderLevel2FieldName,
                                    SortOrder = Sort.NotSet,
                                    PropertyName = "HeaderLevel2Contents",
                                    SortType = item.HeaderLevel2Type
                                });
                            }
                            if (!string.IsNullOrEmpty(item.HeaderLevel3FieldName))
                            {
                                SortOptions.Add(new SortOption
                                {
                                    FieldName = item.HeaderLevel3FieldName,
                                    SortOrder = Sort.NotSet,
                                    PropertyName = "HeaderLevel3Contents",
                                    SortType = item.HeaderLevel3Type
                                });
                            }
                        }

                        firstRecord = false;
                    }
                    catch (Exception innerEx)
                    {
                        Logging.LogException(innerEx);
                    }
                }

                // Sorts by status bucket ascending, then by schedule date with unscheduled items
                // (MaxValue) last within a bucket, then by the status-specific date, newest first.
                // For example, two Inbound items, one scheduled and one not, list the scheduled
                // one first.
                var orderedItems = items
                    .OrderBy(x => GetSortValueForStatus(x.SyncStatus))
                    .ThenBy(x => x.ScheduleDate ?? DateTime.MaxValue)
                    .ThenByDescending(x => GetSortValueForDates(x)).ToList();

                dataCollector = await GetDataCollector(AppId);
                bool allowForwardingLatest = dataCollector.AllowMobileForwarding;

                // using MainThread for UI updates
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    Items.MergeRange(orderedItems);
                    // The collection is also reset on iOS when the forwarding flag changed between
                    // the cached and the fresh collector. This happens only when a cached value
                    // existed.
                    if (allowForwarding != null && allowForwarding != allowForwardingLatest && DeviceInfo.Current.Platform == DevicePlatform.iOS)
                    {
                        // With iOS the list does NOT redraw, so manually reset the collection to force the redraw.
                        Items.Reset();
                    }
                });
            }
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
        }
        finally
        {
            // IsBusy is cleared before the reload so the new pass isn't itself turned away as
            // busy. The flag is cleared first, so a burst of requests during one load leads to
            // only one extra pass.
            IsBusy = false;
            if (_reloadRequested)
            {
                _reloadRequested = false;
                LoadItemsCommand.Execute(null);
            }
        }
    }

    /// <summary>
    /// Appends the item unsorted, on the calling thread.
    /// </summary>
    public async Task AddSubmission(DataCollectorSubmission dataCollectorSubmission, List<DataCollectorSubmissionField> dataCollectorSubmissionFields)
    {
        var item = await this.CreateItem(dataCollectorSubmission, dataCollectorSubmissionFields);
        this.Items.Add(item);
    }

    /// <summary>
    /// Uses the collector for AppId and the DataCollectorFields from the last single-app load.
    /// </summary>
    private async Task<DataCollectorSubmissionItem> CreateItem(DataCollectorSubmission dataCollectorSubmission, List<DataCollectorSubmissionField> dataCollectorSubmissionFields)
    {
        var dataCollector = await GetDataCollector(AppId);
        return await CreateItem(dataCollectorSubmission, dataCollectorSubmissionFields, dataCollector, DataCollectorFields);
    }

    /// <summary>
    /// Builds one list row. The three header fields come from the collector's header positions, the
    /// modified time falls back to the created time, and the sync status, copy flag and schedule
    /// date are worked out from the submission. An exception from any of these steps, such as an
    /// unparseable schedule date, fails the whole item.
    /// </summary>
    private async Task<DataCollectorSubmissionItem> CreateItem(DataCollectorSubmission dataCollectorSubmission, List<DataCollectorSubmissionField> dataCollectorSubmissionFields, DataCollector dataCollector, List<DataCollectorField> dataCollectorFields)
    {
        DataCollectorField HeaderLevel1Field = GetField(dataCollector.HeaderPosition1FieldReferenceID, dataCollectorFields);
        DataCollectorField HeaderLevel2Field = GetField(dataCollector.HeaderPosition2FieldReferenceID, dataCollectorFields);
        DataCollectorField HeaderLevel3Field = GetField(dataCollector.HeaderPosition3FieldReferenceID, dataCollectorFields);

        DataCollectorSubmissionItem item = new()
        {
            CreatedDateTime = dataCollectorSubmission.ClientCreatedTimeStamp,
            ModifiedDateTime = dataCollectorSubmission.ClientModifiedTimeStamp ?? dataCollectorSubmission.ClientCreatedTimeStamp,
            UploadedDateTime = dataCollectorSubmission.ClientUploadedTimeStamp,

            HeaderLevel1FieldName = HeaderLevel1Field == null ? null : HeaderLevel1Field.Title,
            HeaderLevel2FieldName = HeaderLevel2Field == null ? null : HeaderLevel2Field.Title,
            HeaderLevel3FieldName = HeaderLevel3Field == null ? null : HeaderLevel3Field.Title,

            RepeatingSectionSummaryContents =  GetRepeatingSectionContentForOrphanedO2MRecord(dataCollectorSubmissionFields, dataCollectorSubmission, dataCollector, dataCollectorFields),
            HeaderLevel1Contents = await GetFieldContent(HeaderLevel1Field, dataCollectorSubmissionFields, dataCollectorSubmission),
            HeaderLevel2Contents = await GetFieldContent(HeaderLevel2Field, dataCollectorSubmissionFields, dataCollectorSubmission),
            HeaderLevel3Contents = await GetFieldContent(HeaderLevel3Field, dataCollectorSubmissionFields, dataCollectorSubmission),
            HeaderLevel1Type = GetFieldType(HeaderLevel1Field),
            HeaderLevel2Type = GetFieldType(HeaderLevel2Field),
            HeaderLevel3Type = GetFieldType(HeaderLevel3Field),
            Author = dataCollectorSubmission.Author,
            AssignedByName = dataCollectorSubmission.AssignedByName,
            AssignedByDateTime = dataCollectorSubmission.AssignedByTimeStamp,
            AssignedToName = dataCollectorSubmission.AssignedToName,
            AssignedToDateTime = dataCollectorSubmission.AssignedToTimeStamp,
            AssignedToGroupId = dataCollectorSubmission.AssignedToGroupId,
            AssignedToSortOrder = dataCollectorSubmission.AssignedToSortOrder,
            AppTitle = dataCollector.Name,
            AppId = dataCollector.DataCollectorID,
            IsCreatedFromInbox = IsInbox,
            AppVersionNumber = dataCollectorSubmission.DataCollectorVersion.ToString(),
            Reference = dataCollectorSubmission.DataCollectorSubmissionLocalReferenceID,
            ID = dataCollectorSubmission.DataCollectorSubmissionID,
            IsCopyable = await DataCollectorIsCopyable(dataCollector.DataCollectorID),
            IsOneToManySubmission = dataCollectorSubmission.IsOneToManySubmission,
            SyncStatus = GetSyncStatus(dataCollectorSubmission),
            ScheduleFieldName = dataCollector.ScheduleFieldName,
            ScheduleDate = GetDateFieldContent(dataCollector.ScheduleFieldReferenceId, dataCollectorSubmissionFields, dataCollectorSubmission),
            DataCollectorSubmissionId = dataCollectorSubmission.DataCollectorSubmissionID,
            RevisionNumber = dataCollectorSubmission.RevisionNumber,
        };

        // An empty author is shown as the current user.
        if (string.IsNullOrEmpty(item.Author))
        {
            item.Author = ApplicationVariable.CurrentUserName;
        }

        // Show the published in details if there are no header fields shown
        if (string.IsNullOrEmpty(item.HeaderLevel1Contents) && !string.IsNullOrEmpty(dataCollectorSubmission.SelectedFileFromSiteAppName))
        {
            item.HeaderLevel1FieldName = "Published In";
            item.HeaderLevel1Contents = dataCollectorSubmission.SelectedFileFromSiteAppName;
            item.HeaderLevel1Type = DataCollectorControlType.Text;
        }

        return item;
    }

    /// <summary>
    /// Passes the local reference id to the database method of the same name. The list is not
    /// reloaded here.
    /// </summary>
    public async Task UpdateOrangeCloudToRed(string localReferenceId)
    {
        await UserDatabase.UpdateOrangeCloudToRed(localReferenceId);
    }

    /// <summary>
    /// Returns true as soon as any timer value of the submission has a start but no completion.
    /// Timers never started, timers both started and completed, and an empty list all lead to
    /// false.
    /// </summary>
    public async Task<bool> HasIncompleteTimerInSubmission(string localReferenceId)
    {
        List<string> timerFields = await UserDatabase.GetTimerFieldValuesForSubmission(localReferenceId);

        foreach (string timerFieldValue in timerFields)
        {
            TimerValue timerValue = TimerValueHelper.DeserialiseTimerValue(timerFieldValue);

            if (timerValue.TimerStarted.HasValue)
            {
                if (!timerValue.TimerCompleted.HasValue)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Forwards in the database, refreshes the inbox or app list through the root view model, and
    /// then starts a sync.
    /// </summary>
    public async Task ForwardSubmission(string localReferenceId, int forwardToUserId)
    {
        await UserDatabase.ForwardDataCollectorSubmissionAsync(localReferenceId, forwardToUserId);

        var appType = IsInbox ? AppType.Inbox : AppType.DataCollector;
        await RootViewModel.RefreshRecordsInList(appType, AppId);

        RootViewModel.InitiateSync(false, true);
    }

    /// <summary>
    /// Works out the row's status. It starts from the combined submission and media status, or from
    /// Status when that is null, and keeps Deleted and PendingSync as they are. Otherwise the
    /// assignment and submission times are converted to UTC and compared, with a missing time
    /// counting as DateTime.MinValue. For example, submitted at 10:00, assigned to at 09:00 and
    /// assigned by missing gives Synced. Not submitted, assigned by at 08:00 and assigned to
    /// missing gives Inbound.
    /// </summary>
    private SynchronisationStatus GetSyncStatus(DataCollectorSubmission dataCollectorSubmission)
    {
        var recordStatus = (SynchronisationStatus)(dataCollectorSubmission.CombinedSubmissionAndMediaStatus ?? dataCollectorSubmission.Status) ;
        if (recordStatus != SynchronisationStatus.Deleted && recordStatus != SynchronisationStatus.PendingSync)
        {
            var assignedToTimestampUTC = DateTimeHelper.FromLocalTimeToUTC(dataCollectorSubmission.AssignedToTimeStamp, dataCollectorSubmission.AssignedToTimeZone);
            var assignedByTimestampUTC = DateTimeHelper.FromLocalTimeToUTC(dataCollectorSubmission.AssignedByTimeStamp, dataCollectorSubmission.AssignedByTimeZone);
            var submittedTimestampUTC = DateTimeHelper.FromLocalTimeToUTC(dataCollectorSubmission.ClientSubmittedTimeStamp, dataCollectorSubmission.ClientSubmittedTimeZone);

            // HasEditAfterSubmit decides when it has a value. Otherwise an UploadStatus of
            // "partial" in any letter case marks a partial upload.
            var isPartialUpload = dataCollectorSubmission.HasEditAfterSubmit ?? (dataCollectorSubmission.UploadStatus ?? "").ToLower().Equals("partial");
            if (isPartialUpload)
            {
                recordStatus = SynchronisationStatus.NotCompleted;
            }
            // Note that only the web submission flags this as having been submitted, whereas this
            // app keeps the server side draft flag active but the client completed flag active as well.
            else if (submittedTimestampUTC != null && (dataCollectorSubmission.IsServerSideDraftAfterSubmission != true))
            {
                // A submission is Synced only when it is later than both assignment times.
                // Otherwise whichever assignment direction is later picks Outbound_Submitted or
                // Inbound_Submitted, with a tie counting as inbound.
                if (submittedTimestampUTC > (assignedToTimestampUTC ?? DateTime.MinValue) && submittedTimestampUTC > (assignedByTimestampUTC ?? DateTime.MinValue))
                {
                    recordStatus = SynchronisationStatus.Synced;
                }
                else if ((assignedToTimestampUTC ?? DateTime.MinValue) > (assignedByTimestampUTC ?? DateTime.MinValue))
                {
                    recordStatus = SynchronisationStatus.Outbound_Submitted;
                }
                else
                {
                    recordStatus = SynchronisationStatus.Inbound_Submitted;
                }
            }
            else if ((assignedToTimestampUTC ?? DateTime.MinValue) > (assignedByTimestampUTC ?? DateTime.MinValue))
            {
                recordStatus = SynchronisationStatus.Outbound;
            }
            else if ((assignedToTimestampUTC ?? DateTime.MinValue) < (assignedByTimestampUTC ?? DateTime.MinValue))
            {
                recordStatus = SynchronisationStatus.Inbound;
            }
            else if (assignedByTimestampUTC != null || assignedToTimestampUTC != null)
            {
                if (assignedByTimestampUTC == assignedToTimestampUTC)
                {
                    recordStatus = SynchronisationStatus.Inbound;
                }
                else
                {
                    recordStatus = SynchronisationStatus.NotCompleted;
                }
            }
        }

        return recordStatus;
    }

    /// <summary>
    /// Sets MediaSyncProgress on the row with the matching reference, if it is loaded. Only a value
    /// of exactly 1.0 with a known collector asks the root view model to refresh this app's
    /// records.
    /// </summary>
    private async Task UpdateItemMediaSyncProgress(double percentage, string dataCollectorSubmissionReferenceId)
    {
        var item = Items.FirstOrDefault(item => item.Reference == dataCollectorSubmissionReferenceId);
        if (item != null)
        {
            item.MediaSyncProgress = percentage;
        }

        var dataCollector = await GetDataCollector(AppId);

        if (percentage == 1.0 && dataCollector is not null)
        {
            await RootViewModel.RefreshRecordsInList(AppType.DataCollector, dataCollector.DataCollectorID);
        }
    }

    /// <summary>
    /// Text for a missing field, which matches the null contents that GetFieldContent returns for
    /// it.
    /// </summary>
    private DataCollectorControlType GetFieldType(DataCollectorField dataCollectorField)
    {
        if (dataCollectorField == null)
            return DataCollectorControlType.Text;
        return (DataCollectorControlType)dataCollectorField.FieldType;
    }

    /// <summary>
    /// Copies the new option's values into the existing CurrentSortOption object rather than
    /// replacing it. NotSet sorts ascending by the converted value of the property named by
    /// PropertyName. A set order on the modified-date name uses the same status ordering as the
    /// loads, and any other set order sorts descending. A conversion that throws, such as an
    /// unreadable date, is logged and the list keeps its order.
    /// </summary>
    public void ReOrder(SortOption newSortOption)
    {
        try
        {
            CurrentSortOption.SortOrder = newSortOption.SortOrder;
            CurrentSortOption.FieldName = newSortOption.FieldName;
            CurrentSortOption.PropertyName = newSortOption.PropertyName;
            CurrentSortOption.SortType = newSortOption.SortType;

            IEnumerable<DataCollectorSubmissionItem> orderedItems = null;
            if (CurrentSortOption.SortOrder == Sort.NotSet)
            {
                // For example, HeaderLevel1Contents values "12" and "9" with SortType Number
                // become decimals 12 and 9 and sort as 9, 12. A value that fails conversion
                // becomes decimal.MaxValue and so goes last here.
                orderedItems = Items.OrderBy(x => GetSortValue(x.GetPropertyDynamic(CurrentSortOption.PropertyName), CurrentSortOption.SortType)).ToList();
            }
            else
            {
                if (CurrentSortOption.FieldName == AppResources.ModifiedDateTime)
                {
                    orderedItems = Items
                        .OrderBy(x => GetSortValueForStatus(x.SyncStatus))
                        .ThenBy(x => x.ScheduleDate ?? DateTime.MaxValue)
                        .ThenByDescending(x => GetSortValueForDates(x)).ToList();
                }
                else
                {
                    orderedItems = Items.OrderByDescending(x => GetSortValue(x.GetPropertyDynamic(CurrentSortOption.PropertyName), CurrentSortOption.SortType)).ToList();
                }
            }

            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Queued on the main thread, so HasBeenReOrdered becomes true before the list
                // itself changes.
                Items.MergeRange(orderedItems);
            });

            HasBeenReOrdered = true;
        }
        catch (Exception ex)
        {
            Logging.LogException(ex, "Submission ReOrder failed");
        }
    }

    /// <summary>
    /// Gives the date compared within a status, which callers sort newest first. Inbound rows use
    /// the schedule date, then the assigned-by time, then the created time. Outbound rows use the
    /// assigned-to time, then the created time. The other listed statuses use the modified time,
    /// then the created time. Any other status gives DateTime.MinValue.
    /// </summary>
    private DateTime GetSortValueForDates(DataCollectorSubmissionItem item)
    {
        switch (item.SyncStatus)
        {
            case SynchronisationStatus.Inbound_Submitted:
            case SynchronisationStatus.Inbound:
                return (item.ScheduleDate ?? item.AssignedByDateTime) ?? item.CreatedDateTime;

            case SynchronisationStatus.Outbound:
                return item.AssignedToDateTime ?? item.CreatedDateTime;

            case SynchronisationStatus.Deleted:
            case SynchronisationStatus.NotCompleted:
            case SynchronisationStatus.PendingSync:
            case SynchronisationStatus.Synced:
            case SynchronisationStatus.Outbound_Submitted:
                return item.ModifiedDateTime ?? item.CreatedDateTime;
        }

        return DateTime.MinValue;
    }

    /// <summary>
    /// Status buckets for ordering: incomplete or pending first, then inbound, outbound, synced and
    /// deleted. Any unlisted status gives 0 and so comes before all of them.
    /// </summary>
    private int GetSortValueForStatus(SynchronisationStatus status)
    {
        switch (status)
        {
            case SynchronisationStatus.NotCompleted:
            case SynchronisationStatus.PendingSync:
                return 1;

            case SynchronisationStatus.Inbound_Submitted:
            case SynchronisationStatus.Inbound:
                return 2;

            case SynchronisationStatus.Outbound_Submitted:
            case SynchronisationStatus.Outbound:
                return 3;

            case SynchronisationStatus.Synced:
                return 4;

            case SynchronisationStatus.Deleted:
                return 5;

            default:
                return 0;
        }
    }

    /// <summary>
    /// Turns a header's content into a comparable value for its control type. Convert.ToDecimal
    /// turns null into 0, while text that doesn't convert is logged and becomes decimal.MaxValue. A
    /// calculation containing "minutes" is turned back into a number by DecimalToTimeConverter.
    /// Empty dates give DateTime.MinValue, and empty times give a zero TimeSpan, while "08:30"
    /// parses to 8 hours 30 minutes.
    /// </summary>
    private object GetSortValue(object value, DataCollectorControlType sortType)
    {
        switch (sortType)
        {
            case DataCollectorControlType.Number:
            case DataCollectorControlType.Currency:
                try
                {
                    return Convert.ToDecimal(value);
                }
                catch (Exception ex)
                {
                    Logging.LogException(ex);
                }
                return decimal.MaxValue;

            case DataCollectorControlType.Calculation:
                if (value is not null && value.ToString().Contains("minutes"))
                {
                    return new DecimalToTimeConverter().ConvertBack(value, typeof(decimal), null, CultureInfo.InvariantCulture);
                }
                else
                {
                    try
                    {
                        return Convert.ToDecimal(value);
                    }
                    catch (Exception ex)
                    {
                        Logging.LogException(ex);
                    }
                    return decimal.MaxValue;
                }

            case DataCollectorControlType.Date:
            case DataCollectorControlType.DateAndTime:
                return (value == null || value.ToString() == string.Empty) ? DateTime.MinValue : Convert.ToDateTime(value);

            case DataCollectorControlType.Time:
                return (value == null || value.ToString() == string.Empty) ? new TimeSpan() : TimeSpan.Parse(value.ToString());

            case DataCollectorControlType.Timer:
                // Every timer gets the same key, and since LINQ ordering is stable, timer rows
                // keep their current relative order.
                return 0;
                
            // Other types compare by the raw value, usually the header string.
            default:
                return value;
        }
    }

    /// <summary>
    /// Opens the properties page for a row. Phones push it onto the main page's navigation stack.
    /// Other idioms push it onto the detail of the main page cast to FlyoutPage.
    /// </summary>
    private async Task ViewProperties(DataCollectorSubmissionItem source)
    {
        DataCollectorPropertiesPage page = new(new DataCollectorPropertiesPageViewModel(source));

        if (DeviceInfo.Idiom == DeviceIdiom.Phone)
        {
            await Application.Current.MainPage.Navigation.PushAsync(page);
        }
        else
        {
            await (Application.Current.MainPage as FlyoutPage).Detail.Navigation.PushAsync(page);
        }
    }

    public override void Refresh()
    {
        base.Refresh();
        // The argument is ignored, because the command wraps a parameterless lambda. In the
        // single-app list a refresh during a running load is queued again, while in the inbox it
        // is dropped.
        LoadItemsCommand.Execute(false);
    }

    public async Task DeleteSubmission(int submissionID)
    {
        // Hides the submission in the database with syncedOnly set, then reloads the list.
        await this.UserDatabase.HideSubmissionByIDAsync(submissionID, syncedOnly: true);
        this.Refresh();
    }

    public async Task<int> GetNumberOfUnreadAlerts()
    {
        return await this.UserDatabase.GetAlertCountAsync();
    }

    /// <summary>
    /// Removes the submission, closes its assigned-submission alert, updates the newly assigned
    /// count and reloads. The removal sync is then started without waiting for it.
    /// </summary>
    public async Task RemoveSubmission(int submissionID, int appId)
    {
        await this.UserDatabase.RemoveSubmissionAsync(submissionID);
        await this.UserDatabase.CloseAssignedSubmissionAlert(appId, submissionID);
        await RootViewModel.UpdateNewlyAssignedSubmissions();
        this.Refresh();
        SyncService.SyncDataCollectorSubmissionRemovalAsync();
    }

    /// <summary>
    /// Emails a submission. For Synced, Inbound_Submitted and Outbound_Submitted rows with a
    /// connection, the user can pick one of the app's server reports or the default HTML email. Any
    /// other status, an empty report list or an error while fetching reports falls back to the
    /// default HTML email. When offline, the user is asked whether to use the default format
    /// instead. IsBusy is not checked before starting, but it is set during network calls, so loads
    /// started then return early.
    /// </summary>
    public async Task CreateEmail(DataCollectorSubmissionItem itemToEmail)
    {
        if (!Email.Default.IsComposeSupported)
        {
            await Application.Current.MainPage.DisplayAlert(AppResources.UnableToEmailDoc_Header, AppResources.UnableToEmailDoc_NoEmailApp, AppResources.OK);
            return;
        }

        try
        {
            bool generatedDefaultHtmlTemplateEmail = false;

            if (itemToEmail.SyncStatus == SynchronisationStatus.Synced || itemToEmail.SyncStatus == SynchronisationStatus.Inbound_Submitted || itemToEmail.SyncStatus == SynchronisationStatus.Outbound_Submitted)
            {
                try
                {
                    if (HasInternetConnection)
                    {
                        IsBusy = true;
                        var apiClient = DependencyService.Get<ICloudAPIClient>();
                        var availableReports = await apiClient.GetAllPagesByIDAsync<ReportModel>(AppId);
                        IsBusy = false;

                        if (availableReports.Count == 0)
                        {
                            generatedDefaultHtmlTemplateEmail = true;
                        }
                        else
                        {
                            // Report names are sorted, and the default HTML choice is always
                            // offered last.
                            var reportList = availableReports.Select(r => r.ReportName).OrderBy(r => r).Concat([AppResources.DefaultHtmlEmail]).ToArray();
                            // The action sheet returns the text of the chosen button. Cancel or
                            // null leaves the default flag false, so nothing is sent.
                            string reportToUse = await Application.Current.MainPage.DisplayActionSheet(AppResources.SelectReportToEmail, AppResources.Cancel, null, reportList);

                            if (reportToUse == AppResources.DefaultHtmlEmail)
                            {
                                generatedDefaultHtmlTemplateEmail = true;
                            }
                            else if (reportToUse != AppResources.Cancel && !string.IsNullOrEmpty(reportToUse))
                            {
                                try
                                {
                                    IsBusy = true;

                                    // The submission view model is loaded to supply the email
                                    // subject from its title.
                                    DataCollectorSubmissionViewModel model = new(AppId, itemToEmail.Reference);
                                    await model.ExecuteLoadItemsCommand();

                                    // When several reports share a name, the first one is used.
                                    var selectedReport = availableReports.FirstOrDefault(r => r.ReportName == reportToUse);
                                    var fileModel = await apiClient.GetReportFileAsync(itemToEmail.ID, itemToEmail.IsOneToManySubmission, selectedReport.ReportId);

                                    // The downloaded report is saved to a local file under the
                                    // current user name, and that file becomes the attachment.
                                    string fileName = DependencyService.Get<IStorageService>().SaveReportToFile(ApplicationVariable.CurrentUserName, fileModel.FileContent);
                                    IsBusy = false;

                                    if (Email.Default.IsComposeSupported)
                                    {
                                        var message = new EmailMessage
                                        {
                                            Subject = model.Title,
                                            Body = string.Empty,
                                            BodyFormat = EmailBodyFormat.Html
                                        };
                                        message.Attachments.Add(new EmailAttachment(fileName));
                                        await Email.Default.ComposeAsync(message);
                                    }
                                    else
                                        await Application.Current.MainPage.DisplayAlert(AppResources.UnableToEmailDoc_Header, AppResources.UnableToEmailDoc_NoEmailApp, AppResources.OK);

                                }
                                catch (Exception ex1)
                                {
                                    Logging.LogException(ex1);
                                    await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.UnableToCreateReport, AppResources.OK);
                                }
                            }
                        }
                    }
                    else
                    {
                        // The alert returns true when the user picks OK, which then builds the
                        // default HTML email.
                        generatedDefaultHtmlTemplateEmail = await Application.Current.MainPage.DisplayAlert(AppResources.UnableToConnect_ReportList, AppResources.UseDefaultHtmlFormat, AppResources.OK, AppResources.Cancel);
                    }
                }
                catch (Exception ex)
                {
                    Logging.LogException(ex);
                    generatedDefaultHtmlTemplateEmail = true;
                }
            }
            else
            {
                generatedDefaultHtmlTemplateEmail = true;
            }

            if (generatedDefaultHtmlTemplateEmail)
            {
                DataCollectorSubmissionViewModel model = new(AppId, itemToEmail.Reference);
                await model.ExecuteLoadItemsCommand();
                // Gives the HTML body and a map of image file names to local paths. Those images
                // are zipped into a single attachment below.
                string bodyHtml = EmailHelper.ToHTML(model, out Dictionary<string, string> imageFilenamesToPaths);

                if (Email.Default.IsComposeSupported)
                {
                    var message = new EmailMessage
                    {
                        Subject = model.Title,
                        Body = bodyHtml,
                        BodyFormat = EmailBodyFormat.Html
                    };

                    var zipFileName = ZipHelper.ZipFiles(imageFilenamesToPaths);
                    message.Attachments.Add(new EmailAttachment(zipFileName));

                    await Email.Default.ComposeAsync(message);
                }
                else
                    await Application.Current.MainPage.DisplayAlert(AppResources.UnableToEmailDoc_Header, AppResources.UnableToEmailDoc_NoEmailApp, AppResources.OK);
            }
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
        }

        // Cleared after every path, including the ones that return from report errors, so a busy
        // state set above never stays on.
        IsBusy = false;
    }
}
