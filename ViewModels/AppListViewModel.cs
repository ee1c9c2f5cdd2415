using MitaNex.Mobile.Interfaces;
using MitaNex.Mobile.CustomEventArgs;
using MitaNex.Mobile.Enums;
using MitaNex.Mobile.Models.Database;
using MitaNex.Mobile.Models.Domain;
using MitaNex.Mobile.Resources.Translations;
using MitaNex.Mobile.Sync;
using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Views;

namespace MitaNex.Mobile.ViewModels;

/// <summary>
/// The list starts with FixedItemCount pinned entries (Inbox, unread documents, favourites, primary
/// data collectors). Reorderable apps follow them. Every insert or removal of a pinned entry must
/// adjust FixedItemCount to match.
/// </summary>
public class AppListViewModel : BaseViewModel
{
    #region Fields

    private CancellationTokenSource? docSyncCancellationTokenSource;

    public bool OrderHasChanged;
    public int FixedItemCount;
    private string _syncMessage;
    private bool _showListSpinner;
    private bool _isRefreshing;
    private bool _isSyncingDocs;
    private int _numberOfUnreadAlerts;
    private double _syncProgressPercentage;

    #endregion

    #region Properties

    public AppListItem CurrentOpenApp { get; set; }

    public BaseViewModel CurrentOpenAppViewModel { get; set; }

    public RangeObservableCollection<AppListItem> Items { get; set; }

    public bool HideDataCollectors { get; private set; }

    public Command LoadItemsCommand { get; set; }

    public Command PersistSortOrderCommand { get; set; }
    public string SyncMessage
    {
        get => _syncMessage;
        set => SetProperty(ref _syncMessage, value);
    }

    /// <summary>
    /// This will cause the spinner to show
    /// </summary>
    public bool ShowListSpinner
    {
        get => _showListSpinner;
        set => SetProperty(ref _showListSpinner, value);
    }

    public bool IsRefreshing
    {
        get => _isRefreshing;
        set
        {
            SetProperty(ref _isRefreshing, value);
            // IsBusy stays true while any of the UI sync, the document sync or the background sync
            // is running, not just this one.
            IsBusy = (IsSyncingDocs || DependencyService.Get<SynchroniseService>().IsBackgroundSyncRunning) || value;
        }
    }

    public bool IsSyncingDocs
    {
        get => _isSyncingDocs;
        set
        {
            SetProperty(ref _isSyncingDocs, value);
            IsBusy = (IsRefreshing || DependencyService.Get<SynchroniseService>().IsBackgroundSyncRunning) || value;
        }
    }

    public int NumberOfUnreadAlerts
    {
        get => _numberOfUnreadAlerts;
        set
        {
            SetProperty(ref _numberOfUnreadAlerts, value);
            try
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                });
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
        }
    }

    public List<DataCollectorSubmissionAssignmentNotification>? NewlyAssignedSubmissions { get; set; }

    public double SyncProgressPercentage
    {
        get => _syncProgressPercentage;
        set => SetProperty(ref _syncProgressPercentage, value);
    }

    public event ConfirmDocumentDownloadEventHandler OnConfirmDownload;
    public delegate void ConfirmDocumentDownloadEventHandler(object source, DocumentDownloadConfirmationEventArgs e);

    private readonly IDispatcherTimer _memoryUseTimer;
    #endregion

    #region Constructors

    /// <summary>
    /// Cached data is shown first and a server sync follows, so the list is usable offline.
    /// </summary>
    public AppListViewModel()
    {
        Title = AppResources.Apps;
        Items = new RangeObservableCollection<AppListItem>();
        LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
        PersistSortOrderCommand = new Command(async () => await ExecutePersistSortOrderCommand());
        FixedItemCount = 0;
        OrderHasChanged = false;

        DependencyService.Get<ISyncProgressTracker>()
            .SetViewModelCallBack((percentage) => UpdateSyncProgress(percentage));

        MainThread.BeginInvokeOnMainThread(async () =>
        {
            HideDataCollectors = (await UserDatabase.ReadConfigurationAsync())?.HideDataColletorsFromAppsList ?? false;
            var syncDate = (await UserDatabase.ReadConfigurationAsync())?.LastSyncDateTime;
            if (syncDate != null)
            {
                SyncMessage = AppResources.LastUpdated + ": " + syncDate.Value.ToShortDateTime();
            }

            // Ensure the busy indicator fills the screen
            IsBusy = true;
            // IsBusy is cleared again before the sync below, because ExecuteLoadItemsCommand
            // returns without syncing while IsBusy is set.
            await LoadFromDatabase();
           
            IsBusy = false;

            if ((bool)SyncService?.CanConnect)
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.SyncWarning, AppResources.OK);
                });

                await ExecuteLoadItemsCommand();
            }
        });

        // The timer is created here but only ticks while ApplicationVariable.ShowMemoryUse is set.
        // See ToggleMemoryUseTimer.
        _memoryUseTimer = Application.Current.Dispatcher.CreateTimer();
        _memoryUseTimer.Interval = TimeSpan.FromSeconds(2);
        ToggleMemoryUseTimer();
    }

    #endregion

    #region Requests

    // Used for testing memory leaks
    private void OnMemoryTimerTick(object? sender, EventArgs e)
    {
        // Uses decimal megabytes. For example, 52,345,678 bytes shows as 52.3 MB. This overwrites
        // whatever sync status was displayed.
        SyncMessage = $"Memory Usage: {Math.Round(GC.GetTotalMemory(false) / 1000000.0, 1)} MB";
    }

    private void UpdateSyncProgress(double percentage)
    {
        SyncProgressPercentage = percentage;
    }

    public async Task RefreshFavouritesInListAsync()
    {
        if (await UserDatabase.HasFavouriteDocuments())
        {
            if (Items.Where(a => a.AppType == AppType.FavouriteDocument).FirstOrDefault() == null)
            {
                var app = new AppListItem
                {
                    AppName = AppResources.FavouriteDocuments,
                    SortOrder = -1,
                    IsPositionFixed = true,
                    AppType = AppType.FavouriteDocument
                };

                // Inserted after the existing pinned entries rather than at 0, so Inbox and unread
                // documents stay above it.
                Items.Insert(FixedItemCount, app);
                FixedItemCount++;
            }
        }
        else
        {
            var itemToRemove = Items.Where(a => a.AppType == AppType.FavouriteDocument).FirstOrDefault();
            if (itemToRemove != null)
            {
                Items.Remove(itemToRemove);
                FixedItemCount--;
            }
        }

        if (CurrentOpenApp?.AppType == AppType.FavouriteDocument)
        {
            CurrentOpenAppViewModel.Refresh();
        }
    }

    /// <summary>
    /// This only ever removes the unread entry. Adding it happens in LoadFromDatabase.
    /// </summary>
    public async Task RefreshUnreadDocumentsInListAsync()
    {
        var unReadDocs = (await UserDatabase.GetUnreadDocumentsAsync()).Count;
        if (unReadDocs == 0)
        {
            var itemToRemove = Items.Where(a => a.AppType == AppType.UnreadDocument).FirstOrDefault();
            if (itemToRemove != null)
            {
                Items.Remove(itemToRemove);
                FixedItemCount--;
            }
        }

        if (CurrentOpenApp?.AppType == AppType.UnreadDocument)
        {
            CurrentOpenAppViewModel.Refresh();
        }
    }

    public async Task<bool> HasDraftSubmission()
    {
        return await UserDatabase.HasDraftSubmission();
    }

    public async Task DeleteDraftSubmission()
    {
        await UserDatabase.DeleteDraftSubmissionAsync();
    }

    public async Task ExecutePersistSortOrderCommand()
    {
        // Shares the IsBusy gate with syncing, so a reorder made during a sync is not saved by
        // this call.
        if (IsBusy)
            return;

        IsBusy = true;

        try
        {
            if (OrderHasChanged)
            {
                // Pinned entries are skipped, and movable ones are numbered from 1 in their
                // displayed order. The key is "AppID_TypeValue", for example app 12 of type 2
                // gives "12_2".
                var order = 0;
                var listSortOrders = new List<AppSortOrder>();
                foreach (AppListItem entry in Items)
                {
                    if (!entry.IsPositionFixed)
                    {
                        order++;
                        var key = string.Format("{0}_{1}", entry.AppID, ((int)entry.AppType));

                        listSortOrders.Add(new AppSortOrder
                        {
                            AppID = entry.AppID,
                            AppOrderIndex = order,
                            AppTypeID = ((int)entry.AppType),
                            LastModified = DateTimeHelper.NowCorrected().ToUniversalTime(),
                            UniqueKey = key
                        });
                    }
                }

                await UserDatabase.PersistSortOrders(listSortOrders);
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

    public async Task LoadFromDatabase()
    {
        try
        {
            FixedItemCount = 0;

            var items = await UserDatabase.GetAppListItemsAsync();

            // Primary data collectors get sort orders -4, -3, and so on in the order returned.
            // Inbox uses -3, unread -2 and favourites -1. With two or more primaries these values
            // overlap.
            var order = -4;
            foreach (AppListItem item in items.Where(i => i.PrimaryDataCollector == true))
            {
                item.SortOrder = order;
                item.IsPositionFixed = true;
                FixedItemCount++;
                order += 1;
            }

            // Runs before the HideDataCollectors pass below, so hiding always wins over the
            // primary-collector visibility rules.
            await ApplyPrimaryDataCollectorRules(items);

            if (HideDataCollectors)
            {
                foreach (AppListItem item in items.Where(i => i.AppType == AppType.DataCollector))
                {
                    item.IsVisible = false;
                }
            }

            if (await UserDatabase.HasFavouriteDocuments())
            {
                var app = new AppListItem
                {
                    AppName = AppResources.FavouriteDocuments,
                    SortOrder = -1,
                    IsPositionFixed = true,
                    AppType = AppType.FavouriteDocument
                };
                // Each pinned entry is inserted at 0, so the final top order is Inbox, unread
                // documents, favourites, then the database items.
                items.Insert(0, app);
                FixedItemCount++;
            }

            var unReadDocs = (await UserDatabase.GetUnreadDocumentsAsync()).Count;
            if (unReadDocs != 0)
            {
                var app = new AppListItem
                {
                    AppName = AppResources.UnreadDocuments,
                    SortOrder = -2,
                    IsPositionFixed = true,
                    AppType = AppType.UnreadDocument
                };
                items.Insert(0, app);
                FixedItemCount++;
            }

            var newAlerts = await UserDatabase.GetAlertCountAsync();
            // Read before the Inbox check below so the unread count is set even if that check
            // throws.
            NumberOfUnreadAlerts = newAlerts;

            var newlyAssignedSubmissions = await UserDatabase.GetNewlyAssignedSubmissionAlerts();
            NewlyAssignedSubmissions = newlyAssignedSubmissions;

            // The Inbox only appears once every primary data collector has submitted today, unless
            // the login bypasses start of day.
            if (NewlyAssignedSubmissions.Count > 0 && await HaveAllPrimaryDataCollectorsSubmittedToday(items))
            {
                var app = new AppListItem
                {
                    AppName = string.Format(AppResources.NewRecordsReceived, 0),
                    SortOrder = -3,
                    IsPositionFixed = true,
                    AppType = AppType.Inbox,
                    NewItemCount = NewlyAssignedSubmissions.GroupBy(submission => submission.SubmissionId).Count()
                };
                items.Insert(0, app);
                FixedItemCount++;
            }
            await MainThread.InvokeOnMainThreadAsync(() => Items.MergeRange(items));
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
        }
    }

    private async Task<bool> HaveAllPrimaryDataCollectorsSubmittedToday(List<AppListItem>? items)
    {
        // We're ready for new records if ready to sync.
        if (ApplicationVariable.LastSuccessfulLogin is { BypassStartOfDay: true })
            return true;

        if (items != null)
        {
            foreach (var primaryDataCollector in items.Where(i => i.PrimaryDataCollector == true))
            {
                var dataCollector = await UserDatabase.GetDataCollectorAsync(primaryDataCollector.AppID);

                if (!dataCollector.HasSubmittedEntryToday)
                {
                    return false;
                }
            }
        }

        return true;
    }

    private async Task ApplyPrimaryDataCollectorRules(List<AppListItem>? items = null)
    {
        // We don't apply the rule if data collectors should be hidden
        if(!HideDataCollectors && ApplicationVariable.LastSuccessfulLogin is { BypassStartOfDay: false } && items != null)
        {
            LocalDiagnostics.LogEvent("ApplyPrimaryDataCollectorRules");
            var allDataCollectors = new List<DataCollector>();

            foreach (var dataCollector in items.Where(i => i.AppType == AppType.DataCollector))
            {
                allDataCollectors.Add(await UserDatabase.GetDataCollectorAsync(dataCollector.AppID));
            }

            if (allDataCollectors.Any(d => d.PrimaryDataCollector))
            {
                // Apply date rule

                var dateRecordedCorrected = (await UserDatabase.ReadConfigurationAsync())?.CurrentWorkflowDate;

                if (!dateRecordedCorrected.HasValue)
                {
                    // First time we've opened the app, need to record date and not reset
                    await UserDatabase.SetCurrentWorkflowDateAsync(System.DateTime.Now);
                }
                else
                {
                    // On the first load of a new calendar day, every "submitted today" flag is
                    // cleared in memory and in the database, and then the stored date moves to
                    // today.
                    if (DateTime.Now.Date != dateRecordedCorrected.Value.Date)
                    {
                        foreach (var d in allDataCollectors.Where(d => d.HasSubmittedEntryToday))
                        {
                            d.HasSubmittedEntryToday = false;
                            await UserDatabase.SetDataCollectorHasSubmittedEntryToday(d.DataCollectorID, false);
                        }

                        await UserDatabase.SetCurrentWorkflowDateAsync(System.DateTime.Now);
                    }
                }

                var primaryDataCollectorList = allDataCollectors.Where(d => d.PrimaryDataCollector);
                var linkedParentPrimaryDataCollectorList = primaryDataCollectorList.Where(d => d.IsLinkedApp);

                // At least one data collector needs to be submited
                if (primaryDataCollectorList.Any(p => !p.HasSubmittedEntryToday))
                {
                    foreach (var item in items.Where(i => i.AppType == AppType.DataCollector))
                    {
                        // if data collector is not a primary data collector it shouldn't be shown
                        item.IsVisible = allDataCollectors.FirstOrDefault(d => d.DataCollectorID == item.AppID).PrimaryDataCollector;
                    }

                    // Rule says that linked apps need to be shown
                    var linkedChildDataCollectorList = allDataCollectors.Where(d => linkedParentPrimaryDataCollectorList.Any(l => l.LinkedAppFormId == d.DataCollectorID)).ToList();
                    foreach (var linkedChildDataCollector in linkedChildDataCollectorList)
                    {
                        var linkedPrimary = primaryDataCollectorList.FirstOrDefault(p => p.LinkedAppFormId == linkedChildDataCollector.DataCollectorID);
                        if (linkedPrimary != null && linkedPrimary.HasSubmittedEntryToday)
                        {
                            items.FirstOrDefault(i => i.AppID == linkedChildDataCollector.DataCollectorID).IsVisible = true;
                        }
                    }
                }
                else
                {
                    foreach (var item in items.Where(i => i.AppType == AppType.DataCollector))
                    {
                        // everything needs to be shown as normal
                        item.IsVisible = true;
                    }
                }
            }
        }
    }

    public async Task UpdateNewlyAssignedSubmissions()
    {
        var newlyAssignedSubmissions = await UserDatabase.GetNewlyAssignedSubmissionAlerts();
        NewlyAssignedSubmissions = newlyAssignedSubmissions;
        var inboxItem = Items.FirstOrDefault(i => i.AppType == AppType.Inbox);

        // Keeps the pinned Inbox entry in step with the notifications: add it, update its count,
        // or remove it and decrement FixedItemCount.
        if (NewlyAssignedSubmissions.Count > 0)
        {
            if (inboxItem == null)
            {
                var app = new AppListItem
                {
                    AppName = string.Format(AppResources.NewRecordsReceived, 0),
                    SortOrder = -3,
                    IsPositionFixed = true,
                    AppType = AppType.Inbox,
                    NewItemCount = NewlyAssignedSubmissions.GroupBy(submission => submission.SubmissionId).Count()
                };
                Items.Insert(0, app);
                FixedItemCount++;
            }
            else
            {
                inboxItem.NewItemCount = newlyAssignedSubmissions.GroupBy(submission => submission.SubmissionId).Count();
            }
        }
        else if (inboxItem != null)
        {
            Items.Remove(inboxItem);
            FixedItemCount--;
        }
    }

    /// <summary>
    /// IsRefreshing stays true until the status callback below runs. That callback clears it and
    /// reloads the list from the database.
    /// </summary>
    public async Task InitiateSync(bool interactWithUser, bool syncSubmissionsOnly)
    {
        IsRefreshing = true;
        SyncMessage = AppResources.UpdatingUserData;

        if (SyncService != null)
        {
            try
            {
                await Task.Run(
                    () =>
                        SyncService.DoSync(
                            Items?.Count == 0,
                            syncSubmissionsOnly,
                            ConfirmDocumentDownload,
                            async (type, id, deletedApp) => await RefreshRecordsInList(type, id, deletedApp),
                            BackgroundSyncCompleteAsync,
                            async (status) =>
                            {
                                if (status.HasWarnings)
                                {
                                    foreach (var warning in status.Warnings)
                                    {
                                        MainThread.BeginInvokeOnMainThread(() =>
                                        {
                                            Application.Current.MainPage.DisplayAlert(AppResources.Alert, warning, AppResources.OK);
                                        });
                                    }
                                }

                                // clear the details list if open app needs to be refreshed
                                if (CurrentOpenApp != null)
                                {
                                    await RefreshRecordsInList(CurrentOpenApp.AppType, CurrentOpenApp.AppID, false);
                                }

                                if (!status.HasErrors)
                                {
                                    // Message priority is: no network, then cancelled, then
                                    // another sync still running, then success. Only the success
                                    // case records a completion time.
                                    if (!SyncService.CanConnect)
                                    {
                                        if (interactWithUser)
                                            await ToastService.ShowShortToastAsync(AppResources.SyncError_NoNetwork);

                                        var syncDate = (await UserDatabase.ReadConfigurationAsync())?.LastSyncDateTime;
                                        if (syncDate != null)
                                        {
                                            SyncMessage = AppResources.LastUpdated + ": " + syncDate.Value.ToShortDateTime();
                                        }
                                        else
                                        {
                                            SyncMessage = AppResources.SyncError_NoNetwork;
                                        }
                                    }
                                    else if (status.Cancelled)
                                    {
                                        SyncMessage = AppResources.SyncCancelled;
                                    }
                                    else if (IsSyncingDocs || DependencyService.Get<SynchroniseService>().IsBackgroundSyncRunning)
                                    {
                                        SyncMessage = AppResources.UpdatingUserData;
                                    }
                                    else
                                    {
                                        var completionDateTime = DateTimeHelper.NowCorrected();
                                        await UserDatabase.SetLastSyncCompletion(completionDateTime);

                                        SyncMessage = AppResources.LastUpdated + ": " + completionDateTime.ToShortDateTime();
                                    }
                                }
                                else if (status.IsUnauthorised)
                                {
                                    SyncMessage = AppResources.SyncError_AccessDenied;
                                }
                                else if (status.IsFatal || status.HasLostConnection)
                                {
                                    SyncMessage = AppResources.SyncError_ConnectionInterrupted;
                                }
                                else
                                {
                                    // handle odd error
                                    SyncMessage = AppResources.SyncError_Unexpected;
                                    LocalDiagnostics.LogEvent(AppResources.SyncError_Unexpected + " - user: " + ApplicationVariable.CurrentUserName);
                                }

                                IsRefreshing = false;
                                await LoadFromDatabase();
                                return;
                            }));
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
            }
        }
    }

    #endregion

    #region Commands

    private async Task ExecuteLoadItemsCommand()
    {
        // used to hide spinner header
        ShowListSpinner = false;

        // only one requests can happen at a time.
        if (IsBusy)
            return;

        await InitiateSync(true, false);
    }
    
    private void ConfirmDocumentDownload(int numberOfDocs)
    {
        // While documents are already downloading, no further confirmation prompt is raised.
        if (IsSyncingDocs)
        {
            return;
        }

        var docDownloadEventArgs = new DocumentDownloadConfirmationEventArgs
        {
            NumberOfDocuments = numberOfDocs
        };

        OnConfirmDownload?.Invoke(this, docDownloadEventArgs);
    }

    /// <summary>
    /// This method is called once the database has been updated
    /// It does not access the server
    /// </summary>
    public async Task RefreshRecordsInList(AppType appType, int id, bool isDeletedApp = false)
    {
        // Only reacts when the change belongs to the app currently open. The Inbox case also
        // matches a data collector id that has newly assigned submissions.
        if (((appType == AppType.Alert && CurrentOpenApp?.AppType == AppType.Alert)
             || (appType == AppType.UnreadDocument && CurrentOpenApp?.AppType == AppType.UnreadDocument)
             || (appType == AppType.FavouriteDocument && CurrentOpenApp?.AppType == AppType.FavouriteDocument)
             || (appType == AppType.DocumentDistributor && CurrentOpenApp?.AppType == AppType.DocumentDistributor && CurrentOpenApp.AppID == id)
             || (appType == AppType.Inbox && CurrentOpenApp?.AppType == AppType.Inbox)
             || (appType == AppType.DataCollector && CurrentOpenApp?.AppType == AppType.DataCollector && CurrentOpenApp.AppID == id)
             || (CurrentOpenAppViewModel is DataCollectorSubmissionListViewModel && ((DataCollectorSubmissionListViewModel)CurrentOpenAppViewModel).IsInbox && NewlyAssignedSubmissions.Any(a=> a.DataCollectorID == id))))
        {
            // When the open app was deleted, all modals are popped and the user is returned to an
            // empty detail page instead of refreshing a page for an app that no longer exists.
            if (isDeletedApp && (appType == AppType.DataCollector || appType == AppType.DocumentDistributor))
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // clean up any modals and return home
                    while (Application.Current.MainPage.Navigation.ModalStack.Any())
                    {
                        Application.Current.MainPage.Navigation.PopModalAsync();
                    }

                    if (Application.Current.MainPage is FlyoutPage page)
                        page.Detail = new EmptyDetailPage();
                    else
                        Application.Current.MainPage.Navigation.PopAsync();
                });
            }
            else
            {
                CurrentOpenAppViewModel?.Refresh();

                if ((appType == AppType.DataCollector || appType == AppType.DocumentDistributor) && Items.Any(a => a.AppType == appType && a.AppID == id))
                {
                    var app = Items.Where(a => a.AppType == appType && a.AppID == id).FirstOrDefault();
                    app.AppName = await UserDatabase.GetAppNameAsync(appType, id);
                }
            }
        }
        else if (id < 0)
        {
            // this is an update to the counters    
            if (appType == AppType.DataCollector || appType == AppType.DocumentDistributor)
            {
                await LoadFromDatabase();
            }
        }
    }

    public async Task SyncDocuments()
    {
        if (IsSyncingDocs)
        {
            return;
        }

        IsSyncingDocs = true;

        SyncMessage = AppResources.UpdatingUserData;

        // Kept in a field so Logout can cancel the download. The finally block disposes it and
        // clears it, even when the sync throws.
        docSyncCancellationTokenSource = new CancellationTokenSource();
        try
        {
            if (SyncService != null)
                await SyncService.SyncAllDocumentsFromCloudAsync(docSyncCancellationTokenSource.Token);
        }
        finally
        {
            docSyncCancellationTokenSource?.Dispose();
            docSyncCancellationTokenSource = null;

            IsSyncingDocs = false;
        }

        // Completion is only recorded when no UI or background sync is still running. Otherwise
        // that sync records it when it finishes.
        if (!IsRefreshing && !DependencyService.Get<SynchroniseService>().IsBackgroundSyncRunning)
        {
            var completionDateTime = DateTimeHelper.NowCorrected();
            await UserDatabase.SetLastSyncCompletion(completionDateTime);

            // Only replaces the generic in-progress text, so an error message set during the
            // download stays visible.
            if (SyncMessage == AppResources.UpdatingUserData)
                SyncMessage = AppResources.LastUpdated + ": " + completionDateTime.ToShortDateTime();
        }
    }

    public async Task RemoveDocumentDistributorApp(int appID)
    {
        await UserDatabase.RemoveDocumentDistributorAppAsync(appID);
        await RootViewModel.LoadFromDatabase();
        SyncService.SyncDocumentDistributorAssignmentsAsync();
    }

    public async Task AssignDocumentDistributorApp(int appID, int[] userIds)
    {
        await UserDatabase.AssignDocumentDistributorAppAsync(appID, userIds);
        SyncService.SyncDocumentDistributorAssignmentsAsync();
    }

    public async Task AssignDataCollectorApp(int appID, int[] userIds)
    {
        await UserDatabase.AssignDataCollectorAppAsync(appID, userIds);
        SyncService.SyncDataCollectorAssignmentsAsync();
    }

    public async Task<string> ToggleDataCollectorsInListAsync(string text)
    {
        var isVisible = true;
        // The visibility choice is taken from the menu text, so that text must match the
        // AppResources strings exactly.
        if (text == AppResources.HideDataCollectors)
            isVisible = false;

        // Loop all items showing/hiding
        foreach (var item in Items.Where(i => i.AppType == AppType.DataCollector))
        {
            item.IsVisible = isVisible;
        }

        // Forces the bound list to redraw, because changing IsVisible on an item does not move it
        // in the collection.
        Items.Reset();

        // Modify the database
        await UserDatabase.SetDataCollectorVisibilityAsync(!isVisible);
        HideDataCollectors = !isVisible;

        // Update the menu item text
        return isVisible ? AppResources.HideDataCollectors : AppResources.ShowDataCollectors;
    }

    public async Task SortAtoZAsync()
    {
        var bulkSortOrders = new List<AppSortOrder>();

        // Ensure the data collectors still listed at the top
        var order = 0;
        // Pinned entries and primary data collectors keep their current relative order at the top.
        // Only the rest are sorted and persisted.
        var items = Items.Where(a => a.AppType == AppType.FavouriteDocument || a.AppType == AppType.UnreadDocument || a.AppType == AppType.Inbox || a.PrimaryDataCollector == true).ToList();
        // Document distributors come first, then non-primary data collectors, each sorted by name
        // case-insensitively. Null names sort to the front of their group.
        var itemstobesorted = Items.Where(a => a.AppType == AppType.DocumentDistributor).OrderBy(a => a.AppName?.ToLower())
        .Concat(Items.Where(a => a.AppType == AppType.DataCollector && (a.PrimaryDataCollector == false)).OrderBy(a => a.AppName?.ToLower()));
        foreach (var item in itemstobesorted)
        {
            item.SortOrder = ++order;
            items.Add(item);

            var key = $"{item.AppID}_{((int)item.AppType)}";

            bulkSortOrders.Add(new AppSortOrder
            {
                AppID = item.AppID,
                AppOrderIndex = order,
                AppTypeID = ((int)item.AppType),
                LastModified = DateTimeHelper.NowCorrected().ToUniversalTime(),
                UniqueKey = key
            });
        }

        Items.SetRange(items);

        await UserDatabase.PersistSortOrders(bulkSortOrders);
    }

    /// <summary>
    /// Stops both syncs and the progress tracker before clearing the user name, so no callback runs
    /// against the next user.
    /// </summary>
    public void Logout()
    {
        DependencyService.Get<SynchroniseService>()?.Cancel();

        docSyncCancellationTokenSource?.Cancel();

        DependencyService.Get<ISyncProgressTracker>().Reset();

        // Ensure we have no changes to reapply
        ApplicationVariable.CurrentUserName = "";

        Dispose();
    }

    public List<string> GetUserNamesToChangeTo()
    {
        var results = StorageService.GetDatabaseUserNames();

        var usersToSwitchTo = results.Where(u => u != ApplicationVariable.CurrentUserName).ToList();

        return usersToSwitchTo;
    }
    #endregion

    /// <summary>
    /// async void: exceptions here are not observed by the sync service. IsBusy is recomputed
    /// without the background-sync flag because that sync has just ended.
    /// </summary>
    private async void BackgroundSyncCompleteAsync(bool hasError)
    {
        // Prevent logging state change if background sync is
        // run after login and before UI sync
        IsBusy = (IsRefreshing || IsSyncingDocs);

        if (!IsBusy)
        {
            var completionDateTime = DateTimeHelper.NowCorrected();
            await UserDatabase.SetLastSyncCompletion(completionDateTime);

            if (SyncMessage == AppResources.UpdatingUserData)
                SyncMessage = AppResources.LastUpdated + ": " + completionDateTime.ToShortDateTime();

            // Applied after the "last updated" text so an error always replaces it.
            if(hasError)
            {
                SyncMessage = AppResources.SyncError_Unexpected;
            }
        }

        MainThread.BeginInvokeOnMainThread(() =>
        {
            DeviceDisplay.Current.KeepScreenOn = false;
        });
    }

    public void Dispose()
    {
        if (_memoryUseTimer != null)
        {
            _memoryUseTimer.Tick -= OnMemoryTimerTick;
            _memoryUseTimer.Stop();
        }
    }

    public void ShowLowMemoryWarning()
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            await Application.Current.MainPage.DisplayAlert("Low Memory Warning", "MitaNex is running low on memory and may close unexpectedly. Please close other apps or restart MitaNex to avoid data loss.", AppResources.OK);
        });
    }

    /// <summary>
    /// Each call with ShowMemoryUse set adds another Tick handler.
    /// </summary>
    public void ToggleMemoryUseTimer()
    {
        if(ApplicationVariable.ShowMemoryUse)
        {
            _memoryUseTimer.Tick += OnMemoryTimerTick;
            _memoryUseTimer.Start(); 
        }
        else
        {
            _memoryUseTimer.Tick -= OnMemoryTimerTick;
            _memoryUseTimer.Stop();
        }
    }
}
