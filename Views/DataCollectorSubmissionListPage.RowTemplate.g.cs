using System.Collections.Generic;
using MitaNex.Mobile;
using MitaNex.Mobile.Controls;
using MitaNex.Mobile.ViewModels;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Graphics;

namespace MitaNex.Mobile.Views
{
    public partial class DataCollectorSubmissionListPage : global::Microsoft.Maui.Controls.ContentPage
    {
        private sealed partial class hp
        {
            internal object LoadDataTemplate()
            {
                var swipeView = new SwipeView();
                var swipeItems = new SwipeItems();
                var deleteItemView = new SwipeItemView();
                var deleteGrid = new Grid();
                var deleteLabel = new Label();
                var deleteTap = new TapGestureRecognizer();
                var itemLayout = new StackLayout();
                var itemTap = new TapGestureRecognizer();
                var itemGrid = new Grid();
                var statusGrid = new Grid();
                var statusIcon = new Image();
                var propertiesTapHotspot = new Button();
                var mediaProgressBar = new ProgressBar();
                var textLayout = new StackLayout();
                var appTitleLabel = new Label();
                var repeatContentLabel = new Label();
                var scheduleNameLabel = new Label();
                var statusTitleLabel = new Label();
                var statusDetailLabel = new Label();
                var statusDetailLabel2 = new Label();
                var chevronImage = new Image();
                var ruleBoxView = new BoxView();

                INameScope nameScope = new NameScope();
                NameScope.SetNameScope(swipeView, nameScope);
                nameScope.RegisterName("swipeView", swipeView);
                if (swipeView.StyleId == null)
                {
                    swipeView.StyleId = "swipeView";
                }
                nameScope.RegisterName("PropertiesTapHotspot", propertiesTapHotspot);
                if (propertiesTapHotspot.StyleId == null)
                {
                    propertiesTapHotspot.StyleId = "PropertiesTapHotspot";
                }

                object page = FindByName(nameScope, "dataCollectorSubmissionListPage");

                deleteGrid.SetValue(VisualElement.StyleProperty, FindStaticResource("SwipeItemViewGridRed"));
                var deleteText = new MitaNex.Mobile.Helpers.TranslateExtension
                {
                    Text = "Delete"
                };
                deleteLabel.SetValue(Label.TextProperty, ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension)deleteText).ProvideValue(new global::Microsoft.Maui.Controls.Xaml.Internals.XamlServiceProvider()));
                deleteLabel.SetValue(VisualElement.StyleProperty, FindStaticResource("SwipeItemViewLabel"));
                deleteTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("DeleteCommand", source: page));
                deleteTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding(".", source: swipeView));
                deleteLabel.GestureRecognizers.Add(deleteTap);
                deleteGrid.Children.Add(deleteLabel);
                deleteItemView.Content = deleteGrid;
                swipeItems.Add(deleteItemView);
                swipeView.RightItems = swipeItems;

                itemLayout.VerticalOptions = LayoutOptions.FillAndExpand;
                itemLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
                itemLayout.SetValue(VisualElement.BackgroundColorProperty, FindStaticResource("MitaNexGrey"));
                itemLayout.Spacing = 0d;
                itemTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ItemSelectedCommand", source: page));
                itemTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                itemLayout.GestureRecognizers.Add(itemTap);

                itemGrid.Padding = new Thickness(0, 6);
                itemGrid.BackgroundColor = Colors.White;
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                itemGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                Grid.SetColumn(statusGrid, 0);
                statusGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                statusGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(15) });

                statusIcon.SetBinding(Image.SourceProperty, new Binding("SyncStatus", converter: (IValueConverter)FindStaticResource("SynchronisationStatusIconConverter")));
                statusIcon.Margin = new Thickness(5, 0);
                statusIcon.BackgroundColor = Colors.Transparent;
                statusIcon.VerticalOptions = LayoutOptions.Center;
                statusIcon.HorizontalOptions = LayoutOptions.Center;
                statusIcon.HeightRequest = 60d;
                Grid.SetRowSpan(statusIcon, 2);
                statusGrid.Children.Add(statusIcon);

                propertiesTapHotspot.HorizontalOptions = LayoutOptions.FillAndExpand;
                propertiesTapHotspot.VerticalOptions = LayoutOptions.FillAndExpand;
                propertiesTapHotspot.BackgroundColor = Colors.Transparent;
                propertiesTapHotspot.WidthRequest = 60d;
                propertiesTapHotspot.SetBinding(Button.CommandProperty, new Binding("BindingContext.ViewPropertiesCommand", source: page));
                propertiesTapHotspot.SetBinding(Button.CommandParameterProperty, new Binding("."));
                Grid.SetRowSpan(propertiesTapHotspot, 2);
                statusGrid.Children.Add(propertiesTapHotspot);

                Grid.SetRow(mediaProgressBar, 1);
                mediaProgressBar.Margin = new Thickness(5, 0);
                mediaProgressBar.SetBinding(ProgressBar.ProgressProperty, new Binding("MediaSyncProgress"));
                mediaProgressBar.SetValue(ProgressBar.ProgressColorProperty, FindStaticResource("MitaNexBlue"));
                mediaProgressBar.ScaleY = 1.5d;
                mediaProgressBar.VerticalOptions = LayoutOptions.Center;
                mediaProgressBar.HorizontalOptions = LayoutOptions.Center;
                mediaProgressBar.HeightRequest = 15d;
                mediaProgressBar.WidthRequest = 40d;
                statusGrid.Children.Add(mediaProgressBar);
                itemGrid.Children.Add(statusGrid);

                Grid.SetColumn(textLayout, 1);

                appTitleLabel.SetBinding(Label.TextProperty, new Binding("AppTitle"));
                appTitleLabel.LineBreakMode = LineBreakMode.WordWrap;
                appTitleLabel.SetDynamicResource(VisualElement.StyleProperty, "FormFieldRowTextRed");
                appTitleLabel.FontSize = 15d;
                appTitleLabel.VerticalOptions = LayoutOptions.Center;
                appTitleLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsCreatedFromInbox"));
                textLayout.Children.Add(appTitleLabel);

                repeatContentLabel.SetBinding(Label.TextProperty, new Binding("RepeatingSectionSummaryContents"));
                repeatContentLabel.LineBreakMode = LineBreakMode.WordWrap;
                repeatContentLabel.SetDynamicResource(VisualElement.StyleProperty, "FormFieldRowTextBlue");
                repeatContentLabel.FontSize = 15d;
                repeatContentLabel.VerticalOptions = LayoutOptions.Center;
                repeatContentLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("RepeatingSectionSummaryContents", converter: (IValueConverter)FindStaticResource("ControlVisibleValueConverter")));
                textLayout.Children.Add(repeatContentLabel);

                scheduleNameLabel.SetBinding(Label.TextProperty, new Binding("ScheduleLabelText"));
                scheduleNameLabel.LineBreakMode = LineBreakMode.WordWrap;
                scheduleNameLabel.SetDynamicResource(VisualElement.StyleProperty, "FormFieldRowTextBold");
                scheduleNameLabel.FontSize = 15d;
                scheduleNameLabel.VerticalOptions = LayoutOptions.Center;
                scheduleNameLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ScheduleLabelText", converter: (IValueConverter)FindStaticResource("ControlVisibleValueConverter")));
                textLayout.Children.Add(scheduleNameLabel);

                statusTitleLabel.SetBinding(Label.TextProperty, new Binding("HeaderLevel1Contents"));
                statusTitleLabel.LineBreakMode = LineBreakMode.WordWrap;
                statusTitleLabel.SetDynamicResource(VisualElement.StyleProperty, "FormFieldRowText");
                statusTitleLabel.FontSize = 15d;
                statusTitleLabel.VerticalOptions = LayoutOptions.Center;
                textLayout.Children.Add(statusTitleLabel);

                statusDetailLabel.SetBinding(Label.TextProperty, new Binding("HeaderLevel2Contents"));
                statusDetailLabel.LineBreakMode = LineBreakMode.WordWrap;
                statusDetailLabel.SetDynamicResource(VisualElement.StyleProperty, "FormFieldRowText");
                statusDetailLabel.FontSize = 15d;
                statusDetailLabel.VerticalOptions = LayoutOptions.Center;
                statusDetailLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("HeaderLevel2Contents", converter: (IValueConverter)FindStaticResource("ControlVisibleValueConverter")));
                textLayout.Children.Add(statusDetailLabel);

                statusDetailLabel2.SetBinding(Label.TextProperty, new Binding("HeaderLevel3Contents"));
                statusDetailLabel2.LineBreakMode = LineBreakMode.WordWrap;
                statusDetailLabel2.SetDynamicResource(VisualElement.StyleProperty, "FormFieldRowText");
                statusDetailLabel2.FontSize = 15d;
                statusDetailLabel2.VerticalOptions = LayoutOptions.Center;
                statusDetailLabel2.SetBinding(VisualElement.IsVisibleProperty, new Binding("HeaderLevel3Contents", converter: (IValueConverter)FindStaticResource("ControlVisibleValueConverter")));
                textLayout.Children.Add(statusDetailLabel2);
                itemGrid.Children.Add(textLayout);

                Grid.SetColumn(chevronImage, 2);
                chevronImage.Source = ImageSource.FromFile("chevron_grey.png");
                chevronImage.HeightRequest = 20d;
                chevronImage.Margin = new Thickness(10, 0);
                chevronImage.VerticalOptions = LayoutOptions.Center;
                itemGrid.Children.Add(chevronImage);
                itemLayout.Children.Add(itemGrid);

                ruleBoxView.SetValue(VisualElement.BackgroundColorProperty, FindStaticResource("MitaNexGrey"));
                ruleBoxView.HeightRequest = 1d;
                ruleBoxView.HorizontalOptions = LayoutOptions.FillAndExpand;
                itemLayout.Children.Add(ruleBoxView);

                swipeView.Content = itemLayout;
                return swipeView;
            }

            private object FindByName(INameScope templateScope, string name)
            {
                foreach (INameScope scope in new INameScope[] { templateScope, _scope25, _scope10, _scope0 })
                {
                    object element = scope?.FindByName(name);
                    if (element != null)
                    {
                        return element;
                    }
                }
                return null;
            }

            private object FindStaticResource(string key)
            {
                foreach (object parent in parentValues)
                {
                    if (parent is VisualElement element && element.Resources.TryGetValue(key, out object value))
                    {
                        return value;
                    }
                }
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out object appValue))
                {
                    return appValue;
                }
                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }
        }
    }
}
