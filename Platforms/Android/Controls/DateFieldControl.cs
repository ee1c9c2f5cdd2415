/*
 * Shows one date form field on Android as a value label on top of a hidden date picker. A tap
 * opens the picker's native dialog, and the chosen date comes back through the picker's
 * PropertyChanged event. From there it is checked by IsUpdateAllowed, written to the DateField,
 * announced through OnFieldValueChanged and saved with PersistDraftSubmission. After that the
 * label and the Clear action are refreshed. _ignoreDateChangedFlag lets OnTapped preload the
 * picker with the stored date without that assignment being taken as a user choice.
 */
using MitaNex.Mobile.Controls;
using MitaNex.Mobile.Controls.DataCollector;
using MitaNex.Mobile.CustomEventArgs;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Interfaces;
using MitaNex.Mobile.Models.Domain.Forms;
using MitaNex.Mobile.ViewModels;
using MitaNex.Mobile.Resources.Translations;
using MitaNex.Mobile.Services;

namespace MitaNex.Mobile.Droid.Controls;

public class DateFieldControl : BaseFieldControl, IDateFieldControl
{
	readonly MitaNexDatePicker _datePicker;
	readonly DateField _dateField;
	readonly Label _selectedDateLabel;

	Label? _clearLabel;

	/// <summary>
	/// Set just before code assigns _datePicker.Date so that the Date change it causes is skipped;
	/// the handler clears it after any Date change.
	/// </summary>
	bool _ignoreDateChangedFlag;

	public DateFieldControl(DateField dateField,
		DataCollectorSubmissionViewModel viewModel,
		bool readOnly,
		Action<string, string> openToolTipPDFAction) : base(dateField, viewModel, readOnly, openToolTipPDFAction)
	{
		_dateField = dateField;

		_datePicker = new MitaNexDatePicker
		{
			Format = "d",
			BackgroundColor = Colors.White,
			IsVisible = false,
		};

		// Limits count from DateTimeHelper.TodayCorrected(): BeforeOffsetInDays 7 sets the
		// earliest date to seven days before that day, and AfterOffsetInDays 30 sets the latest to
		// thirty days after.
		if (dateField?.Validation?.BeforeOffsetInDays is not null)
		{
			_datePicker.MinimumDate = DateTimeHelper.TodayCorrected().AddDays(-dateField!.Validation!.BeforeOffsetInDays!.Value);
		}

		if (dateField?.Validation?.AfterOffsetInDays is not null)
		{
			_datePicker.MaximumDate = DateTimeHelper.TodayCorrected().AddDays(dateField!.Validation!.AfterOffsetInDays!.Value);
		}


		_datePicker.PropertyChanged += DatePicker_PropertyChanged;

		_selectedDateLabel = new Label
		{
			Style = Application.Current!.Resources[ValueLabelStyleName] as Style,
			Text = _dateField.TextValueForSummary
		};

		var grid = new Grid
		{
			ColumnDefinitions = {
				new ColumnDefinition { Width = GridLength.Star },
				new ColumnDefinition { Width = GridLength.Auto }
			},
			RowDefinitions = {
				new RowDefinition { Height = GridLength.Star },
				new RowDefinition { Height = GridLength.Star }
			}
		};

		grid.Add(
			CreateFieldLabel(dateField!.FieldName, dateField!.IsMandatory), 0, 0);

		// The picker and the value view share cell (0,1); the picker is invisible, so the user
		// sees and taps the value view.
		grid.Add(_datePicker, 0, 1);
		grid.Add(CreateValueView(_selectedDateLabel), 0, 1);

		if (!ReadOnly)
		{
			AddClearLabelToGrid(grid);
		}

		ConstructField([grid], CreateFieldTapGestureRecogniser(ReadOnly), dateField!);

		// Checked after ConstructField, so a field with no stored submission value starts with its
		// flags reset.
		if (string.IsNullOrEmpty(dateField!.DataCollectorSubmissionField.SubmissionValue))
		{
			dateField.ResetFlags();
		}
	}

	/// <summary>
	/// A choice is committed only if IsUpdateAllowed agrees, the page is still open and the date
	/// differs from the stored one, so picking the same date again persists nothing.
	/// </summary>
	async void DatePicker_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		if (e.PropertyName == nameof(DatePicker.Date))
		{
			if (!_ignoreDateChangedFlag)
			{
				var selectedDate = (sender as DatePicker)!.Date;

				if (await IsUpdateAllowed(selectedDate))
				{
					if (IsPageOpen() && (_dateField?.Value is null || selectedDate != _dateField.Value!.Value))
					{
						_dateField!.Value = selectedDate;

						OnFieldValueChanged(new FieldValueChangedEventArgs(_dateField.DataCollectorField.DataCollectorFieldReferenceID, _dateField));

						await ViewModel.PersistDraftSubmission(_dateField);

						_selectedDateLabel.Text = _dateField.TextValueForSummary;
						_clearLabel!.IsVisible = true;
					}
				}
				else
				{
					// A refused update keeps an existing value; only a field that has no value
					// gets its label and value emptied.
					if (!_dateField.HasValue)
					{
						_selectedDateLabel.Text = string.Empty;
						_dateField.ClearValue();
					}

				}

				// Any field that ends up with a value, whether new or kept, passes focus on to the
				// next control.
				if (_dateField.HasValue)
				{
					MoveToNextControl();
				}
			}

			// Reset on every Date change, so one programmatic assignment suppresses only the event
			// it causes.
			_ignoreDateChangedFlag = false;
		}
	}

	/// <summary>
	/// Does nothing when read-only unless forced, or when there is no value; unlike the Clear tap,
	/// it raises no FieldValueChanged event.
	/// </summary>
	public override async Task ClearValue(bool forceIfReadonly = false)
	{
		if ((!ReadOnly || forceIfReadonly) && _dateField!.HasValue)
		{
			_dateField!.ClearValue();
			_selectedDateLabel.Text = "";

			await ViewModel.PersistDraftSubmission(_dateField);

			if (_clearLabel != null)
			{
				_clearLabel.IsVisible = false;
			}
		}
	}

	/// <summary>
	/// Read-only fields get an empty array, so tapping them opens no picker.
	/// </summary>
	TapGestureRecognizer[] CreateFieldTapGestureRecogniser(bool readOnly)
	{
		TapGestureRecognizer[] recognisers = Array.Empty<TapGestureRecognizer>();

		if (!readOnly)
		{
			var tapped = new TapGestureRecognizer
			{
				Command = new Command(async () =>
				{
					await OnTapped();
				})
			};

			recognisers = [tapped];
		}

		return recognisers;
	}

	/// <summary>
	/// Goes on only if UnfocusAllEntryControls returns true; the stored date is loaded under the
	/// ignore flag before PerformClick on the native view opens the dialog.
	/// </summary>
	public async Task OnTapped()
	{
		if (await UnfocusAllEntryControls())
		{
			if (_dateField!.HasValue)
			{
				_ignoreDateChangedFlag = true;
				_datePicker.Date = _dateField!.Value!.Value;
			}

			(_datePicker.Handler as Microsoft.Maui.Handlers.IDatePickerHandler)?.PlatformView?.PerformClick();
		}
	}

	/// <summary>
	/// The transparent BoxView lies over the Clear label in cell (1,0) and takes the taps. A clear
	/// needs the user's confirmation and IsUpdateAllowed(null) before the value is emptied,
	/// announced and persisted.
	/// </summary>
	void AddClearLabelToGrid(Grid parentGrid)
	{
		_clearLabel = new Label
		{
			Style = Application.Current!.Resources["FormFieldActionText"] as Style,
			Text = AppResources.Clear
		};

		var boxView = new BoxView
		{
			HorizontalOptions = LayoutOptions.Fill,
			VerticalOptions = LayoutOptions.Fill,
			Color = Colors.Transparent /* Render transparent to make whole space tappable */
		};

		boxView.GestureRecognizers.Add(new TapGestureRecognizer
		{
			Command = new Command(async () =>
			{
				if (await UnfocusAllEntryControls())
				{
					if (await DisplayAlert(AppResources.Clear, AppResources.ConfirmClearValue,
							AppResources.Yes, AppResources.No))
					{
						if (await IsUpdateAllowed(null))
						{ 
							_selectedDateLabel.Text = string.Empty;
							_dateField!.ClearValue();

							OnFieldValueChanged(new FieldValueChangedEventArgs(_dateField.DataCollectorField.DataCollectorFieldReferenceID, _dateField));

							await ViewModel.PersistDraftSubmission(_dateField);
						}
					}
				}
			})
		});

		parentGrid.Add(_clearLabel, 1, 0);
		parentGrid.Add(boxView, 1, 0);

		_clearLabel.IsVisible = _selectedDateLabel.Text != string.Empty;
	}

	/// <summary>
	/// Unsubscribes from the picker so its Date changes stop reaching this control, then removes
	/// the child views.
	/// </summary>
	public override void Dispose()
	{
		base.Dispose();

		_datePicker.PropertyChanged -= DatePicker_PropertyChanged;
		Children.Clear();
	}
}
