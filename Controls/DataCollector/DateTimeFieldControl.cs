/*
 * Builds the editable date-and-time input for one form field of a data collector submission and
 * keeps it in step with that field's stored value. The constructor turns the field's validation
 * offsets into picker limits, lays out label, picker and an optional clear action in a two-column
 * grid, and hands the grid plus a tap gesture to the base ConstructField. A tap unfocuses other
 * entries, moves the sub-pickers into an inner holder, awaits a chosen value, then writes it to
 * the field, raises a change event and persists the draft. Clearing goes through the confirmed
 * clear action or ClearValue; both blank the picker text and the field.
 */
using System;
using System.Threading.Tasks;
using MitaNex.Mobile.Enums;
using MitaNex.Mobile.Models.Database;
using MitaNex.Mobile.Models.Domain.Forms;
using MitaNex.Mobile.ViewModels;
using MitaNex.Mobile.Constants;
using MessagingCenterConstant = MitaNex.Mobile.Constants.MessagingCenter;
using MitaNex.Mobile.Effects;
using MitaNex.Mobile.Resources;
using Xamarin.Forms;
using MitaNex.Mobile.Authentication;

namespace MitaNex.Mobile.Controls.DataCollector
{
    public class DateTimeFieldControl : BaseFieldControl
    {
        #region Fields

        /// <summary>
        /// The form field this control edits; every gesture and ClearValue read and write its value
        /// here, not on the picker.
        /// </summary>
        private DateTimeField _dateTimeField;
        /// <summary>
        /// Created only when the control is editable, so it stays null for read-only fields.
        /// </summary>
        private Label clearLabel;

        #endregion

        #region Properties

        public AsyncDateTimePicker Picker { get; private set; }

        #endregion

        #region Constructors

        public DateTimeFieldControl(DateTimeField dateTimeField, DataCollectorSubmissionViewModel viewModel, bool readOnly, Action<string, string> openToolTipPDFAction) : base(dateTimeField, viewModel, readOnly, openToolTipPDFAction)
        {
            _dateTimeField = dateTimeField;
            DateTime? minDate = null;
            DateTime? maxDate = null;

            // Offsets are day counts relative to today, so with BeforeOffsetInDays 7 and today the
            // 10th, minDate is the 3rd; a missing offset leaves that side unbounded.
            if (dateTimeField?.Validation?.BeforeOffsetInDays != null)
            {
                minDate = DateTime.Today.AddDays(-dateTimeField.Validation.BeforeOffsetInDays.Value);
            }
            if (dateTimeField?.Validation?.AfterOffsetInDays != null)
            {
                maxDate = DateTime.Today.AddDays(dateTimeField.Validation.AfterOffsetInDays.Value);
            }

            // The picker always needs a DateTime, so an empty field starts at the current time,
            // and picker limits are fixed when the control is built.
            Picker = new AsyncDateTimePicker(DateTimeMode.DateAndTime, minDate, maxDate)
            {
                Style = Application.Current.Resources[ValueLabelStyleName] as Style,
                DateTime = dateTimeField.HasValue ? dateTimeField.Value.Value : DateTime.Now
            };
            Picker.Effects.Add(new BorderlessEntryEffect());

            var grid = new Grid();
            // Zero padding and spacing keep this holder from adding space beside the picker; on
            // Android it also holds the sub-pickers.
            var pickerParent = new StackLayout
            {
                Padding = 0,
                Margin = 0,
                Spacing = 0
            };

            grid.Children.Add(
                new StackLayout
                {
                    Children =
                    {
                        CreateFieldLabel(dateTimeField.FieldName, dateTimeField.IsMandatory),
                        new StackLayout
                        {
                            Children =
                            {
                                Picker,
                                pickerParent,
                                _minSizer
                            },
                            Margin = 0,
                            Orientation = StackOrientation.Horizontal
                        }
                    }
                }, 0, 0);

            // Read-only fields get no clear action, leaving column 1 empty.
            if (!ReadOnly)
            {
                AddClearLabelToGrid(grid);
            }

            // Binds the picker's visibility to the IsVisible path of its binding context; the
            // clear label and its tap area follow the picker in turn.
            Picker.SetBinding(IsVisibleProperty, "IsVisible");

            // Column 0 stretches for the label and picker while column 1 sizes to the clear
            // action.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            if (Device.RuntimePlatform == Device.Android)
            {
                // Zero height plus a 15-unit spacer places the Android sub-pickers in the layout
                // without taking visible space.
                pickerParent.HeightRequest = 0;
                pickerParent.Children.Add(new BoxView { HeightRequest = 15 });
                pickerParent.Children.Add(Picker._datePicker);
                pickerParent.Children.Add(Picker._timePicker);
            }
            ConstructField(new[] { grid }, CreateFieldTapGestureRecogniser(ReadOnly, pickerParent), dateTimeField);

            // With no stored submission value, flags are reset after ConstructField so an empty
            // field starts unflagged.
            if (string.IsNullOrEmpty(dateTimeField.DataCollectorSubmissionField.SubmissionValue))
            {
                dateTimeField.ResetFlags();
            }
        }

        #endregion

        #region Methods

        public override async Task ClearValue(bool forceIfReadonly = false)
        {
            // Since | binds tighter than &&, this reads (editable or forced) and the field has a
            // value; an empty field is left alone and nothing is persisted.
            if (!ReadOnly | forceIfReadonly && _dateTimeField.HasValue)
            {
                _dateTimeField.ClearValue();
                Picker.Text = "";
                await ViewModel.PersistDraftSubmission(_dateTimeField);
            }
        }

        #endregion

        #region Private Methods

        private TapGestureRecognizer[] CreateFieldTapGestureRecogniser(bool readOnly, StackLayout pickerParent)
        {
            // Read-only fields get an empty gesture array, so taps do nothing.
            TapGestureRecognizer[] fieldGestures = new TapGestureRecognizer[] { };

            if (!readOnly)
            {
                fieldGestures = new[] {
                        new TapGestureRecognizer{
                            Command = new Command(async ()=>{
                            // dismiss keyboard if already focused for fields using keyboard
                            // set flag to true if any field has focus to prevent attempts to pick a date
                            if (await UnfocusAllEntryControls()){

                                // The picker opens on the stored value, or on the current time
                                // when the field is empty.
                                DateTime initialDateTime = _dateTimeField.HasValue ? _dateTimeField.Value.Value : DateTime.Now;

                                PrepDateTimePickerFocus(pickerParent, Picker, initialDateTime);

                                var dt = await Picker.GetDateTimeValue();
                                // A cancelled pick (null) or a refused update goes to the else
                                // branch instead.
                                if (dt != null && await IsUpdateAllowed(dt.Value))
                                {
                                    // Skips writing when the page has closed or the value is
                                    // unchanged, so no duplicate change event or save happens.
                                    if (IsPageOpen() && (_dateTimeField?.Value != dt.Value))
                                    {
                                        _dateTimeField.Value = new DateTime?(dt.Value);
                                        OnFieldValueChanged(new CustomEventArgs.FieldValueChangedEventArgs(_dateTimeField.DataCollectorField.DataCollectorFieldReferenceID, _dateTimeField));
                                        ViewModel.PersistDraftSubmission(_dateTimeField);
                                    }
                                }
                                else
                                {
                                    //Reset if required since we need to have the start date as we are unable to revert to a null state
                                    Picker.DateTime = initialDateTime;
                                    // The picker still shows initialDateTime, so an empty field
                                    // gets its text blanked and stays cleared.
                                    if (!_dateTimeField.HasValue)
                                    {
                                        Picker.Text = String.Empty;
                                        _dateTimeField.ClearValue();
                                    }
                                }
                            }
                        }) }};
            }
            return fieldGestures;
        }

        private void AddClearLabelToGrid(Grid parentGrid)
        {
            clearLabel = new Label()
            {
                Style = Application.Current.Resources["FormFieldActionText"] as Style,
                Text = AppResources.Clear
            };

            var clear = new BoxView
            {
                Color = Color.Transparent,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };

            // The tap is taken by a transparent box over the label, and the value is cleared only
            // after unfocusing, user confirmation and IsUpdateAllowed all succeed.
            clear.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () =>
                {
                    if (await UnfocusAllEntryControls())
                    {
                        if (await DisplayAlert(AppResources.Clear, AppResources.ConfirmClearValue, AppResources.Yes, AppResources.No))
                        {
                            if (await IsUpdateAllowed())
                            {
                                Picker.Text = String.Empty;
                                _dateTimeField.ClearValue();
                                OnFieldValueChanged(new CustomEventArgs.FieldValueChangedEventArgs(_dateTimeField.DataCollectorField.DataCollectorFieldReferenceID, _dateTimeField));
                                ViewModel.PersistDraftSubmission(_dateTimeField);
                            }
                        }
                    }
                })
            });
            // The box is added after the label in the same cell, so it sits on top and receives
            // the taps.
            parentGrid.Children.Add(clearLabel, 1, 0);
            parentGrid.Children.Add(clear, 1, 0);

            // bind the control's context to the date/time picker instance to get visibility bindiongs to work
            clearLabel.BindingContext = Picker;
            clear.BindingContext = Picker;

            // Default mode with the picker as source makes the clear action show and hide with the
            // picker.
            clearLabel.SetBinding(IsVisibleProperty, "IsVisible", BindingMode.Default);
            clear.SetBinding(IsVisibleProperty, "IsVisible", BindingMode.Default);
        }

        private void PrepDateTimePickerFocus(StackLayout pickerParent, AsyncDateTimePicker picker, DateTime selectedValue)
        {
            // hide the sub pickers
            picker._datePicker.IsVisible = false;
            picker._timePicker.IsVisible = false;

            // move the pickers to the internal picker parent so when the date is updated
            // we continue to see the date while the time is being updated
            pickerParent.Children.Clear();
            // Clearing first removes the Android spacer and any earlier copies, so each tap leaves
            // exactly the two sub-pickers in the holder.
            pickerParent.Children.Add(picker._datePicker);
            pickerParent.Children.Add(picker._timePicker);

            // hack here to set the value of the date and time pickers otherwise we get
            // weird focus issues such as time button clicks opening the date picker
            picker.DateTime = selectedValue;
            // The value is set before focusing so the opened sub-picker starts at selectedValue.
            picker.FocusPicker();
        }
        #endregion
    }
}
