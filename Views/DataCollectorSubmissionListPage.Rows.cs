/*
 * Builds, in code, the row template for the submission list and handles the row events. Each row
 * is a SwipeView with five right-side actions wrapped around a tappable layout of status icon,
 * detail labels and chevron. Commands bind to the page itself, while row content binds to the item
 * the list sets as the row's binding context. When a row gets a new context, its index in the view
 * model's Items is handed to PlaySwipeHintAsync. Resources resolve from the page first, then the
 * application.
 */
using System;
using MitaNex.Mobile.Enums;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Messages;
using MitaNex.Mobile.Models.Domain;
using MitaNex.Mobile.ViewModels;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls.Xaml;
using Syncfusion.Maui.ListView;
using Syncfusion.Maui.Popup;

namespace MitaNex.Mobile.Views;

/// <summary>
/// A page that displays the data collector submission list
/// </summary>
public partial class DataCollectorSubmissionListPage : ContentPage
{
    /// <summary>
    /// UI properties must be set on the main thread, so the visibility change is queued there
    /// whatever thread sent the message.
    /// </summary>
    private void HandleUpdateDataBtnVisibilityMessage(UpdateDataBtnMessage message) =>
        MainThread.BeginInvokeOnMainThread(() => UpdateDataButton.IsVisible = message.CanUpdateData);
            
    /// <summary>
    /// Returns early for a non-SwipeView sender, a cleared context, or an item not in Items. The
    /// casts throw if the page or row context is not of the expected type.
    /// </summary>
    private async void SwipeViewBindingContextChanged(object sender, EventArgs e)
    {
        if (sender is not SwipeView swipeView)
            return;

        if(swipeView.BindingContext is null)
            return;

        // IndexOf gives the first match, so an item present twice always reports its first
        // position.
        var indexPath = ((DataCollectorSubmissionListViewModel)BindingContext).Items
            .IndexOf((DataCollectorSubmissionItem)swipeView.BindingContext);
                    
        if (indexPath == -1)
            return;

        _ = await PlaySwipeHintAsync(swipeView, indexPath);
    }

    /// <summary>
    /// The cast throws if the sender is not a SwipeView. Awaiting CloseAsync returns the row to its
    /// closed state after each swipe.
    /// </summary>
    private async void ListView_OnItemSwiped(object sender, SwipedItemEventArgs e)
    {
        var swipeView = (SwipeView)sender;
        await swipeView.CloseAsync();
    }

    /// <summary>
    /// Builds the template used for each submission row
    /// </summary>
    private DataTemplate CreateSubmissionItemTemplate() => new DataTemplate(CreateSubmissionItemView);

    /// <summary>
    /// Called once for each row the list builds, so every row gets its own controls, handler
    /// subscription and swipe items.
    /// </summary>
    private View CreateSubmissionItemView()
    {
        var swipeView = new SwipeView { StyleId = "swipeView" };
        // This subscription ties the swipe-hint logic to every row this template creates, firing
        // again each time the row's context changes.
        swipeView.BindingContextChanged += SwipeViewBindingContextChanged;

        // The order here is the order the actions appear on the right side: Remove, Delete,
        // Forward, Email, Copy.
        swipeView.RightItems = new SwipeItems
        {
            CreateSwipeItem("SwipeItemViewGridRed", "Remove", "RemoveCommand", swipeView),
            CreateSwipeItem("SwipeItemViewGridRed", "Delete", "DeleteCommand", swipeView),
            CreateSwipeItem("SwipeItemViewGridGray", "Forward", "ForwardCommand", swipeView),
            CreateSwipeItem("SwipeItemViewGridGray", "Email", "EmailCommand", swipeView),
            CreateSwipeItem("SwipeItemViewGridGray", "Copy", "CopyCommand", swipeView)
        };

        var itemLayout = new StackLayout
        {
            VerticalOptions = LayoutOptions.FillAndExpand,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            BackgroundColor = LookupResource("MitaNexGrey") as Color,
            Spacing = 0
        };

        var itemTapGesture = new TapGestureRecognizer();
        // The command comes from the page's own ItemSelectedCommand property, and "." passes the
        // row's item as the parameter.
        itemTapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ItemSelectedCommand", source: this));
        itemTapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
        itemLayout.GestureRecognizers.Add(itemTapGesture);

        // Column 0 is a fixed 60 for status, column 1 takes the remaining width for details, and
        // column 2 sizes to the chevron.
        var rowGrid = new Grid
        {
            Padding = new Thickness(0, 6),
            BackgroundColor = Colors.White,
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(60)),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            },
            RowDefinitions =
            {
                new RowDefinition(GridLength.Star)
            }
        };

        // Rows of 50 and 15 give a 65-high status cell. The icon spans both rows.
        var statusGrid = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(new GridLength(50)),
                new RowDefinition(new GridLength(15))
            }
        };
        Grid.SetColumn(statusGrid, 0);

        var statusIcon = new Image
        {
            Margin = new Thickness(5, 0),
            BackgroundColor = Colors.Transparent,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            HeightRequest = 60
        };
        // LookupResource returns null for a missing key, and the as cast keeps null, so the
        // binding would then run with no converter.
        statusIcon.SetBinding(Image.SourceProperty,
            new Binding("SyncStatus", converter: LookupResource("SynchronisationStatusIconConverter") as IValueConverter));
        Grid.SetRowSpan(statusIcon, 2);
        statusGrid.Children.Add(statusIcon);

        // With no row set, the transparent button sits in row 0 above the icon, so taps there open
        // properties and do not reach the item tap gesture.
        var propertiesTapHotspot = new Button
        {
            StyleId = "PropertiesTapHotspot",
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            BackgroundColor = Colors.Transparent,
            WidthRequest = 60
        };
        // Unlike the item tap, this path goes through the page's BindingContext, so it reaches the
        // view model's command.
        propertiesTapHotspot.SetBinding(Button.CommandProperty, new Binding("BindingContext.ViewPropertiesCommand", source: this));
        propertiesTapHotspot.SetBinding(Button.CommandParameterProperty, new Binding("."));
        statusGrid.Children.Add(propertiesTapHotspot);

        rowGrid.Children.Add(statusGrid);

        var visibleConverter = LookupResource("ControlVisibleValueConverter") as IValueConverter;

        var detailsLayout = new StackLayout();
        Grid.SetColumn(detailsLayout, 1);

        var titleLabel = CreateDetailLabel("AppTitle", "FormFieldRowTextRed");
        // Shown only while the item's IsCreatedFromInbox is true. It binds directly, with no
        // converter.
        titleLabel.SetBinding(IsVisibleProperty, new Binding("IsCreatedFromInbox"));
        detailsLayout.Children.Add(titleLabel);

        var repeatingSectionLabel = CreateDetailLabel("RepeatingSectionSummaryContents", "FormFieldRowTextBlue");
        repeatingSectionLabel.SetBinding(IsVisibleProperty, new Binding("RepeatingSectionSummaryContents", converter: visibleConverter));
        detailsLayout.Children.Add(repeatingSectionLabel);

        var scheduleLabel = CreateDetailLabel("ScheduleLabelText", "FormFieldRowTextBold");
        scheduleLabel.SetBinding(IsVisibleProperty, new Binding("ScheduleLabelText", converter: visibleConverter));
        detailsLayout.Children.Add(scheduleLabel);

        // The level 1 header has no visibility binding, so it is shown on every row.
        detailsLayout.Children.Add(CreateDetailLabel("HeaderLevel1Contents", "FormFieldRowText"));

        var headerLevel2Label = CreateDetailLabel("HeaderLevel2Contents", "FormFieldRowText");
        headerLevel2Label.SetBinding(IsVisibleProperty, new Binding("HeaderLevel2Contents", converter: visibleConverter));
        detailsLayout.Children.Add(headerLevel2Label);

        var headerLevel3Label = CreateDetailLabel("HeaderLevel3Contents", "FormFieldRowText");
        headerLevel3Label.SetBinding(IsVisibleProperty, new Binding("HeaderLevel3Contents", converter: visibleConverter));
        detailsLayout.Children.Add(headerLevel3Label);

        rowGrid.Children.Add(detailsLayout);

        var chevron = new Image
        {
            Source = ImageSource.FromFile("chevron_grey.png"),
            HeightRequest = 20,
            Margin = new Thickness(10, 0),
            VerticalOptions = LayoutOptions.Center
        };
        Grid.SetColumn(chevron, 2);
        rowGrid.Children.Add(chevron);

        itemLayout.Children.Add(rowGrid);

        var separator = new BoxView
        {
            BackgroundColor = LookupResource("MitaNexGrey") as Color,
            HeightRequest = 1,
            HorizontalOptions = LayoutOptions.FillAndExpand
        };
        itemLayout.Children.Add(separator);

        swipeView.Content = itemLayout;
        return swipeView;
    }

    /// <summary>
    /// The command binds to the page property named by commandPath. The parameter binds "." on the
    /// SwipeView itself, so commands receive the SwipeView rather than the item.
    /// </summary>
    private SwipeItemView CreateSwipeItem(string gridStyleKey, string textKey, string commandPath, SwipeView swipeView)
    {
        var grid = new Grid { Style = LookupResource(gridStyleKey) as Style };

        var label = new Label();
        // The text is set once from the translation and does not update if the language later
        // changes.
        label.SetValue(Label.TextProperty, TranslateText(textKey));
        label.Style = LookupResource("SwipeItemViewLabel") as Style;

        var tapGesture = new TapGestureRecognizer();
        tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(commandPath, source: this));
        tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding(".", source: swipeView));
        label.GestureRecognizers.Add(tapGesture);

        grid.Children.Add(label);

        return new SwipeItemView { Content = grid };
    }

    private static Label CreateDetailLabel(string textPath, string styleKey)
    {
        var label = new Label();
        label.SetBinding(Label.TextProperty, new Binding(textPath));
        label.LineBreakMode = LineBreakMode.WordWrap;
        // A dynamic resource reference lets the style follow later changes to that resource key.
        label.SetDynamicResource(VisualElement.StyleProperty, styleKey);
        // A locally set FontSize takes precedence over any font size the style sets.
        label.FontSize = 15;
        label.VerticalOptions = LayoutOptions.Center;
        return label;
    }

    /// <summary>
    /// ProvideValue is called with a null service provider.
    /// </summary>
    private static object TranslateText(string key) =>
        ((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);

    /// <summary>
    /// Page resources take priority over application resources. A key found in neither returns
    /// null, which callers turn into null colors, styles or converters through their as casts.
    /// </summary>
    private object LookupResource(string key)
    {
        if (Resources.TryGetValue(key, out var value))
            return value;

        if (Application.Current is not null && Application.Current.Resources.TryGetValue(key, out value))
            return value;

        return null;
    }
}
