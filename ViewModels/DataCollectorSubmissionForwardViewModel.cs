/*
 * Supplies the app users linked to a data collector reference and holds the one the user selects.
 * The first constructor starts loading straight away through LoadItemsCommand. The second sets up
 * the same state without loading, so its caller must call LoadFromDatabase. Loading queries the
 * user database by the reference, turns each user into a display item, sorts the items and merges
 * them into AppUsersItems.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Models.Domain;
using MitaNex.Mobile.Services;

using MitaNex.Mobile.Views;
using MitaNex.Mobile.Resources.Translations;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;

using Syncfusion.Maui.Core.Carousel;
using CommunityToolkit.Mvvm.Input;
using Syncfusion.Maui.DataSource;
using MitaNex.Mobile.Models;
using System.Net.Http;
using CommunityToolkit.Maui.Alerts;



namespace MitaNex.Mobile.ViewModels
{
    public class DataCollectorSubmissionForwardViewModel : BaseViewModel
	{
        public Task LoadItemsTask;
        public bool ShowListSpinner;

        public string DataCollectorReferenceId { get; set; }
        private AppUserListItem selectedUser;


        public RangeObservableCollection<AppUserListItem> AppUsersItems { get; set; }

        public Command LoadItemsCommand { get; set; }



		public AppUserListItem SelectedUser
		{
			get { return selectedUser; }
			set
			{
				// Setting the same item again raises no change notification, so bindings are not
				// refreshed for nothing.
				if (selectedUser != value)
				{
					selectedUser = value;
					OnPropertyChanged(nameof(SelectedUser));
				}
			}
		}


        public DataCollectorSubmissionForwardViewModel(string dataCollectorReferenceId)
        {
            DataCollectorReferenceId = dataCollectorReferenceId;
            Title = AppResources.Apps;
            AppUsersItems = new RangeObservableCollection<AppUserListItem>();

            LoadItemsCommand = new Command(async () =>
            {
                await LoadFromDatabase();
            });

            // Execute returns before the async load finishes, and any load error is logged inside
            // LoadFromDatabase.
            LoadItemsCommand.Execute(null); // Load from database
        }

        /// <summary>
        /// Instantiate synchronously an instance of this view model
        /// </summary>
        public DataCollectorSubmissionForwardViewModel(string dataCollectorReferenceId, bool synchronous)
		{
			DataCollectorReferenceId = dataCollectorReferenceId;
            Title = AppResources.Apps;
            AppUsersItems = new RangeObservableCollection<AppUserListItem>();
		}



        public async Task LoadFromDatabase()
        {
            try
            {
                // Each name is shown as first name, surname, then the user name in brackets.
                // Sorting uses this whole string, so the list is ordered by first name first.
                var usersQuery = (await UserDatabase.GetAppUsersAsync(DataCollectorReferenceId)).Select(i => new AppUserListItem()
                {
                    DisplayName = $"{i.Firstname} {i.Surname} ({i.UserName})",
                    UserName = i.UserName,
                    UserId = i.UserId,
                }).OrderBy(i => i.DisplayName);

                // The Select and OrderBy are deferred, so they run only when enumerated here,
                // which keeps their errors inside the try.
                AppUsersItems.MergeRange(usersQuery);
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so awaiting callers do not see them.
                Logging.LogException(ex);
            }
        }


    }
}
