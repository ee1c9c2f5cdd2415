/*
 * Models a form field holding one captured sketch as DataCollectorMedia, persisted through a list
 * of media records rather than SubmissionValue. Loading takes the first media record. Clone can
 * copy the image file under a new GUID name and park it in _clonedValue. SetValueFromCloneIfExists
 * later moves that into Value if the field is still empty. UpdateDataCollectorSubmissionField
 * reconciles the media list with the current Value: it flags other records deleted and adds a
 * record for the current file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MitaNex.Mobile.Controls.DataCollector;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Interfaces;
using MitaNex.Mobile.Interfaces.Fields;
using MitaNex.Mobile.Mapping;
using MitaNex.Mobile.Models.Database;
using MitaNex.Mobile.Resources.Translations;
using MitaNex.Mobile.ViewModels;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui.Controls;

namespace MitaNex.Mobile.Models.Domain.Forms
{
    [Serializable]
    public class SketchField : Field, IMediaField
    {
        public SketchField(DataCollectorField dataCollectorField, string dataCollectorSubmissionReferenceID, string sectionInstanceID) 
            : base(dataCollectorField, dataCollectorSubmissionReferenceID, sectionInstanceID)
        {
            DataCollectorSubmissionMedia = new List<DataCollectorSubmissionMedia>();
            _value = null;
        }
        
        public SketchField(DataCollectorField dataCollectorField, DataCollectorSubmissionField dataCollectorSubmissionField, List<DataCollectorSubmissionMedia> media) 
            : base(dataCollectorField, dataCollectorSubmissionField)
        {
            DataCollectorSubmissionMedia = new List<DataCollectorSubmissionMedia>();
            // Only the first record becomes the value; a null first entry leaves the field empty.
            if (media is not null && media.Any())
            {
                _value = media.First()?.ToDomain();
                DataCollectorSubmissionMedia = media;
            }
        }

        public SketchField(SketchField field) : base(field)
        {
            _value = field._value == null ? null : new DataCollectorMedia(field._value);
            _clonedValue = field._clonedValue == null ? null : new DataCollectorMedia(field._clonedValue);
        }

        public override Field Clone(string sectionInstanceID, bool copyValue)
        {
            var newField = new SketchField(DataCollectorField, DataCollectorSubmissionField.DataCollectorSubmissionLocalReferenceID, sectionInstanceID);
            // The file is copied only when the field is copyable, holds a value and the caller
            // asks for the value.
            if (DataCollectorField.IsCopyable && HasValue && copyValue)
            {
                var fileNameGuid = Guid.NewGuid();
                // The new name is "<guid>.<suffix>". HasValue ensures Filename is non-empty, so a
                // name is always produced here.
                string newFileName = !string.IsNullOrEmpty(_value.Filename) ? $"{fileNameGuid}.{_value.Suffix}" : null;
                if(!string.IsNullOrEmpty(newFileName))
                {
                    // The copy stays within this submission's storage for the current user.
                    DependencyService.Get<IStorageService>().CopyMedia(ApplicationVariable.CurrentUserName, SubmissionReferenceId, _value.Filename, SubmissionReferenceId, newFileName);
                }

                // UniqueKey keeps everything up to and including the first '_' and appends the
                // GUID. For example, "abc_123" becomes "abc_<guid>"; with no '_', IndexOf gives -1
                // and the key is just the GUID. The copy is held in _clonedValue, not Value, until
                // SetValueFromCloneIfExists applies it.
                newField._clonedValue = new DataCollectorMedia
                {
                    CreatedTimeStamp = _value.CreatedTimeStamp,
                    Filename = newFileName,
                    Latitude = _value.Latitude,
                    Longitude = _value.Longitude,
                    UniqueKey = _value.UniqueKey.Substring(0, _value.UniqueKey.IndexOf('_') + 1) + fileNameGuid
                };
            }

            return newField;
        }

        public override bool SetValueFromCloneIfExists()
        {
            // The cloned value is applied once, through the setter so the field becomes dirty, and
            // only if no value was entered first.
            if(!HasValue && _clonedValue != null)
            {
                Value = _clonedValue;
                _clonedValue = null;
                return true;
            }

            return false;
        }

        #region DataCollectorField
        public override string TextValue
        {
            get
            {
                if (_value != null)
                {
                    // The "{{{" escape yields a literal brace, so the coordinates print as "{lat,
                    // long}" with up to 15 decimals; the time uses a 12-hour clock.
                    return
                        $"Captured {_value.CreatedTimeStamp.ToLongDate()} at {_value.CreatedTimeStamp:h:mm:ss tt} - " +
                        $"{{{_value.Latitude:0.###############}, {_value.Longitude:0.###############}}}";
                }

                return string.Empty;
            }
        }

        public override string TextValueForSummary => _value != null ? AppResources.Captured : string.Empty;

        #endregion
        private DataCollectorMedia _clonedValue { get; set; }
        private DataCollectorMedia _value { get; set; }

        public DataCollectorMedia Value
        {
            get => _value;

            set
            {
                // Unlike SetValueField, equality here is by reference, so any new media object
                // marks the field dirty even with identical data.
                if (!ReferenceEquals(_value, value))
                {
                    _value = value;
                    IsDirty = true;
                    OnPropertyChanged(nameof(Value));
                }
            }
        }
        
        #region BaseField

        public string SubmissionReferenceId => DataCollectorSubmissionField?.DataCollectorSubmissionLocalReferenceID;

        public override void UpdateDataCollectorSubmissionField()
        {
            // Runs regardless of IsDirty. Every record whose FileName differs from the current
            // value, or every record when Value is null, is flagged deleted rather than removed.
            if (DataCollectorSubmissionMedia?.Any() is true)
            {
                foreach (var media in DataCollectorSubmissionMedia.Where(m => Value is null || Value.Filename != m.FileName))
                {
                    media.IsDeleted = true;
                }
            }

            if (Value is not null)
            {
                DataCollectorSubmissionMedia ??= new List<DataCollectorSubmissionMedia>();
                
                // A record is added only if none has this filename, so repeated calls create no
                // duplicates.
                if (DataCollectorSubmissionMedia.Where(m => m.FileName == Value.Filename).Count() is 0)
                {
                    DataCollectorSubmissionMedia.Add(
                        Value.ToDatabase(
                            DataCollectorSubmissionField.DataCollectorSubmissionLocalReferenceID,
                            DataCollectorSubmissionField.DataCollectorSubmissionFieldReferenceID
                            )
                        );
                }
            }
            
            DataCollectorSubmissionField.SectionInstanceID = SectionInstanceID?.ToString();
        }

        public override string NewSubmissionValue()
        {
            // The sketch is persisted through DataCollectorSubmissionMedia, not as a submission
            // value.
            return null;
        }

        /// <summary>
        /// Builds a fresh record on each call without adding it to DataCollectorSubmissionMedia.
        /// </summary>
        public DataCollectorSubmissionMedia NewSubmissionMediaValue()
        {
            if (_value != null)
            {
                return _value.ToDatabase(DataCollectorSubmissionField.DataCollectorSubmissionLocalReferenceID, DataCollectorSubmissionField.DataCollectorSubmissionFieldReferenceID);
            }

            return null;
        }

        /// <summary>
        /// A media object with an empty Filename counts as no value, so SetValueFromCloneIfExists
        /// may replace it.
        /// </summary>
        public override bool HasValue => Value != null && !string.IsNullOrEmpty(Value.Filename);

        public override void ClearValue()
        {
            Value = null;
        }

        public override void SetValue(object value)
        {
            Value = value as DataCollectorMedia;
        }

        public override Task<BaseFieldControl> CreateControl(DataCollectorSubmissionViewModel viewModel, bool readOnly,
            Action<string, string> openToolTipPDFAction = null)
        {
            return Task.FromResult<BaseFieldControl>(new SketchFieldControl(this, viewModel, readOnly, openToolTipPDFAction));
        }

        public override void SetValueFromField(Field field)
        {
            if(field.GetType() == typeof(SketchField))
            {
                var mediaValue = ((SketchField)field).Value;

                var fileNameGuid = Guid.NewGuid();

                // Copies the file as Clone does, but the result goes straight into Value and marks
                // the field dirty. An empty source filename gives a null name and no file copy,
                // which leaves HasValue false.
                string newFileName = !string.IsNullOrEmpty(mediaValue.Filename) ? $"{fileNameGuid}.{mediaValue.Suffix}" : null;
                if(!string.IsNullOrEmpty(newFileName))
                {
                    // Both source and target paths use this field's SubmissionReferenceId, not the
                    // source field's.
                    DependencyService.Get<IStorageService>().CopyMedia(ApplicationVariable.CurrentUserName, SubmissionReferenceId, mediaValue.Filename, SubmissionReferenceId, newFileName);
                }

                Value = new DataCollectorMedia
                {
                    CreatedTimeStamp = mediaValue.CreatedTimeStamp,
                    Filename = newFileName,
                    Latitude = mediaValue.Latitude,
                    Longitude = mediaValue.Longitude,
                    UniqueKey = mediaValue.UniqueKey.Substring(0, mediaValue.UniqueKey.IndexOf('_') + 1) + fileNameGuid
                };
            }
        }

        /// <summary>
        /// Copies both the current and the pending cloned media objects through the copy
        /// constructor.
        /// </summary>
        public override Field DeepClone()
        {
            return new SketchField(this);
        }

        #endregion
    }
}
