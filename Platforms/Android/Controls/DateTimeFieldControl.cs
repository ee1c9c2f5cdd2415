/*
 * Shows one date-and-time form field on Android as a value label above two hidden pickers that are
 * chained. A tap opens the native date dialog. The picked date is stored in _selectedDateTime, and
 * the date handler then opens the time dialog. The time handler adds the picked time to that date
 * and commits the result. This goes through IsUpdateAllowed, the DateTimeField value,
 * OnFieldValueChanged and PersistDraftSubmission. Two ignore flags keep programmatic picker
 * assignments from counting as user input, and _timePickerOpen keeps the time dialog from being
 * opened again while one is pending.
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

public class DateTimeFieldControl : BaseFieldControl, IDateTimeFieldControl
{
	readonly MitaNexDatePicker _datePicker;
	readonly MitaNexTimePicker _timePicker;
	readonly DateTimeField _dateTimeField;
	readonly Label _selectedDateTimeLabel;

	Label? _clearLabel;

	/// <summary>
	/// Holds the date part picked in the first dialog until the time dialog supplies the time of
	/// day.
	/// </summary>
	DateTime _selectedDateTime;

	bool _ignoreTimeChangedFlag;
	bool _ignoreDateChangedFlag;

	/// <summary>
	/// Set once the time dialog has been opened from a date change; cleared by the time handler and
	/// by OnTapped.
	/// </summary>
	bool _timePickerOpen;

	public DateTimeFieldControl(DateTimeField dateTimeField,
		DataCollectorSubmissionViewModel viewModel,
		bool readOnly,
		Action<string, string> openToolTipPDFAction) : base(dateTimeField, viewModel, readOnly, openToolTipPDFAction)
	{
		_dateTimeField = dateTimeField;

		_timePicker = new MitaNexTimePicker
		{
			Format = "HH:mm",
			BackgroundColor = Colors.White,
			IsVisible = false
		};

		_timePicker.PropertyChanged += TimePicker_PropertyChanged;

		_datePicker = new MitaNexDatePicker
		{
			Format = "d",
			BackgroundColor = Colors.White,
			IsVisible = false
		};

		_datePicker.PropertyChanged += DatePicker_PropertyChanged;

		// Only the date picker is limited; BeforeOffsetInDays 3 gives a minimum three days before
		// DateTimeHelper.TodayCorrected(), and AfterOffsetInDays 10 gives a maximum ten days after
		// it.
		if (_dateTimeField?.Validation?.BeforeOffsetInDays is not null)
		{
			_datePicker.MinimumDate = DateTimeHelper.TodayCorrected().AddDays(-_dateTimeField!.Validation!.BeforeOffsetInDays!.Value);
		}

		if (_dateTimeField?.Validation?.AfterOffsetInDays is not null)
		{
			_datePicker.MaximumDate = DateTimeHelper.TodayCorrected().AddDays(_dateTimeField!.Validation!.AfterOffsetInDays!.Value);
		}

		_selectedDateTimeLabel = new Label
		{
			Style = Application.Current!.Resources[ValueLabelStyleName] as Style,
			Text = _dateTimeField.TextValueForSummary
		};

		var grid = new Grid
		{
			ColumnDefinitions =
			{
				new ColumnDefinition { Width = GridLength.Star },
				new ColumnDefinition {Width = GridLength.Auto}
			},
			RowDefinitions =
			{
				new RowDefinition {Height = GridLength.Star },
				new RowDefinition {Height = GridLength.Star}
			}
		};

		grid.Add(
			CreateFieldLabel(dateTimeField!.FieldName, dateTimeField.IsMandatory), 0, 0);
		grid.Add(CreateValueView(_selectedDateTimeLabel), 0, 1);

		// Both pickers share cell (0,1) with the value view and stay invisible, so only their
		// dialogs are seen.
		grid.Add(_datePicker, 0, 1);
		grid.Add(_timePicker, 0, 1);

		if (!ReadOnly)
		{
			AddClearLabelToGrid(grid);
		}

		ConstructField([grid], CreateFieldTapGestureRecogniser(ReadOnly), dateTimeField!);

		// Checked after ConstructField, so a field with no stored submission value starts with its
		// flags reset.
		if (string.IsNullOrEmpty(dateTimeField!.DataCollectorSubmissionField.SubmissionValue))
		{
			dateTimeField.ResetFlags();
		}
	}

	/// <summary>
	/// Commits nothing itself: it keeps the date and then presets the time picker before opening
	/// it. An existing value's time is used, or the current corrected time for an empty field, and
	/// that preset is made under the time ignore flag.
	/// </summary>
	void DatePicker_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		if (e.PropertyName == nameof(DatePicker.Date))
		{
			if (!_ignoreDateChangedFlag)
			{
				_selectedDateTime = (sender as DatePicker)!.Date;

				if (_dateTimeField.HasValue)
				{
					if (_timePicker.Time != _dateTimeField.Value!.Value.TimeOfDay)
					{
						_ignoreTimeChangedFlag = true;
						_timePicker.Time = _dateTimeField.Value!.Value.TimeOfDay;
					}
				}
				else
				{
					_ignoreTimeChangedFlag = true;
					_timePicker.Time = DateTimeHelper.NowWithDateCorrected().TimeOfDay;
				}

				// Keeps a second Date change from opening the time dialog again before a time has
				// been handled.
				if (!_timePickerOpen)
				{
					(_timePicker.Handler as Microsoft.Maui.Handlers.ITimePickerHandler)?.PlatformView?.PerformClick();
					_timePickerOpen = true;
				}
			}

			_ignoreDateChangedFlag = false;
		}
	}

	/// <summary>
	/// Combines the parts: midnight of the picked day plus a picked 14:30 gives 14:30 on that day.
	/// That value is stored only if IsUpdateAllowed agrees, the page is open and it differs from
	/// the current value.
	/// </summary>
	async void TimePicker_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		if (e.PropertyName == nameof(TimePicker.Time))
		{
			if (!_ignoreTimeChangedFlag)
			{
				var selectedTime = (sender as TimePicker)!.Time;

				var selectedDateTime = _selectedDateTime.Add(selectedTime);

				if (await IsUpdateAllowed(selectedDateTime))
				{
					if (IsPageOpen() && (_dateTimeField?.Value is null || selectedDateTime != _dateTimeField.Value!.Value))
					{
						_dateTimeField!.Value = selectedDateTime;

						OnFieldValueChanged(new FieldValueChangedEventArgs(_dateTimeField.DataCollectorField.DataCollectorFieldReferenceID, _dateTimeField));

						await ViewModel.PersistDraftSubmission(_dateTimeField);

						_selectedDateTimeLabel.Text = _dateTimeField.TextValue;
						_clearLabel!.IsVisible = true;
					}
				}
				else
				{
					// A refused update keeps an existing value; only a field without a value has
					// its label and value emptied.
					if (!_dateTimeField.HasValue)
					{
						_selectedDateTimeLabel.Text = string.Empty;
						_dateTimeField.ClearValue();
					}
				}

				// Any field that ends up with a value passes focus on to the next control.
				if (_dateTimeField.HasValue)
				{
					MoveToNextControl();
				}
			}

			// Both resets run on every Time change, so the next date pick can open the time dialog
			// again.
			_ignoreTimeChangedFlag = false;
			_timePickerOpen = false;
		}
	}

	/// <summary>
	/// Does nothing when read-only unless forced, or when there is no value; it persists the
	/// cleared field but raises no FieldValueChanged event.
	/// </summary>
	public override async Task ClearValue(bool forceIfReadonly = false)
	{
		if ((!ReadOnly || forceIfReadonly) && _dateTimeField!.HasValue)
		{
			_dateTimeField!.ClearValue();
			_selectedDateTimeLabel.Text = "";

			await ViewModel.PersistDraftSubmission(_dateTimeField);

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
    /// Returns a completed task and does not call UnfocusAllEntryControls. The picker date is
    /// replaced only when it differs from the stored date, and that replacement is made under the
    /// date ignore flag.
    /// </summary>
    public Task OnTapped()
	{
		_timePickerOpen = false;

		if(_dateTimeField.HasValue)
		{
			if (_datePicker.Date != _dateTimeField.Value!.Value.Date)
			{ 
				_ignoreDateChangedFlag = true;
                _datePicker.Date = _dateTimeField!.Value!.Value;
            }
        }

        (_datePicker.Handler as Microsoft.Maui.Handlers.IDatePickerHandler)?.PlatformView?.PerformClick();

        return Task.FromResult(true);
    }

	/// <summary>
	/// The transparent BoxView lies over the Clear label in cell (1,0) and takes the taps. A clear
	/// needs confirmation and IsUpdateAllowed(null) before the value is emptied, announced and
	/// persisted.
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
							_selectedDateTimeLabel.Text = string.Empty;
							_dateTimeField!.ClearValue();

							OnFieldValueChanged(new FieldValueChangedEventArgs(_dateTimeField.DataCollectorField.DataCollectorFieldReferenceID, _dateTimeField));

							await ViewModel.PersistDraftSubmission(_dateTimeField);
						}
					}
				}
			})
		});

		parentGrid.Add(_clearLabel, 1, 0);
		parentGrid.Add(boxView, 1, 0);

		// Hidden at start when the label shows no value.
		_clearLabel.IsVisible = _selectedDateTimeLabel.Text != string.Empty;
	}

	/// <summary>
	/// Unsubscribes from both pickers so their changes stop reaching this control, then removes the
	/// child views.
	/// </summary>
	public override void Dispose()
	{
		base.Dispose();

		_datePicker.PropertyChanged -= DatePicker_PropertyChanged;
		_timePicker.PropertyChanged -= TimePicker_PropertyChanged;
		Children.Clear();
	}
}
