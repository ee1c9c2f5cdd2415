/*
 * Code-behind for a list of linked apps that forwards list taps and swipe actions to the
 * LinkedAppControl set as its binding context. Each row's swipe view invokes the Add or Remove
 * command, which awaits the control's handler and then closes the swipe. The row at index 0 has
 * its Remove swipe item taken out when its cell is bound.
 */
using MitaNex.Mobile.Controls.DataCollector;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Resources.Translations;
using MitaNex.Mobile.ViewModels;
using System.Diagnostics.CodeAnalysis;

namespace MitaNex.Mobile.Views
{
    public partial class LinkedAppView : ContentView
    {
        public LinkedAppView()
        {
            InitializeComponent();

            // The swipe view is the command parameter so it can be closed after the handler
            // completes.
            AddCommand = new Command<SwipeView>(async (swipeView) => await OnAdd(swipeView));
            RemoveCommand = new Command<SwipeView>(async (swipeView) => await OnRemove(swipeView));
        }

        private LinkedAppControl LinkedAppControl => BindingContext as LinkedAppControl;

        public Command AddCommand { get; set; }
        public Command RemoveCommand { get; set; }

        private void OnBindingContextChanged(object sender, EventArgs e)
        {
            base.OnBindingContextChanged();

            if (BindingContext == null)
            {
                return;
            }

            // The sender is cast to ViewCell, so this handler must be attached to a cell's event.
            ConfigureSwipeItems((ViewCell)sender);
            InvalidateMeasure();
        }

        private void ConfigureSwipeItems(ViewCell cell)
        {
            // Only the row with Index 0 loses its Remove item; other rows keep every swipe item.
            if ((cell.BindingContext as LinkedAppViewModel)?.Index == 0)
            {
                if (cell.View is SwipeView swipeView)
                {
                    SwipeViewHelper.RemoveSwipeItem(swipeView, AppResources.Remove);
                }
            }
        }

        protected void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is LinkedAppViewModel item)
                ItemSelected(item);
        }

        public void ItemSelected(LinkedAppViewModel item)
        {
            if (item != null)
            {
                // Clearing the selection lets the same row be tapped again, and the null selection
                // this raises is ignored by OnItemSelected.
                linkedAppList.SelectedItem = null;
                LinkedAppControl.ItemSelected(item);
            }
        }

        public async Task OnRemove(SwipeView swipeView)
        {
            if (swipeView.BindingContext is LinkedAppViewModel item)
            {
                await LinkedAppControl.OnDeleteLinkedAppSwipeItemInvoked(item);
            }

            // The swipe closes even when the row is not a LinkedAppViewModel and no delete runs.
            swipeView.Close();
        }

        public async Task OnAdd(SwipeView swipeView)
        {
            await LinkedAppControl.OnAddNewLinkedAppSwipeItemInvoked();

            swipeView.Close();
        }
    }
}
