/*
 * Keeps one user's local SQLite database and funnels every public read and write through a single
 * SemaphoreSlim, so only one of these operations touches the connection at a time. Each public
 * method takes the lock with AcquireSemaphore, does its work (often inside RunInTransactionAsync),
 * logs and swallows any exception, and releases the lock in a finally block. Readers return an
 * empty list, zero, false or an empty string when something throws. The covered data includes app
 * users and their per-form permissions, the app list and its sort order, configuration timestamps,
 * alerts with their received and read receipts, global data fields, and submission assignment
 * alerts. Dispose closes the connection and retires the lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Enums;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Interfaces;
using MitaNex.Mobile.Models.Database;
using MitaNex.Mobile.Models.Domain;
using SQLite;
using Alert = MitaNex.Mobile.Models.Database.Alert;
using AppUserPermission = MitaNex.Mobile.Models.Database.AppUserPermission;

namespace MitaNex.Mobile.Repository
{
    public partial class MitaNexDatabase : IDatabase, IDisposable
    {
        /// <summary>
        /// One async connection, shared by every method here; the semaphore below serialises access
        /// to it.
        /// </summary>
        private readonly SQLiteAsyncConnection database;
        /// <summary>
        /// Binary lock (initial count 1, maximum 1) that lets one database operation run at a time.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new(1, 1);
        /// <summary>
        /// Set once Dispose has released the semaphore. From then on AcquireSemaphore and
        /// ReleaseSemaphore do nothing, so they never touch the disposed object.
        /// </summary>
        private bool _semaphoreDisposed = false;
        /// <summary>
        /// Milliseconds AcquireSemaphore waits before it writes a timeout log entry and keeps
        /// waiting.
        /// </summary>
        private readonly int _semaphoreTimeout = 10000;
        /// <summary>
        /// Name of the last caller that obtained the lock. It is read only for the timeout log
        /// message, so a waiter can record who it was probably waiting behind.
        /// </summary>
        private string currentSemaphoreHolder = string.Empty;

        /// <summary>
        /// Opens, or creates, the database file at the path that IStorageService gives for this
        /// username, so each user gets a separate file. FullMutex puts the SQLite connection in
        /// serialized mode as well as the semaphore guard.
        /// </summary>
        public MitaNexDatabase(string username)
        {
            var databasePath = Microsoft.Maui.Controls.DependencyService.Get<IStorageService>().GetDatabasePath(username);
            database = new SQLiteAsyncConnection(databasePath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex);
        }

        /// <summary>
        /// Closes the connection synchronously by blocking on CloseAsync, then disposes the
        /// semaphore one time only. The flag makes a second Dispose call skip the semaphore.
        /// </summary>
        public void Dispose()
        {
            LocalDiagnostics.LogEvent("MitaNexDatabase Dispose()");
            database?.CloseAsync().Wait();
            if (!_semaphoreDisposed)
            {
                _semaphore?.Dispose();
                _semaphoreDisposed = true;
            }
        }

        /// <summary>
        /// Releases the lock for the named caller. A release that fails, for example by going above
        /// the maximum count of 1, is logged under that caller name and does not reach the caller's
        /// finally block.
        /// </summary>
        private void ReleaseSemaphore(string caller)
        {
            try
            {
                if (!_semaphoreDisposed)
                {
                    _semaphore?.Release();
                }
            }
            catch (Exception ex)
            {
                ex.LogException(caller);
            }
        }

        /// <summary>
        /// Waits up to _semaphoreTimeout for the lock. If that wait times out, it logs both the
        /// waiting caller and the last holder, then waits with no time limit, so it still returns
        /// holding the lock. Either way it records the caller as the current holder. Exceptions are
        /// logged and not rethrown.
        /// </summary>
        private async Task AcquireSemaphore(string caller)
        {
            try
            {
                if (!_semaphoreDisposed)
                {
                    bool gotIt = await _semaphore.WaitAsync(_semaphoreTimeout);
                    if (!gotIt)
                    {
                        Logging.LogEvent($"Semaphore Timeout: {caller} {currentSemaphoreHolder}");
                        await _semaphore.WaitAsync();
                        currentSemaphoreHolder = caller;
                    }
                    else
                    {
                        currentSemaphoreHolder = caller;
                    }
                }
            }
            catch (Exception ex)
            {
                ex.LogException(caller);
            }
        }




        /// <summary>
        /// Returns the users who have an AppUserPermission row for the given form reference, one
        /// result row for each matching permission row. It returns an empty list if the query
        /// throws.
        /// </summary>
        public async Task<List<Models.Domain.AppUser>> GetAppUsersAsync(string formReferenceId)
        {
            string methodName = "GetAppUsersAsync";

            await AcquireSemaphore(methodName);

            try
            {
                List<Models.Domain.AppUser> res = null;

                // The form reference is bound as a ? parameter, not pasted into the SQL text.
                string query = $"  SELECT u.Username, u.UserId, u.FirstName, u.Surname \r\n" +
                               $"                                FROM AppUser  u \r\n" +
                               $"                                INNER JOIN AppUserPermission ap ON ap.UserId = u.UserId \r\n" +
                               $"                                WHERE ap.FormReferenceId = ?";

                // res is assigned inside the transaction callback and read after the await
                // completes. If the callback throws, the catch block returns an empty list and res
                // is never used.
                await database.RunInTransactionAsync((tran) =>
                {
                    res = tran.Query<Models.Domain.AppUser>(query, formReferenceId);
                });

                return res;
            }
            catch (Exception ex)
            {
                ex.LogException();

                return new List<Models.Domain.AppUser>();
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        /// <summary>
        /// Same column set as GetAppUsersAsync, but it reads every AppUser row with no permission
        /// filter.
        /// </summary>
        public async Task<List<Models.Domain.AppUser>> GetAllUsersAsync()
        {
            string methodName = "GetAllUsersAsync";

            await AcquireSemaphore(methodName);

            try
            {
                List<Models.Domain.AppUser> res = null;

                string query = $"  SELECT u.Username, u.UserId, u.FirstName, u.Surname \r\n" +
                               $"                                FROM AppUser  u";

                await database.RunInTransactionAsync((tran) =>
                {
                    res = tran.Query<Models.Domain.AppUser>(query);
                });

                return res;
            }
            catch (Exception ex)
            {
                ex.LogException();

                return new List<Models.Domain.AppUser>();
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        /// <summary>
        /// Replaces the permission set for one form: it deletes the form's existing rows, then
        /// inserts one row per user id. The method name passed to the lock includes the form
        /// reference and the user count, so a timeout log shows which form was being written. For
        /// example, a reference with ids 4 and 9 ends with exactly two rows for that reference.
        /// </summary>
        public async Task PersistAppUserPermission(Guid formReference, IEnumerable<int> userIds)
        {
            var methodName = $"{nameof(PersistAppUserPermission)} {formReference} {userIds.Count()}";

            await AcquireSemaphore(methodName);

            try
            {
                // Select is lazy, so these objects, each with a fresh Guid UniqueKey, are built
                // only when InsertAllAsync enumerates the sequence.
                IEnumerable<AppUserPermission> appUserPermissions = userIds.Select(u => new AppUserPermission { FormReferenceId = formReference.ToString(), UserId = u, UniqueKey = Guid.NewGuid().ToString() });

                // The delete and the insert below are separate statements. The insert batch runs
                // in its own transaction because the second InsertAllAsync argument is true.
                await database.ExecuteAsync("DELETE FROM AppUserPermission WHERE FormReferenceId = ?", formReference);

                await database.InsertAllAsync(appUserPermissions, true);
            }
            catch (Exception ex)
            {
                ex.LogException();
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        /// <summary>
        /// Removes a user and all of that user's permission rows in a single transaction. If either
        /// delete throws, the whole transaction is rolled back, and the exception is then logged
        /// here.
        /// </summary>
        public async Task DeleteAppUser(int userId)
        {
            const string methodName = nameof(DeleteAppUser);

            await AcquireSemaphore(methodName);

            try
            {
                await database.RunInTransactionAsync((tran) =>
                {
                    tran.Execute("DELETE FROM AppUser WHERE UserId = ?", userId);
                    tran.Execute("DELETE FROM AppUserPermission WHERE UserId = ?", userId);
                });
            }
            catch (Exception ex)
            {
                ex.LogException();
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        /// <summary>
        /// Looks up a username by primary key, returning an empty string for id 0 or for an id with
        /// no row. It does not take the semaphore, so it relies on the caller already holding the
        /// lock or calling it where serialisation is not needed.
        /// </summary>
        private async Task<string> GetUserName(int userId)
        {
            if (userId == 0)
            {
                return string.Empty;
            }

            var user = await database.FindAsync<Models.Database.AppUser>(userId);

            if (user != null)
            {
                return user.UserName;
            }

            return string.Empty;
        }



        /// <summary>
        /// Sets the hide flag on the first Configuration row found. If the table is empty, nothing
        /// is written.
        /// </summary>
        public async Task SetDataCollectorVisibilityAsync(bool hide)
        {
            string methodName = nameof(SetDataCollectorVisibilityAsync);

            await AcquireSemaphore(methodName);

            try
            {
                await database.RunInTransactionAsync(tran =>
                {
                    Configuration config = tran.Table<Configuration>().FirstOrDefault();

                    if (config != null)
                    {
                        config.HideDataColletorsFromAppsList = hide;

                        tran.Update(config);
                    }
                });
            }
            catch (Exception ex)
            {
                ex.LogException();
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        /// <summary>
        /// Builds the combined app list: document distributors with AppType 2 and data collectors
        /// with AppType 1, each left-joined to its AppSortOrder row of the matching type.
        /// </summary>
        public async Task<List<AppListItem>> GetAppListItemsAsync()
        {
            string methodName = nameof(GetAppListItemsAsync);

            await AcquireSemaphore(methodName);

            try
            {
                // HideFromUser = 0 filters only the data collector half of the UNION. UNION also
                // drops identical rows. Distributors always report PrimaryDataCollector 0, so they
                // sort after any collector with a higher value. Within a group, apps with no sort
                // row have a NULL AppOrderIndex, which SQLite places first in ascending order.
                string query = $"SELECT 2 AS AppType, dd.DocumentDistributorID AS AppID, AppOrderIndex AS SortOrder, Name AS AppName, 0 As PrimaryDataCollector\r\n " +
                               $" FROM DocumentDistributor dd \r\n " +
                               $" LEFT OUTER JOIN AppSortOrder s1 ON dd.DocumentDistributorID = s1.AppID AND 2 = s1.AppTypeID \r\n " +
                               $" UNION \r\n " +
                               $" SELECT 1 AS AppType, dc.DataCollectorID AS AppID, AppOrderIndex AS SortOrder, Name AS AppName, PrimaryDataCollector\r\n " +
                               $" FROM DataCollector dc\r\n " +
                               $" LEFT OUTER JOIN AppSortOrder s2 ON dc.DataCollectorID = s2.AppID AND 1 = s2.AppTypeID\r\n " +
                               $" WHERE HideFromUser = 0\r\n " +
                               $" ORDER BY PrimaryDataCollector DESC, AppOrderIndex";

                // A successful query returns from inside the try block. The finally still releases
                // the lock, and only the catch path falls through to the empty list below.
                return await database.QueryAsync<AppListItem>(query);
            }
            catch (Exception ex)
            {
                ex.LogException();
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }

            return new List<AppListItem>();
        }

        /// <summary>
        /// Replaces the whole AppSortOrder table with the given rows in one transaction, so readers
        /// never see it half cleared. If the insert throws, the delete is rolled back too.
        /// </summary>
        public async Task PersistSortOrders(IEnumerable<AppSortOrder> sortOrders)
        {
            string methodName = nameof(PersistSortOrders);

            await AcquireSemaphore(methodName);

            try
            {
                await database.RunInTransactionAsync(tran =>
                {
                    tran.DeleteAll<AppSortOrder>();

                    tran.InsertAll(sortOrders);
                });
            }
            catch (Exception ex)
            {
                ex.LogException();
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        /// <summary>
        /// Returns every stored sort order row, in no stated order, or an empty list on error.
        /// </summary>
        public async Task<IEnumerable<AppSortOrder>> GetSortOrders()
        {
            string methodName = nameof(GetSortOrders);

            await AcquireSemaphore(methodName);

            try
            {
                return await database.Table<AppSortOrder>().ToListAsync();
            }
            catch (Exception ex)
            {
                ex.LogException();

                return new List<AppSortOrder>();
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        /// <summary>
        /// Looks up an app's display name by type and id. It returns null when the id has no row,
        /// an empty string for any other AppType, and an empty string on error.
        /// </summary>
        public async Task<string> GetAppNameAsync(AppType appType, int appId)
        {
            string methodName = nameof(GetAppNameAsync);

            await AcquireSemaphore(methodName);

            try
            {
                if (appType == AppType.DocumentDistributor)
                {
                    DocumentDistributor doc = await database.Table<DocumentDistributor>().Where(d => d.DocumentDistributorID == appId).FirstOrDefaultAsync();

                    return doc?.Name;
                }
                else if (appType == AppType.DataCollector)
                {
                    DataCollector col = await database.Table<DataCollector>().Where(d => d.DataCollectorID == appId).FirstOrDefaultAsync();

                    return col?.Name;
                }

                return "";
            }
            catch (Exception ex)
            {
                ex.LogException();

                return string.Empty;
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        /// <summary>
        /// Stores the last sync completion time on the Configuration row whose primary key is the
        /// current username. Nothing is written if that user has no row.
        /// </summary>
        public async Task SetLastSyncCompletion(DateTime completionDateTime)
        {
            string methodName = nameof(SetLastSyncCompletion);

            await AcquireSemaphore(methodName);

            try
            {
                await database.RunInTransactionAsync(tran =>
                {
                    Configuration config = tran.Find<Configuration>(ApplicationVariable.CurrentUserName);

                    if (config != null)
                    {
                        config.LastSyncDateTime = completionDateTime;

                        tran.Update(config);
                    }
                });
            }
            catch (Exception ex)
            {
                ex.LogException();
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        /// <summary>
        /// Same lookup as SetLastSyncCompletion, but it writes the user-sync timestamp field.
        /// </summary>
        public async Task SetLastUserSyncCompletion(DateTime completionDateTime)
        {
            string methodName = nameof(SetLastUserSyncCompletion);

            await AcquireSemaphore(methodName);

            try
            {
                await database.RunInTransactionAsync(tran =>
                {
                    Configuration config = tran.Find<Configuration>(ApplicationVariable.CurrentUserName);

                    if (config != null)
                    {
                        config.LastSuccessfulUserSyncDateTime = completionDateTime;

                        tran.Update(config);
                    }
                });
            }
            catch (Exception ex)
            {
                ex.LogException();
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        /// <summary>
        /// Upserts alerts one by one, each in its own transaction. For an existing alert, only the
        /// text and subject are overwritten, so locally recorded read and received data survives.
        /// If one alert throws, the loop stops, and alerts already written stay committed.
        /// </summary>
        public async Task PersistAlertsAsync(IEnumerable<Alert> alerts)
        {
            string methodName = nameof(PersistAlertsAsync);

            await AcquireSemaphore(methodName);

            try
            {
                foreach (var alert in alerts)
                {
                    await database.RunInTransactionAsync(tran =>
                    {
                        Alert existingAlert = tran.Find<Alert>(alert.AlertID);

                        if (existingAlert != null)
                        {
                            existingAlert.AlertText = alert.AlertText;
                            existingAlert.Subject = alert.Subject;
                            
                            tran.Update(existingAlert);
                        }
                        else
                        {
                            tran.Insert(alert);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                ex.LogException();
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        /// <summary>
        /// Copies received timestamp, time zone and sync status onto alerts that already exist.
        /// Receipts for unknown alert ids are skipped, not inserted.
        /// </summary>
        public async Task PersistAlertReceivedReceiptsAsync(IEnumerable<Alert> alertReceivedReceipts)
        {
            string methodName = nameof(PersistAlertReceivedReceiptsAsync);

            await AcquireSemaphore(methodName);

            try
            {
                foreach (var alert in alertReceivedReceipts)
                {
                    await database.RunInTransactionAsync(tran =>
                    {
                        Alert existingAlert = tran.Find<Alert>(alert.AlertID);

                        if (existingAlert != null)
                        {
                            existingAlert.ReceivedTimeStamp = alert.ReceivedTimeStamp;
                            existingAlert.ReceivedTimeZone = alert.ReceivedTimeZone;
                            existingAlert.ReceivedSyncStatus = alert.ReceivedSyncStatus;
                            
                            tran.Update(existingAlert);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                ex.LogException();
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        /// <summary>
        /// Read-receipt counterpart of PersistAlertReceivedReceiptsAsync. It updates the three read
        /// fields of existing alerts only, one transaction per alert.
        /// </summary>
        public async Task PersistAlertReadReceiptsAsync(IEnumerable<Alert> alertReadReceipts)
        {
            string methodName = nameof(PersistAlertReadReceiptsAsync);

            await AcquireSemaphore(methodName);

            try
            {
                foreach (var alert in alertReadReceipts)
                {
                    await database.RunInTransactionAsync(tran =>
                    {
                        Alert existingAlert = tran.Find<Alert>(alert.AlertID);

                        if (existingAlert != null)
                        {
                            existingAlert.ReadTimeStamp = alert.ReadTimeStamp;
                            existingAlert.ReadTimeZone = alert.ReadTimeZone;
                            existingAlert.ReadSyncStatus = alert.ReadSyncStatus;

                            tran.Update(existingAlert);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                ex.LogException();
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        /// <summary>
        /// Returns alerts whose ReceivedSyncStatus is 1.
        /// ConfirmSyncPendingAlertReceivedReceiptsAsync sets that status to 2, which drops the
        /// alert from this query.
        /// </summary>
        public async Task<IEnumerable<Alert>> GetPendingAlertReceivedReceiptsAsync()
        {
            string methodName = nameof(GetPendingAlertReceivedReceiptsAsync);

            await AcquireSemaphore(methodName);

            try
            {
                return await database.QueryAsync<Alert>("SELECT * FROM Alert WHERE ReceivedSyncStatus = ?", 1);
            }
            catch (Exception ex)
            {
                ex.LogException();

                return new List<Alert>();
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        /// <summary>
        /// Sets ReceivedSyncStatus to 2 for one alert. An id with no row updates nothing and does
        /// not throw.
        /// </summary>
        public async Task ConfirmSyncPendingAlertReceivedReceiptsAsync(int alertID)
        {
            string methodName = nameof(ConfirmSyncPendingAlertReceivedReceiptsAsync);

            await AcquireSemaphore(methodName);

            try
            {
                await database.ExecuteAsync("UPDATE Alert SET ReceivedSyncStatus = ? WHERE AlertID = ?", 2, alertID);
            }
            catch (Exception ex)
            {
                ex.LogException();
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        /// <summary>
        /// Returns alerts whose ReadSyncStatus is 1. SetAlertReadAsync sets that value, and
        /// ConfirmSyncPendingAlertReadReceiptsAsync moves it to 2.
        /// </summary>
        public async Task<IEnumerable<Alert>> GetPendingAlertReadReceiptsAsync()
        {
            string methodName = nameof(GetPendingAlertReadReceiptsAsync);

            await AcquireSemaphore(methodName);

            try
            {
                return await database.QueryAsync<Alert>("SELECT * FROM Alert WHERE ReadSyncStatus = ?", 1);
            }
            catch (Exception ex)
            {
                ex.LogException();

                return new List<Alert>();
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        /// <summary>
        /// Sets ReadSyncStatus to 2 for one alert, so GetPendingAlertReadReceiptsAsync no longer
        /// returns it.
        /// </summary>
        public async Task ConfirmSyncPendingAlertReadReceiptsAsync(int alertID)
        {
            string methodName = nameof(ConfirmSyncPendingAlertReadReceiptsAsync);

            await AcquireSemaphore(methodName);

            try
            {
                await database.ExecuteAsync("UPDATE Alert SET ReadSyncStatus = ? WHERE AlertID = ?", 2, alertID);
            }
            catch (Exception ex)
            {
                ex.LogException();
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        /// <summary>
        /// Deletes every alert created before the value returned by DateTimeHelper.SyncCutoff,
        /// whatever its read or sync state.
        /// </summary>
        public async Task DeleteOldAlertsAsync()
        {
            string methodName = nameof(DeleteOldAlertsAsync);

            await AcquireSemaphore(methodName);

            try
            {
                await database.ExecuteAsync("DELETE FROM Alert WHERE CreatedTimestamp < ?", DateTimeHelper.SyncCutoff());
            }
            catch (Exception ex)
            {
                ex.LogException();
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        /// <summary>
        /// If the DataCollector table is empty, the subquery is empty and every permission row is
        /// deleted. If the subquery returns any NULL, NOT IN is never true under SQL rules, so no
        /// row is deleted.
        /// </summary>
        public async Task DeleteOldAppUserPermissionsAsync()
        {
            string methodName = nameof(DeleteOldAppUserPermissionsAsync);

            await AcquireSemaphore(methodName);

            try
            {
                // Delete user permissions for apps that no longer exist
                await database.ExecuteAsync("DELETE FROM AppUserPermission WHERE FormReferenceId NOT IN (SELECT DISTINCT DataCollectorReferenceID FROM DataCollector)");
            }
            catch (Exception ex)
            {
                ex.LogException();
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        /// <summary>
        /// Returns all alerts, newest first by CreatedTimestamp. The ordering is sent to SQLite as
        /// part of the query.
        /// </summary>
        public async Task<IEnumerable<Alert>> GetAlertsAsync()
        {
            string methodName = nameof(GetAlertsAsync);

            await AcquireSemaphore(methodName);

            try
            {
                var t = database.Table<Alert>().OrderByDescending(a => a.CreatedTimestamp);

                return await t.ToListAsync();                
            }
            catch (Exception ex)
            {
                ex.LogException();

                return new List<Alert>();
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        /// <summary>
        /// Records the first read of an alert: current time, time zone and sync status 1. If a read
        /// timestamp already exists, the call changes nothing, so repeated opens keep the original
        /// read time.
        /// </summary>
        public async Task SetAlertReadAsync(int alertID)
        {
            string methodName = nameof(SetAlertReadAsync);

            await AcquireSemaphore(methodName);

            try
            {
                await database.RunInTransactionAsync(tran =>
                {
                    Alert existingAlert = tran.Find<Alert>(alertID);

                    if (existingAlert != null)
                    {
                        if (!existingAlert.ReadTimeStamp.HasValue)
                        {
                            existingAlert.ReadTimeStamp = DateTimeHelper.NowCorrected();
                            existingAlert.ReadTimeZone = DateTimeHelper.GetCurrentTimeZone();
                            existingAlert.ReadSyncStatus = 1;
                        
                            tran.Update(existingAlert);
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                ex.LogException();
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        /// <summary>
        /// Counts alerts that have no read timestamp. Both an empty table and an error give 0.
        /// </summary>
        public async Task<int> GetAlertCountAsync()
        {
            string methodName = nameof(GetAlertCountAsync);

            await AcquireSemaphore(methodName);

            try
            {
                return await database.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM Alert WHERE ReadTimeStamp IS NULL");
            }
            catch (Exception ex)
            {
                ex.LogException();
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }

            return 0;
        }

        /// <summary>
        /// True when at least one GlobalDataField row matches both the reference id and the
        /// version. Errors give false.
        /// </summary>
        public async Task<bool> HasGlobalDataField(string referenceId, int version)
        {
            string methodName = nameof(HasGlobalDataField);

            await AcquireSemaphore(methodName);

            try
            {
                return await database.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM GlobalDataField WHERE ReferenceId = ? AND Version = ?", referenceId, version) > 0;
            }
            catch (Exception ex)
            {
                ex.LogException();

                return false;
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        /// <summary>
        /// Replaces a global data field and all of its option, cascading option and cascading
        /// column rows in one transaction. Child rows are deleted before the parent, then the
        /// parent is inserted before its children. A failure anywhere rolls the whole replacement
        /// back.
        /// </summary>
        public async Task PersistGlobalDataFieldAsync(GlobalDataField field, IEnumerable<GlobalDataFieldOption> options, IEnumerable<GlobalDataFieldCascadingOption> cascadingOptions, IEnumerable<GlobalDataFieldCascadingColumn> cascadingColumns)
        {
            // This call is awaited before this method takes the semaphore.
            await GetGlobalDataFieldOptionAsync(field.GlobalDataFieldId);

            // The field id is part of the lock name, so a timeout log shows which field was being
            // written.
            string methodName = $"{nameof(PersistGlobalDataFieldAsync)}: {field.GlobalDataFieldId}";

            await AcquireSemaphore(methodName);

            try
            {
                await database.RunInTransactionAsync(tran =>
                {
                    tran.Execute("DELETE FROM GlobalDataFieldOption WHERE GlobalDataFieldId = ?", field.GlobalDataFieldId);
                    tran.Execute("DELETE FROM GlobalDataFieldCascadingOption WHERE GlobalDataFieldId = ?", field.GlobalDataFieldId);
                    tran.Execute("DELETE FROM GlobalDataFieldCascadingColumn WHERE GlobalDataFieldId = ?", field.GlobalDataFieldId);
                    tran.Execute("DELETE FROM GlobalDataField WHERE GlobalDataFieldId = ?", field.GlobalDataFieldId);
                
                    tran.Insert(field);
                    tran.InsertAll(options, true);
                    tran.InsertAll(cascadingOptions, true);
                    tran.InsertAll(cascadingColumns, true);
                });
            }
            catch (Exception ex)
            {
                ex.LogException();
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }

        /// <summary>
        /// Builds one notification for each assignment alert whose UserAlerted flag is false. The
        /// rows are not marked as alerted here. Collector names and submissions are loaded in two
        /// batched queries, not one query per alert.
        /// </summary>
        public async Task<List<DataCollectorSubmissionAssignmentNotification>> GetNewlyAssignedSubmissionAlerts()
        {
            string methodName = nameof(GetNewlyAssignedSubmissionAlerts);

            await AcquireSemaphore(methodName);

            try
            {
                var newAlerts = new List<DataCollectorSubmissionAssignmentNotification>();

                // Collects the distinct collector and submission ids, which the next queries use
                // as IN lists.
                List<DataCollectorSubmissionAssignmentAlert> allAlerts = await database.Table<DataCollectorSubmissionAssignmentAlert>().Where(a => a.UserAlerted == false).ToListAsync();

                var dataCollectorIds = allAlerts.Select(record => record.DataCollectorId).Distinct().ToList();

                var submissionIds = allAlerts.Select(record => record.SubmissionId).Distinct().ToList();

                List<DataCollector> dataCollectors = await database.Table<DataCollector>().Where(dc => dataCollectorIds.Contains(dc.DataCollectorID)).ToListAsync();
                // Maps each collector id to its name, for lookup in the loop below.
                var dataCollectorDict = dataCollectors.ToDictionary(dc => dc.DataCollectorID, dc => dc.Name);

                List<DataCollectorSubmission> dcSubmissions = await database.Table<DataCollectorSubmission>().Where(sub => submissionIds.Contains(sub.DataCollectorSubmissionID)).ToListAsync();
                var dataCollectorSubmissionDict = dcSubmissions.ToDictionary(sub => sub.DataCollectorSubmissionID);

                foreach (var dcSubmissionAssignmentAlert in allAlerts)
                {
                    // A collector that no longer exists gives an empty name, and the empty-name
                    // check further down then drops the alert.
                    if (!dataCollectorDict.TryGetValue(dcSubmissionAssignmentAlert.DataCollectorId, out var dataCollectorName))
                    {
                        dataCollectorName = string.Empty;
                    }

                    // An alert is kept only if its submission exists locally, that submission's
                    // Status is not -1, and its collector has a non-empty name. For example, with
                    // alerts for submissions 10 and 11 where 11 has status -1, only 10 produces a
                    // notification.
                    if (dataCollectorSubmissionDict.TryGetValue(dcSubmissionAssignmentAlert.SubmissionId,
                            out var dataCollectorSubmission))
                    {
                        if (dataCollectorSubmission?.Status != -1)
                        {
                            if (!string.IsNullOrEmpty(dataCollectorName))
                            {
                                // Every notification counts one submission. Alerts for the same
                                // collector are not merged here.
                                newAlerts.Add(new DataCollectorSubmissionAssignmentNotification
                                {
                                    DataCollectorID = dcSubmissionAssignmentAlert.DataCollectorId,
                                    DataCollectorName = dataCollectorName,
                                    ReceivedFrom = dcSubmissionAssignmentAlert.ReceivedFrom,
                                    NumberOfSubmission = 1,
                                    SubmissionId = dcSubmissionAssignmentAlert.SubmissionId
                                });
                            }
                        }
                    }
                }

                return newAlerts;
            }
            catch (Exception ex)
            {
                ex.LogException();

                return new List<DataCollectorSubmissionAssignmentNotification>();
            }
            finally
            {
                ReleaseSemaphore(methodName);
            }
        }
    }
}
