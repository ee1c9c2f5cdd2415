/*
 * Models a video capture form field whose value is a DataCollectorMedia describing one file. The
 * stored-submission constructor loads the first media record as the value and keeps the whole
 * record list. UpdateDataCollectorSubmissionField reconciles that list with the current value by
 * flagging stale records deleted and adding a new one. Cloning and branching both copy the stored
 * file under a new GUID filename and build a new media value: Clone stages it in _clonedValue for
 * SetValueFromCloneIfExists, while SetValueFromField applies it at once. The submission text value
 * stays null, and media travel as separate records.
 */
using MitaNex.Mobile.Controls.DataCollector;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Interfaces;
using MitaNex.Mobile.Interfaces.Fields;
using MitaNex.Mobile.Mapping;
using MitaNex.Mobile.Models.Database;
using MitaNex.Mobile.Models.Database.Base;
using MitaNex.Mobile.Resources.Translations;
using MitaNex.Mobile.ViewModels;
using Microsoft.Maui.Controls;

namespace MitaNex.Mobile.Models.Domain.Forms
{
	[Serializable]
	public class VideoField : Field, IMediaField
	{
		#region Constructor

		public VideoField(
			DataCollectorField dataCollectorField,
			DataCollectorFieldValidationBase validation,
			string dataCollectorSubmissionReferenceID,
			string sectionInstanceID) : base(dataCollectorField, dataCollectorSubmissionReferenceID, sectionInstanceID)
		{
			this.DataCollectorSubmissionMedia = new List<DataCollectorSubmissionMedia>();
			// A validation object of another type becomes null through the as cast.
			this.Validation = validation as DataCollectorFieldVideoValidation;
			this._value = null;
		}

		public VideoField(
			DataCollectorField dataCollectorField,
			DataCollectorFieldValidationBase validation,
			DataCollectorSubmissionField dataCollectorSubmissionField,
			List<DataCollectorSubmissionMedia> media) : base(dataCollectorField, dataCollectorSubmissionField)
		{
			this.Validation = validation as DataCollectorFieldVideoValidation;
			this.DataCollectorSubmissionMedia = new List<DataCollectorSubmissionMedia>();

			// Null or empty media leaves the value null and the record list empty. Otherwise only
			// the first record becomes the value.
			if (media != null && media.Any())
			{
				this._value = media.First().ToDomain();
				this.DataCollectorSubmissionMedia = media;
			}
		}


		public VideoField(
			VideoField field) : base(field)
		{
			this._value = field._value == null ? null : new DataCollectorMedia(field._value);
			this._clonedValue = field._clonedValue == null ? null : new DataCollectorMedia(field._clonedValue);

			// Validation is rebuilt from its three properties, so the copy does not share the
			// source's object.
			this.Validation = field.Validation != null ? new DataCollectorFieldVideoValidation
			{
				MaxLength = field.Validation.MaxLength,
				UniqueKey = field.Validation.UniqueKey,
				DataCollectorFieldReferenceID = field.Validation.DataCollectorFieldReferenceID
			} : null;
		}

		#endregion

		#region Overridden Methods

		#region Cloning

		public override Field Clone(string sectionInstanceID, bool copyValue)
		{
			// The new field starts without a value. Any copy is only staged here and applied later
			// by SetValueFromCloneIfExists.
			var clonedField = new VideoField(
				this.DataCollectorField,
				this.Validation,
				this.DataCollectorSubmissionField.DataCollectorSubmissionLocalReferenceID,
				sectionInstanceID);

			//copy media file as well
			if (this.DataCollectorField.IsCopyable && this.HasValue && copyValue)
			{
				// One new GUID names both the copied file and the new UniqueKey, so the file and
				// the key stay paired.
				var newFileId = Guid.NewGuid();

				// A downloaded value has a URL but no Filename, so nothing is copied and the
				// staged value has a null Filename.
				string clonedFilename = !string.IsNullOrEmpty(this._value.Filename) ? newFileId.ToString() + "." + this._value.Suffix : null;

				if (!string.IsNullOrEmpty(clonedFilename))
				{
					//copy the file
					DependencyService.Get<IStorageService>().CopyMedia(
						ApplicationVariable.CurrentUserName,
						SubmissionReferenceId,
						this._value.Filename,
						this.SubmissionReferenceId,
						clonedFilename);
				}

				// The key keeps everything up to and including the first underscore and appends
				// the new GUID. For example, "ab_12" becomes "ab_" plus the GUID, and a key
				// without an underscore becomes just the GUID.
				clonedField._clonedValue = new DataCollectorMedia
				{
                    CreatedTimeStamp = this._value.CreatedTimeStamp,
					Filename = clonedFilename,
					Latitude = this._value.Latitude,
					Longitude = this._value.Longitude,
					UniqueKey = this._value.UniqueKey.Substring(0, this._value.UniqueKey.IndexOf("_") + 1) + newFileId.ToString()
				};
			}

			return clonedField;
		}

		public override bool SetValueFromCloneIfExists()
		{
			// Applies the staged copy only when the field has no value, then drops it so it is
			// applied once.
			if (this.HasValue == false && this._clonedValue != null)
			{
				this.Value = this._clonedValue;
				this._clonedValue = null;

				return true;
			}

			return false;
		}
		
		#endregion

		#region Value property

		public override string TextValue
		{
			get
			{
				if (this._value != null)
				{
					// The time uses a 12-hour clock with seconds and an AM/PM designator, such as
					// 3:05:09 PM.
					return $"Video captured {this._value.CreatedTimeStamp.ToLongDate()} at {this._value.CreatedTimeStamp.ToString("h:mm:ss tt")}";
				}

				return string.Empty;
			}
		}

		public override string TextValueForSummary
		{
			get
			{
				if (this._value != null)
				{
					return AppResources.Captured;
				}

				return string.Empty;
			}
		}
        #endregion

        private DataCollectorMedia _clonedValue { get; set; }

		private DataCollectorMedia _value { get; set; }

		public DataCollectorMedia Value
        {
			get { return _value; }
            set
            {
				if (this._value != value)
				{
					this._value = value;
					this.IsDirty = true;
					// Besides marking the field dirty for the next submission update, this raises
					// a property change for Value.
					this.OnPropertyChanged(nameof(Value));
				}
			}
        }

		public DataCollectorFieldVideoValidation Validation { get; set; }

		public string SubmissionReferenceId
        {
			get
			{
				return this.DataCollectorSubmissionField?.DataCollectorSubmissionLocalReferenceID;
			}
		}
		#endregion

		#region Submission Methods

        public override void UpdateDataCollectorSubmissionField()
        {
            // Every record whose file name differs from the current value's, or every record when
            // there is no value, is flagged deleted. For example, records A and B with value B
            // leave A deleted.
            if (this.DataCollectorSubmissionMedia != null)
            {
                foreach (var media in this.DataCollectorSubmissionMedia.Where(m => this.Value == null || this.Value.Filename != m.FileName))
                {
                    media.IsDeleted = true;
                }
            }

            //update the media array.
            if (this.Value != null)
            {
                if (this.DataCollectorSubmissionMedia == null)
                    this.DataCollectorSubmissionMedia = new List<DataCollectorSubmissionMedia>();

				// A record is added only when none matches the current file name. So value C with
				// records A and B adds C after both A and B were flagged.
				if (this.DataCollectorSubmissionMedia.Where(m => m.FileName == this.Value.Filename).Count() == 0)
				{
					this.DataCollectorSubmissionMedia.Add(this.Value.ToDatabase(this.DataCollectorSubmissionField.DataCollectorSubmissionLocalReferenceID, this.DataCollectorSubmissionField.DataCollectorSubmissionFieldReferenceID));
				}
			}

            this.DataCollectorSubmissionField.SectionInstanceID = this.SectionInstanceID.HasValue ? this.SectionInstanceID.Value.ToString() : (string)null;
        }

		//retained due to abstract def in base class
		public override string NewSubmissionValue()
		{
			return null;
		}

		/// <summary>
		/// Builds a new database media record on each call, or returns null when there is no value.
		/// </summary>
		public DataCollectorSubmissionMedia NewSubmissionMediaValue()
		{
			if (this._value != null)
			{
				return this._value.ToDatabase(this.DataCollectorSubmissionField.DataCollectorSubmissionLocalReferenceID, this.DataCollectorSubmissionField.DataCollectorSubmissionFieldReferenceID);
			}
				
			return null;
		}

		#endregion

		#region Value Methods

		public override bool HasValue
		{ 
			get
			{
				if (this.Value != null)
				{
					// if this resides locally, it will have a filename
					if (!string.IsNullOrEmpty(this.Value.Filename))
						return true;
					// if this is a downloaded file, there will be a URL, but no filename. We have to check the datacollectorsubmissionmedia object for this.
					else
						return !string.IsNullOrEmpty(this.DataCollectorSubmissionMedia?.FirstOrDefault()?.Url);
				}

				return false;
			}
        }

        public override void ClearValue()
        {
			// After clearing, the next UpdateDataCollectorSubmissionField flags every media record
			// deleted.
			this.Value = null;
		}

		public override void SetValue(object value)
		{
			this.Value = value as DataCollectorMedia;
		}

		#endregion

		#region Control

		public override Task<BaseFieldControl> CreateControl(DataCollectorSubmissionViewModel viewModel, bool readOnly, Action<string, string> openToolTipPDFAction)
		{
			return Task.FromResult<BaseFieldControl>(new VideoFieldControl(this, viewModel, readOnly, openToolTipPDFAction));
		}

		#endregion

		#region Branching

		public override void SetValueFromField(Field field)
		{
            // Only an exact VideoField matches. Like Clone, this copies the file under a new GUID
            // name and key, but it applies the result at once instead of staging it.
            if (field.GetType() == typeof(VideoField))
            {
				var branchingValue = ((VideoField)field).Value;

                var newFileId = Guid.NewGuid();

                string clonedFilename = !string.IsNullOrEmpty(branchingValue.Filename) ? newFileId.ToString() + "." + branchingValue.Suffix : null;

                if (!string.IsNullOrEmpty(clonedFilename))
                {
                    //copy the file
                    DependencyService.Get<IStorageService>().CopyMedia(
                        ApplicationVariable.CurrentUserName,
                        SubmissionReferenceId,
                        branchingValue.Filename,
                        this.SubmissionReferenceId,
                        clonedFilename);
                }

                this.Value = new DataCollectorMedia
                {
                    CreatedTimeStamp = branchingValue.CreatedTimeStamp,
                    Filename = clonedFilename,
                    Latitude = branchingValue.Latitude,
                    Longitude = branchingValue.Longitude,
                    UniqueKey = branchingValue.UniqueKey.Substring(0, branchingValue.UniqueKey.IndexOf("_") + 1) + newFileId.ToString()
                };
            }
        }

		#endregion

		#region Deep Clone

		public override Field DeepClone()
		{
			return new VideoField(this);
		}

		#endregion
	}
}
