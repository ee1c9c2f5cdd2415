/*
 * Builds a page that lists data-collector submissions, with the list and an empty-result panel
 * switched on and off as the page's busy and load-complete state changes. The constructor creates
 * its own page model as the binding context, then wires two property watchers through a helper. A
 * code-built row template draws each submission as a swipeable row. The row has a status icon, a
 * properties hotspot, stacked text lines and swipe actions, all bound to commands resolved from
 * this page. Styles and converters come from page resources first, then application resources.
 */
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.ViewModels;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using System.Diagnostics;

namespace MitaNex.Mobile.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class DataCollectorSubmissionListPage : ContentPage
{
    /// <summary>
    /// The binding context is set before InitializeComponent so XAML bindings find the model as
    /// soon as they are created. InitHelper runs last because its handlers use ListViewControl and
    /// EmptySearchResult, which InitializeComponent assigns.
    /// </summary>
    public DataCollectorSubmissionListPage()
    {
		Debug.WriteLine($"[BindingTrace] 正在创建 {GetType().Name}");
        BindingContext = new DataCollectorSubmissionListPageModel();

        InitializeComponent();
		Debug.WriteLine($"[BindingTrace] {GetType().Name} 初始化完成");

        InitHelper();
	}

    private void InitHelper()
    {
		HelperExtender helper = new(this);

		// Items null while busy hides both the list and the empty panel. Items null while idle
		// shows only the empty panel. Items present while busy hides both. Items present while
		// idle shows only the list.
		_ = helper.When(nameof(IsBusy), action: () =>
		{
            ListViewControl.IsVisible = ListViewControl.ItemsSource is not null && IsBusy == false;

            if (ListViewControl.ItemsSource is null)
            {
                if (IsBusy == true)
                    EmptySearchResult.IsVisible = false;
                else
                    EmptySearchResult.IsVisible = true;
            }
            else
            {
                EmptySearchResult.IsVisible = false;
            }

        });

		// Unlike the busy watcher, this one ignores IsBusy and shows the empty panel whenever no
		// items are bound.
		_ = helper.When(nameof(ContentPageHelper.IsPageLoadCompleted), action: () =>
		{
			ListViewControl.IsVisible = ListViewControl.ItemsSource is not null;

			if (ListViewControl.ItemsSource is null)
			{
				EmptySearchResult.IsVisible = true;

				// The running check means repeated load-complete notifications never restart the
				// timer.
				if (!Stopwatch.IsRunning)
				{
					Stopwatch.Start();
				}
			}
			else
			{
				EmptySearchResult.IsVisible = false;
			}
		});
	}

	/// <summary>
	/// Each row's binding change rewrites one page-level panel, so the row whose context changed
	/// last decides whether DeleteSubmissionPanel is shown.
	/// </summary>
	private void SwipeViewBindingContextChanged(object sender, EventArgs e)
	{
		if (sender is SwipeView swipeView)
		{
			if (swipeView.BindingContext is DataCollectorSubmission)
				DeleteSubmissionPanel.IsVisible = false;
			else
				DeleteSubmissionPanel.IsVisible = true;
		}
	}

	private DataTemplate CreateSubmissionItemTemplate()
	{
		// The factory runs once per realised row, so every row gets its own controls and its own
		// BindingContextChanged subscription.
		return new DataTemplate(() =>
		{
			SwipeView swipeView = new() { StyleId = "swipeView" };
			swipeView.BindingContextChanged += SwipeViewBindingContextChanged;

			swipeView.RightItems = new SwipeItems
			{
				CreateSwipeItem(swipeView, "SwipeItemViewGridRed", "Remove", "RemoveCommand"),
				CreateSwipeItem(swipeView, "SwipeItemViewGridGray", "Forward", "ForwardCommand"),
				CreateSwipeItem(swipeView, "SwipeItemViewGridGray", "Email", "EmailCommand"),
				CreateSwipeItem(swipeView, "SwipeItemViewGridGray", "Copy", "CopyCommand")
			};

			StackLayout container = new()
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Spacing = 0
			};
			container.SetValue(VisualElement.BackgroundColorProperty, FindStaticResource("MitaNexGrey"));

			TapGestureRecognizer itemTap = new();
			// The command path resolves on the page itself. The parameter is the row's own data
			// item, which the row inherits from the list.
			itemTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ItemSelectedCommand", source: this));
			itemTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
			container.GestureRecognizers.Add(itemTap);

			Grid rowGrid = new()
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

			Grid statusGrid = new()
			{
				RowDefinitions =
				{
					new RowDefinition(new GridLength(50)),
					new RowDefinition(new GridLength(15))
				}
			};
			Grid.SetColumn(statusGrid, 0);

			Image statusIcon = new()
			{
				Margin = new Thickness(5, 0),
				BackgroundColor = Colors.Transparent,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				HeightRequest = 60
			};
			// If the converter key is missing, the as cast yields null and the icon binds to
			// SyncStatus with no conversion.
			statusIcon.SetBinding(Image.SourceProperty, new Binding("SyncStatus", converter: FindStaticResource("SynchronisationStatusIconConverter") as IValueConverter));
			Grid.SetRowSpan(statusIcon, 2);
			statusGrid.Children.Add(statusIcon);

			// The button is added after the icon and has no row set, so it sits in row 0 over the
			// icon's top 50 units and catches taps there.
			Button propertiesTapHotspot = new()
			{
				StyleId = "PropertiesTapHotspot",
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Colors.Transparent,
				WidthRequest = 60
			};
			propertiesTapHotspot.SetBinding(Button.CommandProperty, new Binding("BindingContext.ViewPropertiesCommand", source: this));
			propertiesTapHotspot.SetBinding(Button.CommandParameterProperty, new Binding("."));
			statusGrid.Children.Add(propertiesTapHotspot);

			rowGrid.Children.Add(statusGrid);

			StackLayout textPanel = new();
			Grid.SetColumn(textPanel, 1);

			// This label's visibility comes from IsCreatedFromInbox, which is why the
			// converter-based visibility binding is turned off for it.
			Label titleLabel = CreateRowLabel("AppTitle", "FormFieldRowTextRed", false);
			titleLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsCreatedFromInbox"));
			textPanel.Children.Add(titleLabel);
			textPanel.Children.Add(CreateRowLabel("RepeatingSectionSummaryContents", "FormFieldRowTextBlue", true));
			textPanel.Children.Add(CreateRowLabel("ScheduleLabelText", "FormFieldRowTextBold", true));
			textPanel.Children.Add(CreateRowLabel("HeaderLevel1Contents", "FormFieldRowText", false));
			textPanel.Children.Add(CreateRowLabel("HeaderLevel2Contents", "FormFieldRowText", true));
			textPanel.Children.Add(CreateRowLabel("HeaderLevel3Contents", "FormFieldRowText", true));

			rowGrid.Children.Add(textPanel);

			Image chevron = new()
			{
				Source = ImageSource.FromFile("chevron_grey.png"),
				HeightRequest = 20,
				Margin = new Thickness(10, 0),
				VerticalOptions = LayoutOptions.Center
			};
			Grid.SetColumn(chevron, 2);
			rowGrid.Children.Add(chevron);

			container.Children.Add(rowGrid);

			BoxView separator = new()
			{
				HeightRequest = 1,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			separator.SetValue(VisualElement.BackgroundColorProperty, FindStaticResource("MitaNexGrey"));
			container.Children.Add(separator);

			swipeView.Content = container;

			return swipeView;
		});
	}

	private SwipeItemView CreateSwipeItem(SwipeView swipeView, string gridStyleKey, string textKey, string commandPath)
	{
		Label label = new();
		// The label text is translated once, when the item is built, with no service provider
		// passed in.
		label.SetValue(Label.TextProperty, ((IMarkupExtension)new TranslateExtension { Text = textKey }).ProvideValue(null));
		label.SetValue(VisualElement.StyleProperty, FindStaticResource("SwipeItemViewLabel"));

		TapGestureRecognizer tap = new();
		tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(commandPath, source: this));
		// Because the source is the SwipeView itself, the command receives the SwipeView rather
		// than its data item. Handlers must read BindingContext from it.
		tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding(".", source: swipeView));
		label.GestureRecognizers.Add(tap);

		Grid grid = new();
		grid.SetValue(VisualElement.StyleProperty, FindStaticResource(gridStyleKey));
		grid.Children.Add(label);

		return new SwipeItemView { Content = grid };
	}

	private Label CreateRowLabel(string path, string styleKey, bool bindVisibility)
	{
		Label label = new()
		{
			LineBreakMode = LineBreakMode.WordWrap,
			FontSize = 15,
			VerticalOptions = LayoutOptions.Center
		};
		label.SetBinding(Label.TextProperty, new Binding(path));
		// A dynamic resource keeps following the style key if the resource is later replaced.
		// Values fetched through FindStaticResource are read only once.
		label.SetDynamicResource(VisualElement.StyleProperty, styleKey);

		if (bindVisibility)
		{
			label.SetBinding(VisualElement.IsVisibleProperty, new Binding(path, converter: FindStaticResource("ControlVisibleValueConverter") as IValueConverter));
		}

		return label;
	}

	/// <summary>
	/// Lookup checks this page's resources first, then the current application's resources. It
	/// returns null when neither holds the key, so callers see a missing style or converter as
	/// null.
	/// </summary>
	private object FindStaticResource(string key)
	{
		if (Resources.TryGetValue(key, out object value))
			return value;

		if (Application.Current is not null && Application.Current.Resources.TryGetValue(key, out value))
			return value;

		return null;
	}
}
