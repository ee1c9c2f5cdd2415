using System;
using MitaNex.Mobile.Helpers;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace MitaNex.Mobile.Views {
    public partial class DataCollectorSubmissionListPage : ContentPage {
        private sealed partial class hq {
            internal object LoadDataTemplate() {
                var menu = new VerticalStackLayout();
                menu.Children.Add(CreateSortOption("SortOn1st", root.SortOn1stTapped));
                menu.Children.Add(CreateSeparator());
                menu.Children.Add(CreateSortOption("SortOn2nd", root.SortOn2ndTapped));
                menu.Children.Add(CreateSeparator());
                menu.Children.Add(CreateSortOption("SortOn3rd", root.SortOn3rdTapped));
                return menu;
            }

            private HorizontalStackLayout CreateSortOption(string key, EventHandler<TappedEventArgs> tapped) {
                var option = new HorizontalStackLayout();

                var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                tap.Tapped += tapped;
                option.GestureRecognizers.Add(tap);

                var label = new Label();
                var translate = new TranslateExtension { Text = key };
                label.SetValue(Label.TextProperty, ((IMarkupExtension)translate).ProvideValue(null));
                label.SetValue(VisualElement.StyleProperty, FindResource("OptionsMenuLabel"));
                option.Children.Add(label);

                var check = new Image {
                    Source = ImageSource.FromFile("checkmark_accessory_red.png"),
                    HeightRequest = 18d
                };
                check.SetBinding(VisualElement.IsVisibleProperty, new Binding(key));
                option.Children.Add(check);

                return option;
            }

            private BoxView CreateSeparator() {
                var separator = new BoxView();
                separator.SetValue(VisualElement.StyleProperty, FindResource("OptionsMenuSeparator"));
                return separator;
            }

            private object FindResource(string key) {
                if (root.Resources != null && root.Resources.TryGetValue(key, out var value))
                    return value;
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                    return value;
                return null;
            }
        }
    }
}
