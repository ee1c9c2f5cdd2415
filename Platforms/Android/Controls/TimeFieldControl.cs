/*
 * Shows one time field as a value label laid over a hidden time picker, and tapping the field
 * presets the picker and opens its native dialog. A Time change is checked with IsUpdateAllowed,
 * stored on the TimeField, announced, saved to the draft, and then focus moves to the next
 * control. A Clear link, added only when the field is editable, empties the value after a
 * confirmation. ClearValue empties it without asking.
 */
using MitaNex.Mobile.Controls;
using MitaNex.Mobile.Controls.DataCollector;
using MitaNex.Mobile.CustomEventArgs;
using MitaNex.Mobile.Interfaces;
using MitaNex.Mobile.Models.Domain.Forms;
using MitaNex.Mobile.ViewModels;
using MitaNex.Mobile.Resources.Translations;

namespace MitaNex.Mobile.Droid.Controls;

public class TimeFieldControl : BaseFieldControl, ITimeFieldControl
{
	readonly MitaNexTimePicker _timePicker;
	readonly TimeField _timeField;
	readonly Label _selectedTimeLabel;

	Label? _clearLabel;

	/// <summary>
	/// Set around OnTapped's own preset of the picker, so the Time change that the assignment
	/// raises synchronously is not taken for a user choice; the handler resets it after every Time
	/// change.
	/// </summary>
	bool _ignoreTimeChangedFlag;

	public TimeFieldControl(TimeField timeField,
		DataCollectorSubmissionViewModel viewModel,
		bool readOnly,
		Action<string, string> openToolTipPDFAction) : base(timeField, viewModel, readOnly, openToolTipPDFAction)
	{
		_timeField = timeField;

		_timePicker = new MitaNexTimePicker
		{
			Format = "HH:mm",
			BackgroundColor = Colors.White,
			IsVisible = false
		};

		_timePicker.PropertyChanged += TimePicker_PropertyChanged;

		_selectedTimeLabel = new Label
		{
			Style = Application.Current!.Resources[ValueLabelStyleName] as Style,
			Text = _timeField.TextValueForSummary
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

		grid.Add(CreateFieldLabel(timeField.FieldName, timeField.IsMandatory), 0, 0);
		// Picker and label share the same cell, and the picker stays invisible, so only the label
		// shows.
		grid.Add(_timePicker, 0, 1);
		grid.Add(CreateValueView(_selectedTimeLabel), 0, 1);

		if (!ReadOnly)
		{
			AddClearLabelToGrid(grid);
		}

		ConstructField([grid], CreateFieldTapGestureRecogniser(ReadOnly), timeField);

		if (string.IsNullOrEmpty(timeField.DataCollectorSubmissionField.SubmissionValue))
		{
			timeField.ResetFlags();
		}
	}

	async void TimePicker_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		if (e.PropertyName == nameof(TimePicker.Time))
		{
			if (!_ignoreTimeChangedFlag)
			{
				var selectedTime = (sender as TimePicker)!.Time;

				if (await IsUpdateAllowed(selectedTime))
				{
					// Writes only while the page is open and the time differs; picking 09:30 over
					// a stored 09:30 saves nothing but still moves on below.
					if (IsPageOpen() && (_timeField.Value is null || selectedTime != _timeField.Value.Value))
					{
						_timeField.Value = selectedTime;

						OnFieldValueChanged(new FieldValueChangedEventArgs(_timeField.DataCollectorField.DataCollectorFieldReferenceID, _timeField));

						await ViewModel.PersistDraftSubmission(_timeField);

						_selectedTimeLabel.Text = _timeField.TextValueForSummary;
						_clearLabel!.IsVisible = true;
					}
				}
				else if (!_timeField.HasValue)
				{
					_selectedTimeLabel.Text = string.Empty;
				}

				// Moves on whenever any value is stored, even when the update was refused.
				if (_timeField.HasValue)
				{
					MoveToNextControl();
				}
			}

			_ignoreTimeChangedFlag = false;
		}
	}

	/// <summary>
	/// Needs an editable field, or force, and a stored value. Unlike the Clear link it asks
	/// nothing, skips IsUpdateAllowed and raises no value-changed event; _clearLabel is null on
	/// read-only fields, hence the check.
	/// </summary>
	public override async Task ClearValue(bool forceIfReadonly = false)
	{
		if ((!ReadOnly || forceIfReadonly) && _timeField.HasValue)
		{
			_timeField.ClearValue();
			_selectedTimeLabel.Text = string.Empty;

			await ViewModel.PersistDraftSubmission(_timeField);

			if (_clearLabel != null)
			{
				_clearLabel.IsVisible = false;
			}
		}
	}

	TapGestureRecognizer[] CreateFieldTapGestureRecogniser(bool readOnly)
	{
		if (readOnly)
		{
			return Array.Empty<TapGestureRecognizer>();
		}

		return [new TapGestureRecognizer { Command = new Command(async () => await OnTapped()) }];
	}

	public async Task OnTapped()
	{
		if (await UnfocusAllEntryControls())
		{
			// An empty field opens at InitialPickerTime and a filled one at its stored time, and
			// the preset is skipped when the picker already shows that time.
			var initialTime = _timeField.Value ?? _timeField.InitialPickerTime;

			if (_timePicker.Time != initialTime)
			{
				_ignoreTimeChangedFlag = true;
				_timePicker.Time = initialTime;
				_ignoreTimeChangedFlag = false;
			}

			(_timePicker.Handler as Microsoft.Maui.Handlers.ITimePickerHandler)?.PlatformView?.PerformClick();
		}
	}

	/// <summary>
	/// The transparent BoxView over the Clear label takes its taps. Clearing needs unfocused
	/// entries, then a Yes to the confirmation, then IsUpdateAllowed(null), and each step is
	/// awaited only after the previous one succeeds.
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
			Color = Colors.Transparent
		};

		boxView.GestureRecognizers.Add(new TapGestureRecognizer
		{
			Command = new Command(async () =>
			{
				if (await UnfocusAllEntryControls()
					&& await DisplayAlert(AppResources.Clear, AppResources.ConfirmClearValue, AppResources.Yes, AppResources.No)
					&& await IsUpdateAllowed(null))
				{
					_selectedTimeLabel.Text = string.Empty;
					_timeField.ClearValue();
					_clearLabel.IsVisible = false;

					OnFieldValueChanged(new FieldValueChangedEventArgs(_timeField.DataCollectorField.DataCollectorFieldReferenceID, _timeField));

					await ViewModel.PersistDraftSubmission(_timeField);
				}
			})
		});

		parentGrid.Add(_clearLabel, 1, 0);
		parentGrid.Add(boxView, 1, 0);

		_clearLabel.IsVisible = _selectedTimeLabel.Text != string.Empty;
	}

	/// <summary>
	/// Unhooks the picker so later Time changes cannot reach a disposed control.
	/// </summary>
	public override void Dispose()
	{
		base.Dispose();

		_timePicker.PropertyChanged -= TimePicker_PropertyChanged;
		Children.Clear();
	}
}
