/*
 * Adds and removes tappable label items on the right side of a SwipeView. Each added item is a
 * SwipeItemView holding a styled Grid with one Label. Removal finds an item by matching that
 * label's text, so it relies on every right item having this shape.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System.Linq;

namespace MitaNex.Mobile.Helpers
{
    public static class SwipeViewHelper
    {
        public static void RemoveSwipeItem(SwipeView swipeView, string labelText)
        {
            ISwipeItem item = FindSwipeItem(labelText, swipeView);

            if (item != null)
            {
                swipeView.RightItems.Remove(item);
            }
        }

        public static void AddSwipeViewItem(SwipeView swipeView, Command tapGestureCommand, string labelText, string gridStyle)
        {
            TapGestureRecognizer tapGestureRecognizer = new()
            {
                Command = tapGestureCommand,
                CommandParameter = swipeView
            };

            // A style key absent from the application resources makes the resource indexer throw.
            Grid grid = new() { Style = Microsoft.Maui.Controls.Application.Current.Resources[gridStyle] as Style };

            var label = new Label
            {
                Text = labelText,
                Style = Microsoft.Maui.Controls.Application.Current.Resources["SwipeItemViewLabel"] as Style
            };
            label.GestureRecognizers.Add(tapGestureRecognizer);

            grid.Add(label);

            SwipeItemView swipeItem = new()
            {
                Content = grid
            };

            swipeView.RightItems.Add(swipeItem);
        }

        private static ISwipeItem FindSwipeItem(string labelText, SwipeView swipeView)
        {
            // ToList copies the items so the loop reads a snapshot. The first match wins and no
            // match returns null. An item of any other shape breaks the cast chain and throws.
            foreach (ISwipeItem item in swipeView.RightItems.ToList())
            {
                if ((((item as SwipeItemView).Content as Grid).Children.FirstOrDefault() as Label).Text == labelText)
                {
                    return item;
                }
            }

            return null;
        }
    }
}
