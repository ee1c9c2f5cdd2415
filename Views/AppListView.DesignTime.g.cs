using System.Collections.Generic;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;

namespace MitaNex.Mobile.Views
{
    public partial class AppListView : ContentView
    {
        private object LoadAppItemTemplate()
        {
            var container = new ViewCell();

            var rowLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0d,
                Padding = new Thickness(0d),
                Margin = new Thickness(0d)
            };
            rowLayout.SetValue(VisualElement.BackgroundColorProperty, FindTemplateResource("MitaNexGrey"));
            rowLayout.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("NewItemCount", converter: (IValueConverter)FindTemplateResource("ControlVisibleIntegerValueConverter")));

            var rowGrid = new Grid
            {
                Padding = new Thickness(0d, 12d),
                BackgroundColor = Colors.White
            };
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40d) });
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            rowGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var typeIcon = new Image
            {
                HeightRequest = 20d,
                Margin = new Thickness(10d, 0d),
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(typeIcon, 0);
            typeIcon.SetBinding(Image.SourceProperty,
                new Binding("AppType", converter: (IValueConverter)FindTemplateResource("AppTypeIconConverter")));
            rowGrid.Children.Add(typeIcon);

            var nameLabel = new Label();
            Grid.SetColumn(nameLabel, 1);
            nameLabel.SetBinding(Label.TextProperty, new Binding("AppName"));
            nameLabel.SetBinding(VisualElement.StyleProperty,
                new Binding("AppType", converter: (IValueConverter)FindTemplateResource("ApplistStyleConverter")));
            rowGrid.Children.Add(nameLabel);

            var chevron = new Image
            {
                Source = ImageSource.FromFile("chevron_grey.png")
            };
            Grid.SetColumn(chevron, 2);
            chevron.SetValue(VisualElement.StyleProperty, FindTemplateResource("Chevron"));
            rowGrid.Children.Add(chevron);

            rowLayout.Children.Add(rowGrid);

            var separator = new BoxView
            {
                HeightRequest = 1d,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsVisible = DeviceInfo.Platform == DevicePlatform.Android
            };
            separator.SetValue(VisualElement.BackgroundColorProperty, FindTemplateResource("MitaNexGrey"));
            rowLayout.Children.Add(separator);

            container.View = rowLayout;
            return container;
        }

        private object FindTemplateResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }
    }
}
