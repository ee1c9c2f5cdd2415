#pragma warning disable
using MitaNex.Mobile.Helpers;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;

namespace MitaNex.Mobile.Views
{
    public partial class AppListView
    {
        private sealed partial class ee
        {
            internal object LoadDataTemplate()
            {
                var leftItem = new SwipeItemView();
                leftItem.Invoked += root.OnAssignApp;
                leftItem.SetBinding(VisualElement.IsVisibleProperty, new Binding("AppType", converter: (IValueConverter)FindResource("CanAssignAppsConverter")));
                leftItem.SetBinding(SwipeItemView.CommandParameterProperty, new Binding("."));

                var assignAppPanel = new Grid();
                assignAppPanel.SetValue(VisualElement.StyleProperty, FindResource("SwipeItemViewGridGrayWide"));

                var label1 = new Label();
                label1.SetValue(Label.TextProperty, Translate("Assign"));
                label1.SetValue(VisualElement.StyleProperty, FindResource("SwipeItemViewLabel"));
                assignAppPanel.Children.Add(label1);
                leftItem.Content = assignAppPanel;

                var rightItems = new SwipeItems();
                rightItems.Add(leftItem);

                var rightItem = new SwipeItemView();
                rightItem.Invoked += root.OnRemoveApp;
                rightItem.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsDocumentDistributor"));
                rightItem.SetBinding(SwipeItemView.CommandParameterProperty, new Binding("."));

                var removeAppPanel = new Grid();
                removeAppPanel.SetValue(VisualElement.StyleProperty, FindResource("SwipeItemViewGridRedWide"));

                var label2 = new Label();
                label2.SetValue(Label.TextProperty, Translate("Remove"));
                label2.SetValue(VisualElement.StyleProperty, FindResource("SwipeItemViewLabel"));
                removeAppPanel.Children.Add(label2);
                rightItem.Content = removeAppPanel;
                rightItems.Add(rightItem);

                var swipeView1 = new SwipeView();
                swipeView1.RightItems = rightItems;

                var stackLayout1 = new StackLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                };
                stackLayout1.SetValue(VisualElement.BackgroundColorProperty, FindResource("MitaNexGrey"));
                stackLayout1.Spacing = 0;
                stackLayout1.Padding = new Thickness(0);
                stackLayout1.Margin = new Thickness(0);

                var appItemGrid = new Grid
                {
                    Padding = new Thickness(0, 12),
                    BackgroundColor = Colors.White,
                };
                appItemGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(40)));
                appItemGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
                appItemGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
                appItemGrid.RowDefinitions.Add(new RowDefinition(GridLength.Star));

                var image1 = new Image();
                Grid.SetColumn(image1, 0);
                image1.SetBinding(Image.SourceProperty, new Binding("AppType", converter: (IValueConverter)FindResource("AppTypeIconConverter")));
                image1.HeightRequest = 20;
                image1.Margin = new Thickness(10, 0);
                image1.VerticalOptions = LayoutOptions.Center;
                appItemGrid.Children.Add(image1);

                var label3 = new Label();
                Grid.SetColumn(label3, 1);
                label3.SetBinding(Label.TextProperty, new Binding("AppName"));
                label3.SetBinding(VisualElement.StyleProperty, new Binding("AppType", converter: (IValueConverter)FindResource("ApplistStyleConverter")));
                appItemGrid.Children.Add(label3);

                var chevron = new Image();
                Grid.SetColumn(chevron, 2);
                chevron.Source = ImageSource.FromFile("chevron_grey.png");
                chevron.SetValue(VisualElement.StyleProperty, FindResource("Chevron"));
                appItemGrid.Children.Add(chevron);
                stackLayout1.Children.Add(appItemGrid);

                var rowBorder = new BoxView();
                rowBorder.SetValue(VisualElement.BackgroundColorProperty, FindResource("MitaNexGrey"));
                rowBorder.HeightRequest = 1;
                rowBorder.HorizontalOptions = LayoutOptions.FillAndExpand;
                rowBorder.IsVisible = DeviceInfo.Platform == DevicePlatform.Android;
                stackLayout1.Children.Add(rowBorder);

                swipeView1.Content = stackLayout1;

                var dataTemplate1 = new ViewCell();
                dataTemplate1.View = swipeView1;
                return dataTemplate1;
            }

            private object FindResource(string key)
            {
                if (root.Resources.TryGetValue(key, out var value))
                    return value;
                return Application.Current.Resources[key];
            }

            private static object Translate(string text)
            {
                return ((IMarkupExtension)new TranslateExtension { Text = text }).ProvideValue(null);
            }
        }
    }
}
