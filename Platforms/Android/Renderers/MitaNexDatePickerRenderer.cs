/*
 * Shows a date as read-only text on Android and opens a native date dialog when the field is
 * tapped or gains focus. The Forms element's Date and Format set the text, and a date chosen in
 * the dialog is written back to both the text and the element. A flag set by the Done button tells
 * the dialog's dismiss handler whether the close was a confirmation (ClosePicker) or a cancel
 * (DismissPicker). Event handlers and any open dialog are released in Dispose.
 */
using Android.Content;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using MitaNex.Mobile.Controls;
using MitaNex.Mobile.Droid.Renderers;
using Android.Text;
using System.ComponentModel;
using System;
using Android.App;

namespace MitaNex.Mobile.Droid.Renderers
{
    public class MitaNexDatePickerRenderer : ViewRenderer<MitaNexDatePicker, EditText>
    {
        /// <summary>
        /// Set only by the Done button and reset on each new dialog, so the dismiss that follows
        /// Done does not also report a cancel.
        /// </summary>
        private bool _doneButtonUsed;
        /// <summary>
        /// The dialog currently built; it is replaced on every open and cleared when a date is set
        /// or the renderer is disposed.
        /// </summary>
        private DatePickerDialog _dialog;

        public MitaNexDatePickerRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<MitaNexDatePicker> e)
        {
            base.OnElementChanged(e);

            SetNativeControl(new EditText(Context));

            if (Control == null || e.NewElement == null)
                return;

            Control.Click += OnPickerClick;
            Control.Text = Element.Date.ToString(Element.Format);
            // With no key listener the text cannot be typed into, so the dialog is the only way to
            // change the date.
            Control.KeyListener = null;
            // Focus as well as click opens the dialog, so tabbing into the field opens it too.
            Control.FocusChange += OnPickerFocusChange;
            Control.Enabled = Element.IsEnabled;
            Control.SetTextColor(Color.Transparent.ToAndroid()); // to prevent cursor showing
            Control.SetBackgroundColor(Color.Transparent.ToAndroid()); // to prevent extra line showing on Android 8
            Control.SetHighlightColor(Color.Transparent.ToAndroid()); // to prevent highlight color when selecting value
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // A Format change re-runs SetDate with the same date, so the shown text is rebuilt in
            // the new format.
            if (e.PropertyName == Xamarin.Forms.DatePicker.DateProperty.PropertyName ||
                e.PropertyName == Xamarin.Forms.DatePicker.FormatProperty.PropertyName)
            {
                SetDate(Element.Date);
            }
        }

        private void OnPickerFocusChange(object sender, FocusChangeEventArgs e)
        {
            if (e.HasFocus)
            {
                ShowDatePicker();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (Control != null)
            {
                Control.Click -= OnPickerClick;
                Control.FocusChange -= OnPickerFocusChange;

                // A dialog still open when the renderer goes away is hidden and disposed before
                // the base dispose.
                if (_dialog != null)
                {
                    _dialog.Hide();
                    _dialog.Dispose();
                    _dialog = null;
                }
            }

            base.Dispose(disposing);
        }

        private void OnPickerClick(object sender, EventArgs e)
        {
            ShowDatePicker();
        }

        /// <summary>
        /// Writes the text first and then the element's Date, so the field and the bound value
        /// agree.
        /// </summary>
        private void SetDate(DateTime date)
        {
            Control.Text = date.ToString(Element.Format);
            Element.Date = date;
        }

        private void ShowDatePicker()
        {
            // Android date dialogs count months from zero, so for example March (3) is passed as
            // 2.
            CreateDatePickerDialog(Element.Date.Year, Element.Date.Month - 1, Element.Date.Day);
            _dialog.Show();
        }

        private void CreateDatePickerDialog(int year, int month, int day)
        {
            _dialog = new DatePickerDialog(Context, (o, e) =>
            {
                SetDate(e.Date);
                ((IElementController)Element).SetValueFromRenderer(VisualElement.IsFocusedProperty, false);
                Control.ClearFocus();
                _dialog = null;
            }, year, month, day);

            // The dialog's limits are milliseconds since 1970-01-01, so each bound is converted as
            // its distance from that moment.
            _dialog.DatePicker.MinDate = (long)(((Xamarin.Forms.DatePicker)Element).MinimumDate - new DateTime(1970, 1, 1)).TotalMilliseconds;
            _dialog.DatePicker.MaxDate = (long)(((Xamarin.Forms.DatePicker)Element).MaximumDate - new DateTime(1970, 1, 1)).TotalMilliseconds;

            _dialog.DismissEvent += _dialog_DismissEvent;
            // Done confirms the date and Back cancels; Android also dismisses the dialog after
            // either button.
            _dialog.SetButton("Done", _dialog_DoneEvent);
            _dialog.SetButton2("Back", _dialog_BackEvent);
            _doneButtonUsed = false;
        }

        /// <summary>
        /// Runs for every close, including after Done, so the flag decides whether the close counts
        /// as a cancel.
        /// </summary>
        private void _dialog_DismissEvent(object sender, System.EventArgs e)
        {
            if (!_doneButtonUsed)
            {
                Element.DismissPicker();
            }
        }
        private void _dialog_BackEvent(object sender, DialogClickEventArgs e)
        {
            Element.DismissPicker();
        }

        /// <summary>
        /// The flag is set before the dialog closes so that the dismiss handler that follows skips
        /// DismissPicker.
        /// </summary>
        private void _dialog_DoneEvent(object sender, DialogClickEventArgs e)
        {
            _doneButtonUsed = true;
            SetDate(_dialog.DatePicker.DateTime);
            Element.ClosePicker();
        }
    }
}
