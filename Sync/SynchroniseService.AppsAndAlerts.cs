/*
 * Pulls form apps (data collectors), global data fields, users, app sort orders, alerts and alert
 * receipts from the server into the local database, and pushes local sort orders and alert
 * receipts back. Each step hands a callback to RunSyncStepAsync together with its own name and a
 * label, and the callback writes into the SyncStatus it is given. Loops over several items ask
 * ContinueAsync before each one, so a stop takes effect between items and the items already
 * handled stay stored. Most pull steps ask only for what changed since ChangedSinceAsync, but the
 * list of forms is always fetched whole so that forms taken away from the user can be found.
 * Changes the screens must show go out through NotifyRecordUpdatedAsync with the app type, an id
 * and a flag that is true when the app was hidden or deleted.
 */
using MitaNex.Mobile.Enums;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Mapping;
using MitaNex.Mobile.Models.API.ResponseModel;
using MitaNex.Mobile.Models.Database;
using MitaNex.Mobile.Resources.Translations;

namespace MitaNex.Mobile.Sync
{
    public partial class SynchroniseService
    {
        #region Data collectors

        /// <summary>
        /// Brings the stored forms into line with the server in two passes. The first pass hides
        /// forms the server no longer lists. The second pass downloads a listed form whole when it
        /// is new, hidden, at another version or under another reference. Otherwise it only
        /// refreshes the settings that can change without a new version and, when the form's user
        /// list changed, its permissions.
        /// </summary>
        private Task<SyncStatus> SyncDataCollectorAppsFromCloudAsync(CancellationToken cancellationToken, Func<AppType, int, bool, Task> recordUpdatedAction)
        {
            return RunSyncStepAsync(nameof(SyncDataCollectorAppsFromCloudAsync), "Data Collector Apps From Cloud", cancellationToken, async result =>
            {
                // Used only to ask which forms had their user lists changed. When it is null that
                // query is skipped, and permissions are refreshed only for forms that get
                // downloaded.
                DateTime? changedSince = await ChangedSinceAsync(cancellationToken);

                // The whole list: a form no longer in it has been taken from the user
                List<FormModel> forms = await API.GetAllPagesByFromDateTimeAsync<FormModel>(null);

                // Forms are matched by their numeric id. A missing form is hidden rather than
                // deleted and reported with the removed flag set. If it comes back later, its
                // HideFromUser flag sends it down the download branch below.
                foreach (var existing in await Database.GetExistingDataCollectorIDsAsync())
                {
                    if (!forms.Any(f => f.FormId == existing.DataCollectorID))
                    {
                        await Database.HideDataCollectorByIDAsync(existing.DataCollectorID);
                        await NotifyRecordUpdatedAsync(recordUpdatedAction, AppType.DataCollector, existing.DataCollectorID, true);
                    }
                }

                // Forms whose list of users changed, while the form itself did not
                HashSet<string> permissionsChanged = changedSince == null
                    ? new HashSet<string>()
                    : (await API.GetAllPagesByFromDateTimeAsync<AppUserPermissionModel>(changedSince)).Select(p => p.AppId).ToHashSet(StringComparer.OrdinalIgnoreCase);

                foreach (var form in forms)
                {
                    // Checked before each form, so a stop never leaves a form half handled.
                    if (!await ContinueAsync(result, cancellationToken))
                    {
                        break;
                    }

                    DataCollector existing = await Database.GetDataCollectorAsync(form.FormId);
                    // Runs for every listed form before the version test, so the site folder names
                    // stay current even when nothing else about the form changed.
                    await Database.SetDataCollectorFileFromSiteFolders(form.FormId, form.FileFromSiteFolderNames);
                    // Any one of these sends the form to a full download. For example, a stored
                    // Version 3 against a server Version 4 downloads. The reference is compared as
                    // text, ignoring case, because the stored value is a string and the server
                    // value is a Guid.
                    if (existing == null || existing.HideFromUser || existing.Version != form.Version
                        || !string.Equals(existing.DataCollectorReferenceID, form.FormReferenceId.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        // A false result means the form needs a newer app and nothing was stored.
                        // Tooltips are then not fetched and the screens are not told.
                        if (await DownloadDataCollectorAsync(form, existing, result))
                        {
                            await DownloadTooltipDocumentsAsync(form.FormId, cancellationToken);
                            await NotifyRecordUpdatedAsync(recordUpdatedAction, AppType.DataCollector, form.FormId, false);
                        }
                        // Skips the option and permission checks below: a successful download has
                        // already stored the settings and synced the permissions itself.
                        continue;
                    }

                    // Only a form that really had a setting or header pin changed is reported to
                    // the screens.
                    if (await UpdateDataCollectorOptionsAsync(form, existing))
                    {
                        await NotifyRecordUpdatedAsync(recordUpdatedAction, AppType.DataCollector, form.FormId, false);
                    }

                    // The permission changes carry the form reference as AppId. The set compares
                    // them ignoring case, matching the lowercase text Guid.ToString gives.
                    if (permissionsChanged.Contains(form.FormReferenceId.ToString()))
                    {
                        await SyncAppUserPermissionsAsync(form);
                    }
                }
            });
        }

        /// <summary>
        /// A form new to the device, or a new version of one, with all its parts. A form using a field kind or rule this
        /// version of the app does not know is not stored: the user is asked to update the app.
        /// </summary>
        private async Task<bool> DownloadDataCollectorAsync(FormModel form, DataCollector existing, SyncStatus result)
        {
            Guid reference = form.FormReferenceId;
            var fields = await API.GetAllPagesByIDAsync<FieldModel>(form.FormId);
            var rules = await API.GetAllPagesByIDAsync<RuleModel>(form.FormId);

            // A field kind counts as known only if its name parses and is a defined member. A
            // number such as "99" parses as an enum value but fails IsDefined unless a member has
            // that value.
            var unknownFields = fields.Where(f => !IsKnown<DataCollectorControlType>(f.DataCollectorControlType)).Select(f => f.DataCollectorControlType);
            // A rule with no operator type gives a null reference, which TryParse rejects, so such
            // a rule also counts as unknown.
            var unknownRules = rules.Where(r => !IsKnown<RuleOperator>(r.OperatorType?.Reference)).Select(r => r.OperatorType?.Reference);
            // Distinct keeps each unknown name once in the log line, however many fields or rules
            // use it.
            var unknown = unknownFields.Concat(unknownRules).Distinct().ToList();
            if (unknown.Count > 0)
            {
                AppendToSyncLog($"Data collector {form.Title} version {form.Version} needs a newer app: {string.Join(", ", unknown)}");
                result.RecordWarning($"{AppResources.DCAppVersion_Heading} - {form.Title}: {AppResources.DCAppVersion_Question}");
                return false;
            }

            // Summary fields are fetched only when the form did not arrive with them. This also
            // leaves SummaryFields non-null for the header pin check in
            // UpdateDataCollectorOptionsAsync.
            form.SummaryFields ??= await API.GetAllPagesByIDAsync<FormSummaryFieldModel>(form.FormId);

            var sections = new List<DataCollectorSection>();
            foreach (var page in await API.GetAllPagesByIDAsync<PageModel>(form.FormId))
            {
                // The page is stamped with the form reference before its sections are mapped
                // against it. Sections are fetched page by page through each page's own reference.
                page.FormReferenceId = reference;
                foreach (var section in await API.GetAllPagesByReferenceAsync<SectionModel>(page.PageReferenceId))
                {
                    sections.Add(Mapper.ToDatabase(section, page, reference));
                }
            }

            var options = await API.GetAllPagesByIDAsync<OptionModel>(form.FormId);

            var dateValidations = new List<DataCollectorFieldDateValidation>();
            var numberValidations = new List<DataCollectorFieldNumberValidation>();
            var textValidations = new List<DataCollectorFieldTextValidation>();
            var timeValidations = new List<DataCollectorFieldTimeValidation>();
            var photoValidations = new List<DataCollectorFieldPhotoValidation>();
            var videoValidations = new List<DataCollectorFieldVideoValidation>();
            var calculationRules = new List<DataCollectorFieldCalculationRule>();
            var dateCalculationRules = new List<DataCollectorFieldDateCalculationRule>();

            // Each field's settings, asked for by the kinds of field that have them
            foreach (var field in fields)
            {
                Guid fieldReference = field.FieldReferenceId;
                // Enum.Parse cannot meet an unknown name here, because such forms were turned away
                // above. Kinds without a case fetch no settings.
                switch (Enum.Parse<DataCollectorControlType>(field.DataCollectorControlType))
                {
                    case DataCollectorControlType.Date:
                        dateValidations.AddRange((await API.GetAllPagesByReferenceAsync<FieldDateValidationModel>(fieldReference)).Select(v => Mapper.ToDatabase(v, field, reference)));
                        break;
                    // A date-and-time field takes both date and time validations.
                    case DataCollectorControlType.DateAndTime:
                        dateValidations.AddRange((await API.GetAllPagesByReferenceAsync<FieldDateValidationModel>(fieldReference)).Select(v => Mapper.ToDatabase(v, field, reference)));
                        timeValidations.AddRange((await API.GetAllPagesByReferenceAsync<FieldTimeValidationModel>(fieldReference)).Select(v => Mapper.ToDatabase(v, field, reference)));
                        break;
                    case DataCollectorControlType.Time:
                        timeValidations.AddRange((await API.GetAllPagesByReferenceAsync<FieldTimeValidationModel>(fieldReference)).Select(v => Mapper.ToDatabase(v, field, reference)));
                        break;
                    case DataCollectorControlType.Number:
                    case DataCollectorControlType.Currency:
                        numberValidations.AddRange((await API.GetAllPagesByReferenceAsync<FieldNumberValidationModel>(fieldReference)).Select(v => Mapper.ToDatabase(v, field, reference)));
                        break;
                    case DataCollectorControlType.Text:
                    case DataCollectorControlType.Note:
                        textValidations.AddRange((await API.GetAllPagesByReferenceAsync<FieldTextValidationModel>(fieldReference)).Select(v => Mapper.ToDatabase(v, field, reference)));
                        break;
                    case DataCollectorControlType.Photo:
                        photoValidations.AddRange((await API.GetAllPagesByReferenceAsync<FieldPhotoValidationModel>(fieldReference)).Select(v => Mapper.ToDatabase(v, field, reference)));
                        break;
                    case DataCollectorControlType.Video:
                        videoValidations.AddRange((await API.GetAllPagesByReferenceAsync<FieldVideoValidationModel>(fieldReference)).Select(v => Mapper.ToDatabase(v, field, reference)));
                        break;
                    case DataCollectorControlType.Calculation:
                        // Calculation rules are mapped as one array per field, not one item at a
                        // time.
                        calculationRules.AddRange(Mapper.ToDatabase((await API.GetAllPagesByReferenceAsync<CalculationModel>(fieldReference)).ToArray(), field, reference));
                        break;
                    case DataCollectorControlType.DateCalculation:
                        dateCalculationRules.AddRange(Mapper.ToDatabase((await API.GetAllPagesByReferenceAsync<DateCalculationModel>(fieldReference)).ToArray(), field, reference));
                        break;
                }
            }

            // A new version replaces the one on the device, which must be marked for it first
            if (existing != null && !existing.HideFromUser)
            {
                existing.RequiresNewDownload = true;
                await Database.UpdateAsync(existing);
            }

            // Carrying HasSubmittedEntryToday over from the stored copy keeps today's start-of-day
            // status when a new version arrives. Validation lists drop null mappings, while rule
            // lists are passed as mapped.
            await Database.PersistDataCollectorAsync(
                Mapper.ToDatabase(form, existing?.HasSubmittedEntryToday ?? false),
                sections,
                fields.Select(f => Mapper.ToDatabase(f, form)).ToList(),
                options.Select(o => Mapper.ToDatabase(o, reference)).ToList(),
                dateValidations.Where(v => v != null).ToList(),
                numberValidations.Where(v => v != null).ToList(),
                timeValidations.Where(v => v != null).ToList(),
                photoValidations.Where(v => v != null).ToList(),
                rules.Select(r => Mapper.ToDatabase(r, reference)).ToList(),
                calculationRules,
                dateCalculationRules,
                textValidations.Where(v => v != null).ToList(),
                videoValidations.Where(v => v != null).ToList());

            // Runs after the form is persisted, so the permissions are stored for a form that is
            // already on the device.
            await SyncAppUserPermissionsAsync(form);

            AppendToSyncLog($"Data collector {form.Title} version {form.Version}: {sections.Count} sections, {fields.Count} fields");
            return true;
        }

        /// <summary>
        /// The settings of a form that may change on the server without a new version.
        /// </summary>
        private async Task<bool> UpdateDataCollectorOptionsAsync(FormModel form, DataCollector existing)
        {
            // Mapping the server form in the same way as the stored one lets the fields below be
            // compared one to one.
            var latest = Mapper.ToDatabase(form, existing.HasSubmittedEntryToday);
            bool changed = false;

            // If any of these six settings differs, all six are written from the server form in
            // one call.
            if (latest.FileFromSiteEnabled != existing.FileFromSiteEnabled || latest.FileFromSiteMandatory != existing.FileFromSiteMandatory
                || latest.SingleVersionSubmission != existing.SingleVersionSubmission || latest.ResubmissionActiveDays != existing.ResubmissionActiveDays
                || latest.HidePhotoLibrarySelection != existing.HidePhotoLibrarySelection || latest.GreenCloudTidyUpDays != existing.GreenCloudTidyUpDays)
            {
                await Database.SetDataCollectorOptionsAsync(form.FormReferenceId, form.FileFromSiteEnabled, form.FileFromSiteMandatory, form.SingleVersionSubmission,
                    form.ResubmissionActiveDays, form.HidePhotoLibrarySelection, form.GreenCloudTidyUpDays);
                changed = true;
            }

            // Header pins are compared only when the form came with summary fields. A form without
            // them leaves the stored pins as they are.
            if (form.SummaryFields != null
                && (latest.HeaderPosition1FieldReferenceID != existing.HeaderPosition1FieldReferenceID
                    || latest.HeaderPosition2FieldReferenceID != existing.HeaderPosition2FieldReferenceID
                    || latest.HeaderPosition3FieldReferenceID != existing.HeaderPosition3FieldReferenceID))
            {
                // ToGuid turns a pin that is empty or not a GUID into null.
                await Database.SetHeaderPinsAsync(form.FormReferenceId, ToGuid(latest.HeaderPosition1FieldReferenceID),
                    ToGuid(latest.HeaderPosition2FieldReferenceID), ToGuid(latest.HeaderPosition3FieldReferenceID));
                changed = true;
            }

            // True when either block wrote something. The caller then notifies the screens.
            return changed;
        }

        /// <summary>
        /// Who else may use a form (records are forwarded to them).
        /// </summary>
        private async Task SyncAppUserPermissionsAsync(FormModel form)
        {
            // Permissions are fetched by the form's numeric id but stored under its reference.
            // Distinct stores a user listed twice only once.
            var permissions = await API.GetAllPagesByIDAsync<AppUserPermissionModel>(form.FormId);
            await Database.PersistAppUserPermission(form.FormReferenceId, permissions.Select(p => p.UserId).Distinct().ToList());
        }

        /// <summary>
        /// True only for a name that both parses and names a defined member. Null, unparseable text
        /// and undefined numbers are all false.
        /// </summary>
        private static bool IsKnown<TEnum>(string name) where TEnum : struct, Enum
        {
            return Enum.TryParse<TEnum>(name, out var value) && Enum.IsDefined(value);
        }

        /// <summary>
        /// Null for null, empty or malformed text instead of throwing.
        /// </summary>
        private static Guid? ToGuid(string value)
        {
            return Guid.TryParse(value, out var guid) ? guid : null;
        }

        /// <summary>
        /// Records sent to the user's primary data collectors since the start of the day, on this device or another: a
        /// primary data collector with one has done its part of the start-of-day rule.
        /// </summary>
        private Task<SyncStatus> SyncPrimaryAppSubmissionStatusesFromCloudAsync(CancellationToken cancellationToken)
        {
            return RunSyncStepAsync(nameof(SyncPrimaryAppSubmissionStatusesFromCloudAsync), "Primary App Submission Statuses From Cloud", cancellationToken, async result =>
            {
                // The corrected date of today is treated as local midnight and turned into UTC for
                // the query. For example, at UTC+2 it becomes 22:00 UTC of the day before.
                DateTime startOfDayUtc = DateTime.SpecifyKind(DateTimeHelper.TodayCorrected(), DateTimeKind.Local).ToUniversalTime();
                var statuses = await API.GetAllPagesByFromDateTimeAsync<PrimaryAppSubmissionStatusModel>(startOfDayUtc);

                // Statuses only ever set the flag to true here; none is cleared by this step.
                foreach (var status in statuses.Where(s => s.HasSubmittedEntryToday))
                {
                    var dataCollector = await Database.GetDataCollectorAsync(status.FormId);
                    // Forms not on the device are skipped, and so are forms already marked, which
                    // saves writes that would change nothing.
                    if (dataCollector != null && !dataCollector.HasSubmittedEntryToday)
                    {
                        await Database.SetDataCollectorHasSubmittedEntryToday(status.FormId, true);
                    }
                }
            });
        }

        #endregion

        #region Global data fields

        /// <summary>
        /// The global data fields changed since the last sync. Before records are sent (syncGlobalOnly) only the fields the
        /// device already holds are brought up to date; new ones come with a full sync.
        /// </summary>
        private Task<SyncStatus> SyncGlobalDataFieldsFromCloudAsync(CancellationToken cancellationToken, bool syncGlobalOnly)
        {
            return RunSyncStepAsync(nameof(SyncGlobalDataFieldsFromCloudAsync), "Global Data Fields From Cloud", cancellationToken, async result =>
            {
                DateTime? changedSince = await ChangedSinceAsync(cancellationToken);

                foreach (var field in await API.GetAllPagesByFromDateTimeAsync<GlobalDataFieldModel>(changedSince))
                {
                    if (!await ContinueAsync(result, cancellationToken))
                    {
                        break;
                    }

                    // A field already stored at this reference and version is skipped. In
                    // syncGlobalOnly mode a field counts as held only when it has stored options,
                    // so one with none is left for a full sync.
                    if (await Database.HasGlobalDataField(field.ReferenceId.ToString(), field.Version)
                        || (syncGlobalOnly && (await Database.GetGlobalDataFieldOptionAsync(field.GlobalDataFieldId)).Count == 0))
                    {
                        continue;
                    }

                    // Options are always fetched; cascading options and columns only for cascading
                    // selects, with empty lists otherwise.
                    var options = await API.GetAllPagesByIDAsync<GlobalDataFieldOptionModel>(field.GlobalDataFieldId);
                    var cascadingOptions = field.IsCascadingSelect
                        ? await API.GetAllPagesByIDAsync<GlobalDataFieldCascadingOptionModel>(field.GlobalDataFieldId)
                        : new List<GlobalDataFieldCascadingOptionModel>();
                    var cascadingColumns = field.IsCascadingSelect
                        ? await API.GetAllPagesByIDAsync<GlobalDataFieldCascadingColumnModel>(field.GlobalDataFieldId)
                        : new List<GlobalDataFieldCascadingColumnModel>();

                    await Database.PersistGlobalDataFieldAsync(
                        Mapper.ToDatabase(field),
                        options.Where(o => !o.IsDeleted).Select(Mapper.ToDatabase).ToList(),
                        cascadingOptions.Select(Mapper.ToDatabase).ToList(),
                        cascadingColumns.Select(Mapper.ToDatabase).ToList());

                    // The logged count is taken before deleted options are dropped.
                    AppendToSyncLog($"Global data field {field.Title} version {field.Version}: {options.Count} options");
                }
            });
        }

        #endregion

        #region Users

        /// <summary>
        /// The users records can be forwarded or apps assigned to.
        /// </summary>
        private Task<SyncStatus> SyncAppUsersFromCloudAsync(CancellationToken cancellationToken)
        {
            return RunSyncStepAsync(nameof(SyncAppUsersFromCloudAsync), "App Users From Cloud", cancellationToken, async result =>
            {
                DateTime? changedSince = await ChangedSinceAsync(cancellationToken);

                foreach (var user in await API.GetAllPagesByFromDateTimeAsync<AppUserModel>(changedSince))
                {
                    // A deleted user is removed. Any other user is written over its stored row, so
                    // a user that arrives again simply replaces it.
                    if (user.IsDeleted)
                    {
                        await Database.DeleteAppUser(user.UserId);
                    }
                    else
                    {
                        await Database.InsertOrReplaceAsync(Mapper.ToDatabase(user));
                    }
                }
            });
        }

        #endregion

        #region App sort orders

        /// <summary>
        /// The order of the apps set on another device; the later of two orders of an app wins.
        /// </summary>
        private Task<SyncStatus> SyncAppSortOrdersFromCloudAsync(CancellationToken cancellationToken)
        {
            return RunSyncStepAsync(nameof(SyncAppSortOrdersFromCloudAsync), "App Sort Orders From Cloud", cancellationToken, async result =>
            {
                DateTime? changedSince = await ChangedSinceAsync(cancellationToken);
                // Keyed by UniqueKey, so each order from the server meets the device's order for
                // the same app.
                var sortOrders = (await Database.GetSortOrders()).ToDictionary(s => s.UniqueKey);
                bool changed = false;

                foreach (var sortOrder in (await API.GetAllPagesByFromDateTimeAsync<AppSortOrderModel>(changedSince)).Select(Mapper.ToDatabase))
                {
                    // A new key is always taken. A known key is replaced only when the index
                    // differs and the server time is later; a stored order with no time counts as
                    // MinValue. For example, stored index 2 at 10:00 against server index 5 at
                    // 11:00 is replaced, but against server 5 at 09:00 it is kept.
                    if (!sortOrders.TryGetValue(sortOrder.UniqueKey, out var existing)
                        || (existing.AppOrderIndex != sortOrder.AppOrderIndex && (existing.LastModified ?? DateTime.MinValue) < sortOrder.LastModified))
                    {
                        sortOrders[sortOrder.UniqueKey] = sortOrder;
                        changed = true;
                    }
                }

                // The whole set, including unchanged orders, is written once and only when
                // something changed.
                if (changed)
                {
                    await Database.PersistSortOrders(sortOrders.Values.ToList());
                }
            });
        }

        /// <summary>
        /// The order of the apps set on this device since the last sync.
        /// </summary>
        private Task<SyncStatus> SyncAppSortOrdersToCloudAsync(CancellationToken cancellationToken)
        {
            return RunSyncStepAsync(nameof(SyncAppSortOrdersToCloudAsync), "App Sort Orders To Cloud", cancellationToken, async result =>
            {
                // With no configuration or no last sync time, every order that has a LastModified
                // is sent.
                DateTime? lastSync = (await Database.ReadConfigurationAsync())?.LastSuccessfulUserSyncDateTime;
                // Orders without LastModified are never sent. The >= also sends an order changed
                // at exactly the last sync time.
                var changed = (await Database.GetSortOrders())
                    .Where(s => s.LastModified.HasValue && (lastSync == null || s.LastModified.Value >= lastSync.Value))
                    .Select(Mapper.ToAPIRequest)
                    .ToList();

                if (changed.Count > 0)
                {
                    // All changed orders go to the server in a single call.
                    await API.PutCollection(changed);
                }
            });
        }

        #endregion

        #region Alerts

        /// <summary>
        /// Fetches alerts changed since the last sync. Alert tooltip documents are fetched only
        /// when at least one alert arrived; the null id asks for alert tooltips rather than those
        /// of a form.
        /// </summary>
        private Task<SyncStatus> SyncAlertsFromCloudAsync(CancellationToken cancellationToken)
        {
            return RunSyncStepAsync(nameof(SyncAlertsFromCloudAsync), "Alerts From Cloud", cancellationToken, async result =>
            {
                DateTime? changedSince = await ChangedSinceAsync(cancellationToken);
                var alerts = await API.GetAllPagesByFromDateTimeAsync<AlertModel>(changedSince);

                if (alerts.Count > 0)
                {
                    await Database.PersistAlertsAsync(alerts.Select(Mapper.ToDatabase).ToList());
                    await DownloadTooltipDocumentsAsync(null, cancellationToken);
                }
            });
        }

        private Task<SyncStatus> SyncAlertReceivedReceiptsFromCloudAsync(CancellationToken cancellationToken)
        {
            return RunSyncStepAsync(nameof(SyncAlertReceivedReceiptsFromCloudAsync), "Alert Received Receipts From Cloud", cancellationToken, async result =>
            {
                DateTime? changedSince = await ChangedSinceAsync(cancellationToken);
                var receipts = await API.GetAllPagesByFromDateTimeAsync<AlertReceivedReceiptModel>(changedSince);
                await Database.PersistAlertReceivedReceiptsAsync(receipts.Select(Mapper.ToDatabase).ToList());
            });
        }

        private Task<SyncStatus> SyncAlertReceivedReceiptsToCloudAsync(CancellationToken cancellationToken)
        {
            return RunSyncStepAsync(nameof(SyncAlertReceivedReceiptsToCloudAsync), "Alert Received Receipts To Cloud", cancellationToken, async result =>
            {
                // Each receipt is confirmed only after its post has returned, so one not yet
                // confirmed is picked up again by the next run.
                foreach (var alert in await Database.GetPendingAlertReceivedReceiptsAsync())
                {
                    if (!await ContinueAsync(result, cancellationToken))
                    {
                        break;
                    }

                    await API.Post(Mapper.ToAPIRequest_Received(alert));
                    await Database.ConfirmSyncPendingAlertReceivedReceiptsAsync(alert.AlertID);
                }
            });
        }

        private Task<SyncStatus> SyncAlertReadReceiptsFromCloudAsync(CancellationToken cancellationToken)
        {
            return RunSyncStepAsync(nameof(SyncAlertReadReceiptsFromCloudAsync), "Alert Read Receipts From Cloud", cancellationToken, async result =>
            {
                DateTime? changedSince = await ChangedSinceAsync(cancellationToken);
                var receipts = await API.GetAllPagesByFromDateTimeAsync<AlertReadReceiptModel>(changedSince);
                await Database.PersistAlertReadReceiptsAsync(receipts.Select(Mapper.ToDatabase).ToList());
            });
        }

        private Task<SyncStatus> SyncAlertReadReceiptsToCloudAsync(CancellationToken cancellationToken, Func<AppType, int, bool, Task> recordUpdatedAction = null)
        {
            return RunSyncStepAsync(nameof(SyncAlertReadReceiptsToCloudAsync), "Alert Read Receipts To Cloud", cancellationToken, async result =>
            {
                // Counts receipts actually sent, so the screens hear of it only when something
                // went.
                int sent = 0;
                foreach (var alert in await Database.GetPendingAlertReadReceiptsAsync())
                {
                    if (!await ContinueAsync(result, cancellationToken))
                    {
                        break;
                    }

                    await API.Post(Mapper.ToAPIRequest_Read(alert));
                    await Database.ConfirmSyncPendingAlertReadReceiptsAsync(alert.AlertID);
                    sent++;
                }

                if (sent > 0)
                {
                    // One notice for all sent receipts, with -1 as the id instead of one notice
                    // per alert.
                    await NotifyRecordUpdatedAsync(recordUpdatedAction, AppType.Alert, -1, false);
                }
            });
        }

        #endregion
    }
}
