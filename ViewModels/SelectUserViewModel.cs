/*
 * Lists every other local user as a selectable entry and keeps the selected users at the top of
 * that list. LoadItemsCommand fills the collection from the user database. SelectItem toggles an
 * entry and moves it either to the top or back into its alphabetical place among the unselected
 * entries.
 */
using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Models.Domain;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Command = Microsoft.Maui.Controls.Command;

namespace MitaNex.Mobile.ViewModels
{
    public class SelectUserViewModel : BaseViewModel
    {
        public ObservableCollection<SelectableData<AppUserListItem>> AppUsersItems { get; set; }
        public Command LoadItemsCommand { get; set; }

        public string AppName { get; set; }

        public SelectUserViewModel(string appName)
        {
            AppName = appName;
            AppUsersItems = new ObservableCollection<SelectableData<AppUserListItem>>();

            LoadItemsCommand = new Command(async () => { await LoadFromDatabase(); });
        }

        public async Task LoadFromDatabase()
        {
            IsBusy = true;

            try
            {
                var users = await UserDatabase.GetAllUsersAsync();
                // Excludes the signed-in user. Each name reads as first name, surname and user
                // name in parentheses, and the list is sorted by that text.
                var userList = users.Where(u => u.UserId != ApplicationVariable.CurrentUserID)
                    .Select(i => new AppUserListItem()
                    {
                        DisplayName = $"{i.Firstname} {i.Surname} ({i.UserName})",
                        UserName = i.UserName,
                        UserId = i.UserId
                    })
                    .OrderBy(u => u.DisplayName)
                    .Select(a => new SelectableData<AppUserListItem>()
                    {
                        Data = a,
                        IsSelected = false
                    });

                AppUsersItems = new ObservableCollection<SelectableData<AppUserListItem>>(userList);
                // A new collection instance is assigned, so the change is announced explicitly for
                // bindings.
                OnPropertyChanged(nameof(AppUsersItems));
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
            }

            // Runs after the catch as well, so the busy flag clears even when loading fails.
            IsBusy = false;
        }

        public void SelectItem(SelectableData<AppUserListItem> item)
        {
            item.IsSelected = !item.IsSelected;

            var index = AppUsersItems.IndexOf(item);

            // If selected, move to top
            if (item.IsSelected)
            {
                // The most recently selected entry always goes first, ahead of earlier selections.
                AppUsersItems.Move(index, 0);
                return;
            }

            // If deselected, move to after selected items
            for (int i = 1; i < AppUsersItems.Count(); i++)
            {
                // Skips the entry itself, selected entries and names that sort before it ignoring
                // case; the first remaining entry marks the insert point. For example, deselecting
                // Carl at index 0 in [Carl, Bea(selected), Alice, Dave] stops at Dave (i=3) and
                // moves Carl to index 2, giving [Bea, Alice, Carl, Dave]. The i-1 allows for the
                // entry being removed from ahead of i.
                if (i == index || AppUsersItems[i].IsSelected ||
                    string.Compare(item.Data.DisplayName, AppUsersItems[i].Data.DisplayName, true) > 0)
                {
                    continue;
                }

                AppUsersItems.Move(index, i > 1 ? i - 1 : 0);
                return;
            }

            // No unselected name after it sorts later, so the entry goes last.
            AppUsersItems.Move(index, AppUsersItems.Count() - 1);
        }
    }
}
