using System.Collections.Generic;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using MitaNex.Mobile.Helpers;

namespace MitaNex.Mobile.Views;

public partial class DataCollectorSubmissionListPage : ContentPage
{
    private sealed partial class hl
    {
        internal object LoadDataTemplate()
        {
            var swipeView = new SwipeView();
            var nameScope = new NameScope();
            NameScope.SetNameScope(swipeView, nameScope);
            ((INameScope)nameScope).RegisterName("swipeView", swipeView);
            if (swipeView.StyleId == null)
            {
                swipeView.StyleId = "swipeView";
            }
            swipeView.BindingContextChanged += root.SwipeViewBindingContextChanged;

            var rightItems = new SwipeItems
            {
                CreateSwipeItem("SwipeItemViewGridRed", "Remove", "RemoveCommand", swipeView),
                CreateSwipeItem("SwipeItemViewGridGray", "Forward", "ForwardCommand", swipeView),
                CreateSwipeItem("SwipeItemViewGridGray", "Email", "EmailCommand", swipeView),
                CreateSwipeItem("SwipeItemViewGridGray", "Copy", "CopyCommand", swipeView)
            };
            swipeView.RightItems = rightItems;

            var content = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            content.SetValue(VisualElement.BackgroundColorProperty, FindStaticResource("MitaNexGrey"));
            content.Spacing = 0d;

            var itemTap = new TapGestureRecognizer();
            itemTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ItemSelectedCommand", source: root));
            itemTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            content.GestureRecognizers.Add(itemTap);

            var rowGrid = new Grid
            {
                Padding = new Thickness(0d, 6d),
                BackgroundColor = Colors.White,
                ColumnDefinitions =
                {
                    new ColumnDefinition(new GridLength(60d)),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto)
                },
                RowDefinitions =
                {
                    new RowDefinition(GridLength.Star)
                }
            };

            var statusGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition(new GridLength(50d)),
                    new RowDefinition(new GridLength(15d))
                }
            };
            Grid.SetColumn(statusGrid, 0);

            var statusImage = new Image
            {
                Margin = new Thickness(5d, 0d),
                BackgroundColor = Colors.Transparent,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 60d
            };
            statusImage.SetBinding(Image.SourceProperty, new Binding("SyncStatus", converter: (IValueConverter)FindStaticResource("SynchronisationStatusIconConverter")));
            Grid.SetRowSpan(statusImage, 2);
            statusGrid.Children.Add(statusImage);

            var propertiesTapHotspot = new Button
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Colors.Transparent,
                WidthRequest = 60d
            };
            ((INameScope)nameScope).RegisterName("PropertiesTapHotspot", propertiesTapHotspot);
            if (propertiesTapHotspot.StyleId == null)
            {
                propertiesTapHotspot.StyleId = "PropertiesTapHotspot";
            }
            propertiesTapHotspot.SetBinding(Button.CommandProperty, new Binding("BindingContext.ViewPropertiesCommand", source: root));
            propertiesTapHotspot.SetBinding(Button.CommandParameterProperty, new Binding("."));
            statusGrid.Children.Add(propertiesTapHotspot);
            rowGrid.Children.Add(statusGrid);

            var textStack = new StackLayout();
            Grid.SetColumn(textStack, 1);

            var visibleConverter = (IValueConverter)FindStaticResource("ControlVisibleValueConverter");

            var titleLabel = CreateRowLabel("AppTitle", "FormFieldRowTextRed");
            titleLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsCreatedFromInbox"));
            textStack.Children.Add(titleLabel);

            var repeatingSectionLabel = CreateRowLabel("RepeatingSectionSummaryContents", "FormFieldRowTextBlue");
            repeatingSectionLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("RepeatingSectionSummaryContents", converter: visibleConverter));
            textStack.Children.Add(repeatingSectionLabel);

            var scheduleLabel = CreateRowLabel("ScheduleLabelText", "FormFieldRowTextBold");
            scheduleLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ScheduleLabelText", converter: visibleConverter));
            textStack.Children.Add(scheduleLabel);

            var headerLevel1Label = CreateRowLabel("HeaderLevel1Contents", "FormFieldRowText");
            textStack.Children.Add(headerLevel1Label);

            var headerLevel2Label = CreateRowLabel("HeaderLevel2Contents", "FormFieldRowText");
            headerLevel2Label.SetBinding(VisualElement.IsVisibleProperty, new Binding("HeaderLevel2Contents", converter: visibleConverter));
            textStack.Children.Add(headerLevel2Label);

            var headerLevel3Label = CreateRowLabel("HeaderLevel3Contents", "FormFieldRowText");
            headerLevel3Label.SetBinding(VisualElement.IsVisibleProperty, new Binding("HeaderLevel3Contents", converter: visibleConverter));
            textStack.Children.Add(headerLevel3Label);

            rowGrid.Children.Add(textStack);

            var chevron = new Image
            {
                Source = ImageSource.FromFile("chevron_grey.png"),
                HeightRequest = 20d,
                Margin = new Thickness(10d, 0d),
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(chevron, 2);
            rowGrid.Children.Add(chevron);

            content.Children.Add(rowGrid);

            var separator = new BoxView();
            separator.SetValue(VisualElement.BackgroundColorProperty, FindStaticResource("MitaNexGrey"));
            separator.HeightRequest = 1d;
            separator.HorizontalOptions = LayoutOptions.FillAndExpand;
            content.Children.Add(separator);

            swipeView.Content = content;
            return swipeView;
        }

        private SwipeItemView CreateSwipeItem(string gridStyleKey, string text, string commandPath, SwipeView swipeView)
        {
            var grid = new Grid();
            grid.SetValue(VisualElement.StyleProperty, FindStaticResource(gridStyleKey));

            var label = new Label();
            label.SetValue(Label.TextProperty, ((IMarkupExtension)new TranslateExtension { Text = text }).ProvideValue(null));
            label.SetValue(VisualElement.StyleProperty, FindStaticResource("SwipeItemViewLabel"));

            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(commandPath, source: root));
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding(".", source: swipeView));
            label.GestureRecognizers.Add(tap);

            grid.Children.Add(label);
            return new SwipeItemView { Content = grid };
        }

        private static Label CreateRowLabel(string textPath, string styleKey)
        {
            var label = new Label();
            label.SetBinding(Label.TextProperty, new Binding(textPath));
            label.LineBreakMode = LineBreakMode.WordWrap;
            label.SetDynamicResource(VisualElement.StyleProperty, styleKey);
            label.FontSize = 15d;
            label.VerticalOptions = LayoutOptions.Center;
            return label;
        }

        private object FindStaticResource(string key)
        {
            if (root.Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }
            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }
    }
}
