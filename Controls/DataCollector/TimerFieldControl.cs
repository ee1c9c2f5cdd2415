/*
 * Shows a countdown timer field with remaining time, a tap action label and a reset link, and
 * drives start, pause, resume, restart, reset and completion from taps. The field's TimerValue
 * holds start time, system uptime at start, duration and paused seconds; a one-second dispatcher
 * timer refreshes the labels and completes the timer when TimerValueHelper reports zero seconds
 * left. Starting also registers the value with TimerFieldTimer.Current, and ConnectExistingTimer
 * reattaches a timer already running in the stored value. Pause state lives only in this control
 * until resume adds the paused span to the stored value.
 */
using MitaNex.Mobile.CustomEventArgs;
using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Interfaces;
using MitaNex.Mobile.Models.Domain.Forms;
using MitaNex.Mobile.Resources.Translations;
using MitaNex.Mobile.Timers;
using MitaNex.Mobile.ViewModels;

namespace MitaNex.Mobile.Controls.DataCollector;

public class TimerFieldControl : BaseFieldControl
{
    #region Fields

    private readonly TimerField _timerField;
    private readonly Label _remainingLabel;
    private readonly Label _actionLabel;
    private readonly Label _resetLabel;
    private IDispatcherTimer _tickTimer;
    /// <summary>
    /// Null when not paused; IsPaused also requires IsRunning, so a leftover value after completion
    /// does not count as paused.
    /// </summary>
    private DateTime? _pausedAt;

    #endregion

    #region Construction

    public TimerFieldControl(TimerField timerField, DataCollectorSubmissionViewModel viewModel, bool readOnly, Action<string, string> openToolTipPDFAction)
        : base(timerField, viewModel, readOnly, openToolTipPDFAction)
    {
        _timerField = timerField;

        _remainingLabel = new Label
        {
            Style = Application.Current.Resources[ValueLabelStyleName] as Style
        };

        _actionLabel = new Label
        {
            Style = Application.Current.Resources["FormFieldActionText"] as Style,
            IsVisible = !ReadOnly
        };

        _resetLabel = new Label
        {
            Text = AppResources.TapToReset,
            Style = Application.Current.Resources["FormFieldActionText"] as Style,
            IsVisible = false
        };

        _resetLabel.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(async () => await OnResetTapped()) });

        var grid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition { Width = GridLength.Star },
                new ColumnDefinition { Width = GridLength.Auto }
            },
            RowDefinitions =
            {
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Auto }
            }
        };

        grid.Add(CreateFieldLabel(timerField.FieldName, timerField.IsMandatory), 0, 0);
        grid.Add(CreateValueView(_remainingLabel), 0, 1);
        grid.Add(_actionLabel, 1, 0);
        grid.Add(_resetLabel, 1, 1);

        var recognisers = !ReadOnly
            ? new[] { new TapGestureRecognizer { Command = new Command(async () => await OnTapped()) } }
            : Array.Empty<TapGestureRecognizer>();

        ConstructField(new View[] { grid }, recognisers, timerField);

        _timerField.DurationUpdated += TimerField_DurationUpdated;
        RefreshLabels();
    }

    #endregion

    #region Properties

    /// <summary>
    /// Running means a start time is set and no completion time is.
    /// </summary>
    public bool IsRunning => _timerField.Value?.TimerStarted.HasValue == true && !_timerField.Value.TimerCompleted.HasValue;

    private bool IsPaused => IsRunning && _pausedAt.HasValue;

    #endregion

    #region Tapping

    public async Task OnTapped()
    {
        if (IsBusy || ReadOnly || !await UnfocusAllEntryControls())
        {
            return;
        }

        IsBusy = true;

        try
        {
            // Branch order matters: a field with a value offers a restart, then a paused timer
            // resumes, a running one pauses, and anything else starts.
            if (_timerField.HasValue)
            {
                if (await DisplayAlert(AppResources.Alert, AppResources.AreYouSure_RestartTimer, AppResources.Yes, AppResources.No)
                    && await IsUpdateAllowed(false))
                {
                    await ResetTimer();
                    await StartTimer();
                }
            }
            else if (IsPaused)
            {
                await ResumeTimer();
            }
            else if (IsRunning)
            {
                PauseTimer();
            }
            else
            {
                await StartTimer();
            }
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async Task OnResetTapped()
    {
        if (IsBusy || ReadOnly)
        {
            return;
        }

        IsBusy = true;

        try
        {
            if (await DisplayAlert(AppResources.Alert, AppResources.AreYouSure_ResetTimer, AppResources.Yes, AppResources.No))
            {
                await ResetTimer();
            }
        }
        finally
        {
            IsBusy = false;
        }
    }

    #endregion

    #region Timer

    private async Task StartTimer()
    {
        // An existing value and its TimerID are reused when one is held; otherwise a new TimerID
        // is made.
        var value = _timerField.Value ?? new TimerValue { TimerID = Guid.NewGuid() };

        value.DurationInSeconds = _timerField.DurationInSeconds;
        value.TimerStarted = DateTimeHelper.NowCorrected();
        // The ?. leaves the uptime null when no uptime service is registered.
        value.TimerStartedSinceUptimeInMS = DependencyService.Get<ISystemUptimeService>()?.GetSystemUptime();
        value.TimerCompleted = null;
        value.SecondsPaused = 0;

        _timerField.Value = value;
        _timerField.IsDirty = true;
        _pausedAt = null;

        LocalDiagnostics.LogEvent($"Timer started: {_timerField.FieldName} {value.TimerID}");

        TimerFieldTimer.Current.StartTimer(value);
        await ViewModel.PersistDraftSubmission(_timerField);

        StartTicking();
        RefreshLabels();
    }

    private void PauseTimer()
    {
        _pausedAt = DateTimeHelper.NowCorrected();
        StopTicking();
        RefreshLabels();
    }

    private async Task ResumeTimer()
    {
        // The paused span is truncated to whole seconds; e.g. paused at 10:00:00 and resumed at
        // 10:00:07.8 adds 7.
        _timerField.Value.SecondsPaused += (int)(DateTimeHelper.NowCorrected() - _pausedAt.Value).TotalSeconds;
        _timerField.IsDirty = true;
        _pausedAt = null;

        await ViewModel.PersistDraftSubmission(_timerField);

        StartTicking();
        RefreshLabels();
    }

    private async Task ResetTimer()
    {
        // HasValue is read before clearing so the change event fires only when a value actually
        // went away.
        var hadValue = _timerField.HasValue;

        StopTicking();
        _pausedAt = null;
        _timerField.ClearValue();

        if (hadValue)
        {
            OnFieldValueChanged(new FieldValueChangedEventArgs(_timerField.DataCollectorField.DataCollectorFieldReferenceID, _timerField));
        }

        await ViewModel.PersistDraftSubmission(_timerField);
        RefreshLabels();
    }

    private async Task CompleteTimer()
    {
        StopTicking();

        var value = _timerField.Value;
        // Location comes from the background timer's record for this TimerID when it has one, else
        // the control's last known location; with neither, the coordinates stay as they were.
        var location = TimerFieldTimer.Current.TryGetLocationForTimer(value.TimerID) ?? LastKnownLocation;

        value.TimerCompleted = DateTimeHelper.NowCorrected();

        if (location != null)
        {
            value.Latitude = LocationHelper.ConvertLatLongDouble(location.Latitude);
            value.Longitude = LocationHelper.ConvertLatLongDouble(location.Longitude);
        }

        _timerField.IsDirty = true;
        RefreshLabels();

        LocalDiagnostics.LogEvent($"Timer completed: {_timerField.FieldName} {value.TimerID}");

        OnFieldValueChanged(new FieldValueChangedEventArgs(_timerField.DataCollectorField.DataCollectorFieldReferenceID, _timerField));
        await ViewModel.PersistDraftSubmission(_timerField);

        MoveToNextControl();
    }

    /// <summary>
    /// For a timer already running in the stored value, re-registers it with its remaining seconds
    /// and then either completes at once when none remain or resumes ticking. Completion is posted
    /// to the main thread.
    /// </summary>
    public void ConnectExistingTimer()
    {
        if (!IsRunning)
        {
            return;
        }

        var remainingSeconds = TimerValueHelper.CalculateRemainingSeconds(_timerField.Value);
        TimerFieldTimer.Current.StartTimer(_timerField.Value.TimerID, remainingSeconds);

        if (remainingSeconds == 0)
        {
            MainThread.BeginInvokeOnMainThread(async () => await CompleteTimer());
        }
        else
        {
            StartTicking();
        }
    }

    /// <summary>
    /// Does nothing when no tick timer exists, so it can be called more than once.
    /// </summary>
    public void StopTicking()
    {
        if (_tickTimer != null)
        {
            _tickTimer.Stop();
            _tickTimer.Tick -= TickTimer_Tick;
            _tickTimer = null;
        }
    }

    private void StartTicking()
    {
        // Stopping first keeps only one tick timer and one handler attached.
        StopTicking();

        _tickTimer = Dispatcher.CreateTimer();
        _tickTimer.Interval = TimeSpan.FromSeconds(1);
        _tickTimer.Tick += TickTimer_Tick;
        _tickTimer.Start();
    }

    /// <summary>
    /// async void as an event handler, so errors are caught and logged here.
    /// </summary>
    private async void TickTimer_Tick(object sender, EventArgs e)
    {
        try
        {
            // Ticking stops once the value is no longer running, e.g. after a reset or clear.
            if (!IsRunning)
            {
                StopTicking();
                return;
            }

            RefreshLabels();

            // Completion is checked on each tick after the labels refresh; e.g. a 60-second timer
            // completes on the first tick where the helper returns 0.
            if (TimerValueHelper.CalculateRemainingSeconds(_timerField.Value) == 0)
            {
                await CompleteTimer();
            }
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
        }
    }

    private void TimerField_DurationUpdated(object sender, EventArgs e)
    {
        RefreshLabels();
    }

    private void RefreshLabels()
    {
        if (IsPaused)
        {
            _remainingLabel.Text = AppResources.Paused;
            _actionLabel.Text = AppResources.Resume;
        }
        else
        {
            // With no value the label shows the full configured duration through a temporary
            // TimerValue.
            _remainingLabel.Text = _timerField.Value != null
                ? TimerValueHelper.GenerateRemainingSecondsLabelText(_timerField.Value)
                : TimerValueHelper.GenerateRemainingSecondsLabelText(new TimerValue { DurationInSeconds = _timerField.DurationInSeconds });
            // Action text is restart when the field has a value, pause while running, otherwise
            // start.
            _actionLabel.Text = _timerField.HasValue
                ? AppResources.TapToRestart
                : IsRunning ? AppResources.TapToPause : AppResources.TapToStart;
        }

        // Reset is offered only while running and editable.
        _resetLabel.IsVisible = !ReadOnly && IsRunning;
    }

    #endregion

    public override async Task ClearValue(bool forceIfReadonly = false)
    {
        // Also clears a running timer that has no value yet, stopping its ticking; no change event
        // is raised.
        if ((!ReadOnly || forceIfReadonly) && (_timerField.HasValue || IsRunning))
        {
            StopTicking();
            _pausedAt = null;
            _timerField.ClearValue();
            await ViewModel.PersistDraftSubmission(_timerField);
            RefreshLabels();
        }
    }

    public override void Dispose()
    {
        base.Dispose();
        StopTicking();
        // Unsubscribes from DurationUpdated so the field no longer calls into this disposed
        // control.
        _timerField.DurationUpdated -= TimerField_DurationUpdated;
        Children.Clear();
    }
}
