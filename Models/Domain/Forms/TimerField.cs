/*
 * Models a timer form field whose TimerValue counts as answered only once its completion time is
 * set. Constructors either start a fresh timer or deserialise a stored one, and a configured
 * minimum bounds every duration read or written. Clone gives the new field a fresh timer and
 * stages a completed copy that SetValueFromCloneIfExists applies later. Value changes set IsDirty,
 * and UpdateDataCollectorSubmissionField serialises the value only when the field is dirty.
 */
using MitaNex.Mobile.Interfaces.Fields;
using MitaNex.Mobile.Mapping;
using MitaNex.Mobile.Models.Database;
using MitaNex.Mobile.Resources.Translations;
using MitaNex.Mobile.Timers;
using MitaNex.Mobile.Controls.DataCollector;
using MitaNex.Mobile.ViewModels;

namespace MitaNex.Mobile.Models.Domain.Forms
{
	[Serializable]
	public class TimerField : Field, ITimerField
	{

		#region Constructor

		public TimerField(
			DataCollectorField dataCollectorField,
			string dataCollectorSubmissionReferenceID,
			string sectionInstanceID) : base(dataCollectorField, dataCollectorSubmissionReferenceID, sectionInstanceID)
		{
			// A missing configured duration gives a minimum of 0. It must be set before the timer
			// below is built, since DurationInSeconds reads it.
			_minimumDurationInSeconds = dataCollectorField.TimerDurationInSeconds.HasValue ? (int)dataCollectorField.TimerDurationInSeconds.Value : 0;

			// With no value and no stored duration yet, DurationInSeconds yields the minimum, so a
			// configured 90 gives a 90-second timer.
			_value = new TimerValue
			{
				DurationInSeconds = this.DurationInSeconds,
				TimerID = Guid.NewGuid()
			};
		}

		public TimerField(
			DataCollectorField dataCollectorField,
			DataCollectorSubmissionField dataCollectorSubmissionField) : base(dataCollectorField, dataCollectorSubmissionField)
		{
			_minimumDurationInSeconds = dataCollectorField.TimerDurationInSeconds.HasValue ? (int)dataCollectorField.TimerDurationInSeconds.Value : 0;

			// if the field has a value already, instantiate to it otherwise use a fresh one.
			_value = TimerValueHelper.DeserialiseTimerValue(dataCollectorSubmissionField.SubmissionValue);

			if(_value == null)
			{
				_value = new TimerValue
				{
					DurationInSeconds = this.DurationInSeconds,
					TimerID = Guid.NewGuid()
				};
			}
		}

		public TimerField(
			TimerField field) : base(field)
		{
			this._minimumDurationInSeconds = field._minimumDurationInSeconds;
			this._durationInSeconds = field._durationInSeconds;
			this._value = field._value == null ? null : new TimerValue(field._value);
			this._clonedValue = field._clonedValue == null ? null : new TimerValue(field._clonedValue);
		}

		#endregion

		#region Overridden Methods

		#region Clone

		public override Field Clone(string sectionInstanceID, bool copyValue)
		{
			// The new field gets a fresh timer. Only a completed timer is staged in _clonedValue,
			// with a new TimerID, while a running or unstarted one stages null.
			var clonedField = new TimerField(
				this.DataCollectorField,
				this.DataCollectorSubmissionField.DataCollectorSubmissionLocalReferenceID,
				sectionInstanceID);

			// copy value as well
			if (this.DataCollectorField.IsCopyable && copyValue)
				clonedField._clonedValue = this._value?.TimerCompleted.HasValue == true ? new TimerValue
				{
					DurationInSeconds = this._value.DurationInSeconds,
					Latitude = this._value.Latitude,
					Longitude = this._value.Longitude,
					SecondsPaused = this._value.SecondsPaused,
					TimerCompleted = this._value.TimerCompleted,
					TimerStarted = this._value.TimerStarted,
					TimerStartedSinceUptimeInMS = this._value.TimerStartedSinceUptimeInMS,
					TimerID = Guid.NewGuid()
				} : null;

			return clonedField;
		}

		public override bool SetValueFromCloneIfExists()
		{
			// The staged value applies only while no completed timer exists, and it is then
			// dropped so it cannot apply twice.
			if (this.HasValue == false && _clonedValue != null)
			{
				this.Value = this._clonedValue;
				this._clonedValue = null;

				return true;
			}

			return false;
		}
		#endregion


		#region Value Properties

		[field: NonSerialized]
		public event EventHandler DurationUpdated;


		public int DurationInSeconds
		{
			get
			{
				// A stored 0 means no explicit duration, so the current value's duration is read
				// instead.
				if (_durationInSeconds == 0)
				{
					_durationInSeconds = Value != null ? Value.DurationInSeconds : 0;
				}

				//ensure that our returned value is not less than the minimum, which can happen due to the way we form our historical data
				if (_durationInSeconds > _minimumDurationInSeconds)
				{
					return _durationInSeconds;
				}
				else
				{
					return _minimumDurationInSeconds;
				}
			}
			set
			{
				// With a minimum of 60 and a duration of 90, setting 30 clamps to 60, which is
				// lower, so only the duration changes. Setting 120 stores 120 before ClearValue
				// runs, so the new timer is 120 seconds and any progress is lost.
				int adjustedValue = value;

				// if we are trying to set below the minimum - adjust it to be the minimum.
				if (value < _minimumDurationInSeconds) adjustedValue = _minimumDurationInSeconds;

				if (this.DurationInSeconds != adjustedValue)
				{
					// if we are trying to set a new value that is higher than the existing duration in secs, we will blow away the current timer value.
					if (this.DurationInSeconds < adjustedValue)
					{
						this._durationInSeconds = adjustedValue;
						this.ClearValue();
					}
					else
					{
						this._durationInSeconds = adjustedValue;
					}


					// Listeners hear of the new duration only while the timer has not completed.
					if (!this.HasValue)
					{
						DurationUpdated?.Invoke(this, new EventArgs()); 
					}
				}
			}
		}

		public override string TextValue
		{
			get
			{
				return TimerValueHelper.GenerateRemainingSecondsLabelText(Value);
			}
		}

		public override string TextValueForEmail { get => ""; }

		public override string TextValueForSummary
		{
			get
			{
				//should not show any value if not completed - we do not know what we would actually put down.
				if (this.HasValue == false) return string.Empty; 

				return AppResources.Completed;
			}
		}


		#endregion

		public TimerValue Value
		{
			get { return this._value; }
			set
			{
				// A differing value marks the field dirty, so the next
				// UpdateDataCollectorSubmissionField serialises it.
				if (this._value != value)
				{
					this._value = value;
					
					this.IsDirty = true;
				}
			}
		}

		#endregion

		#region Submission Methods

		public override void UpdateDataCollectorSubmissionField()
		{
			// Clean fields keep their stored value, but the section instance ID is synced on every
			// call.
			if (this.IsDirty)
				this.DataCollectorSubmissionField.SubmissionValue = this.NewSubmissionValue();

			this.DataCollectorSubmissionField.SectionInstanceID = this.SectionInstanceID.HasValue ? this.SectionInstanceID.Value.ToString() : (string)null;
		}

		public override string NewSubmissionValue()
		{
			string submissionValue = null;

			// With no value, a fresh timer of the current duration is serialised instead, so the
			// duration is still recorded.
			if (this.Value != null)
			{
				submissionValue = TimerValueHelper.SerialiseTimerValue(this.Value);
			}
			else 
			{
				submissionValue = TimerValueHelper.SerialiseTimerValue(new TimerValue 
				{ 
					DurationInSeconds = this.DurationInSeconds,
					TimerID = Guid.NewGuid()
				});
			}

			return submissionValue;
		}

		#endregion

		#region Value Methods

		public override bool HasValue
		{
			get
			{
				if (_value != null)
				{
					// A started but unfinished timer does not count as a value.
					return _value.TimerCompleted.HasValue;
				}
				return false;
			}
		}

		public override void ClearValue()
		{
			// Clearing replaces the timer rather than nulling it, so Value stays non-null after
			// clearing.
			Value = new TimerValue
			{
				DurationInSeconds = this.DurationInSeconds,
				TimerID = Guid.NewGuid()
			};
		}

		public override void SetValue(object value)
		{
			// Any object that is not a TimerValue clears Value to null.
			this.Value = value as TimerValue;
		}

		#endregion


		#region Control

		public override Task<BaseFieldControl> CreateControl(DataCollectorSubmissionViewModel viewModel, bool readOnly, Action<string, string> openToolTipPDFAction)
        {
			return Task.FromResult<BaseFieldControl>(new TimerFieldControl(this, viewModel, readOnly, openToolTipPDFAction));
		}

        #endregion

        #region Branching

        public override void SetValueFromField(Field field)
        {
            // Only an exact TimerField matches. Its TimerValue instance is assigned as is, so both
            // fields then share it.
            if (field.GetType() == typeof(TimerField))
            {
                this.Value = ((TimerField)field).Value;
            }
        }

        #endregion

        #region Deep Clone

        public override Field DeepClone()
        {
            return new TimerField(this);
        }

        #endregion


        #region private fields

        private int _minimumDurationInSeconds;
		private int _durationInSeconds;

		private TimerValue _clonedValue { get; set; }

		private TimerValue _value { get; set; }

		#endregion
	}
}
