/*
 * Keeps a form field's photos as a list of domain media items, alongside the database media rows
 * recorded for the same submission field. The field can be built empty, built from stored rows, or
 * deep-copied. Clone and SetValueFromField copy each photo file through the storage service under
 * a new GUID file name. Clone parks those copies in _clonedValue until SetValueFromCloneIfExists
 * adopts them. UpdateDataCollectorSubmissionField and NewSubmissionMediaValue match the two lists
 * by file name and flag rows that are gone as deleted instead of removing them.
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
using MitaNex.Mobile.Models.Database.Base;
using MitaNex.Mobile.Resources.Translations;
using MitaNex.Mobile.ViewModels;
using Microsoft.Maui.Controls;

namespace MitaNex.Mobile.Models.Domain.Forms;

[Serializable]
public class PhotoField : Field, IMediaField
{
	/// <summary>
	/// Photos prepared by Clone, held until SetValueFromCloneIfExists moves them into Value; null
	/// when nothing is pending.
	/// </summary>
	private IList<DataCollectorMedia> _clonedValue { get; set; }
	private IList<DataCollectorMedia> _value { get; set; }

	public PhotoField(DataCollectorField dataCollectorField, DataCollectorFieldValidationBase validation, string dataCollectorSubmissionReferenceID, string sectionInstanceID)
        : base(dataCollectorField, dataCollectorSubmissionReferenceID, sectionInstanceID)
    {
        Validation = validation as DataCollectorFieldPhotoValidation;
        DataCollectorSubmissionMedia = new List<DataCollectorSubmissionMedia>();
        _value = new List<DataCollectorMedia>();
    }

    public PhotoField(DataCollectorField dataCollectorField, DataCollectorFieldValidationBase validation, DataCollectorSubmissionField dataCollectorSubmissionField,
        List<DataCollectorSubmissionMedia> media) : base(dataCollectorField, dataCollectorSubmissionField)
    {
        DataCollectorSubmissionMedia = new List<DataCollectorSubmissionMedia>();
        _value = new List<DataCollectorMedia>();
        Validation = validation as DataCollectorFieldPhotoValidation;
        if (media != null && media.Any())
        {
            // Only rows not flagged deleted become photos, but DataCollectorSubmissionMedia keeps
            // every row, deleted ones included, so reconciliation still sees them.
            _value = media.Where(m => !m.IsDeleted).Select(m => m.ToDomain()).ToList();
            DataCollectorSubmissionMedia = media;
        }
    }

    public PhotoField(PhotoField field) : base(field)
    {
        // Each media item is copied, so editing the copy's list leaves the source untouched; a
        // null list stays null.
        _value = field._value?.Select(c => new DataCollectorMedia(c)).ToList();
        _clonedValue = field._clonedValue?.Select(c => new DataCollectorMedia(c)).ToList();
        // The validation is rebuilt property by property rather than shared with the source field.
        Validation = field.Validation != null
            ? new DataCollectorFieldPhotoValidation
            {
                MinPhotos = field.Validation.MinPhotos,
                MaxPhotos = field.Validation.MaxPhotos,
                UniqueKey = field.Validation.UniqueKey,
                DataCollectorFieldReferenceID = field.Validation.DataCollectorFieldReferenceID
            }
            : null;
    }

    public override Field Clone(string sectionInstanceID, bool copyValue)
    {
        // The copy starts with empty lists; copied photos go to _clonedValue, not Value, so they
        // only show once SetValueFromCloneIfExists runs on an empty field.
        var copyField = new PhotoField(DataCollectorField, Validation, DataCollectorSubmissionField.DataCollectorSubmissionLocalReferenceID,
            sectionInstanceID);
        if (DataCollectorField.IsCopyable && HasValue && copyValue)
        {
            copyField._clonedValue = new List<DataCollectorMedia>();
            foreach (var c in _value)
            {
                var guid = Guid.NewGuid();
                // For example, a Suffix of "jpg" gives "<guid>.jpg"; an item without a Filename
                // gets a null name and no file copy. Source and target share the same submission
                // reference id.
                var newFile = !string.IsNullOrEmpty(c.Filename) ? guid + "." + c.Suffix : null;
				if (!string.IsNullOrEmpty(newFile))
				{
					DependencyService.Get<IStorageService>().CopyMedia(
						ApplicationVariable.CurrentUserName,
						SubmissionReferenceId,
						c.Filename,
						SubmissionReferenceId,
						newFile
					);
				}
				// The key keeps everything up to and including the first underscore, then the new
				// guid: "F12_abc" becomes "F12_<guid>". With no underscore IndexOf returns -1, the
				// range is empty, and the key is just the guid.
				copyField._clonedValue.Add(new DataCollectorMedia
				{
					CreatedTimeStamp = c.CreatedTimeStamp,
					Filename = newFile,
					Latitude = c.Latitude,
					Longitude = c.Longitude,
					UniqueKey = c.UniqueKey[..(c.UniqueKey.IndexOf("_", StringComparison.Ordinal) + 1)] + guid
				});
            }
        }

        return copyField;
    }

    public override bool SetValueFromCloneIfExists()
    {
        // Applies only while the field is empty. It goes through the Value setter, so IsDirty and
        // change notifications fire, and it is cleared so it applies once.
        if (!HasValue && _clonedValue != null)
        {
            Value = _clonedValue;
            _clonedValue = null;
            return true;
        }

        return false;
    }

    public override bool IsMandatoryRequirementMatched()
    {
        var baseResult = base.IsMandatoryRequirementMatched();
        if (baseResult && IsMandatory)
        {
            // When MinPhotos is null or not above zero, the comparison is false and only the base
            // check counts. A null Value makes the count comparison false.
            var min = Validation?.MinPhotos;
            if (min > 0)
            {
                baseResult = baseResult && Value?.Count() >= min;
            }
        }

        return baseResult;
    }

    public DataCollectorFieldPhotoValidation Validation { get; set; }

    public string SubmissionReferenceId => DataCollectorSubmissionField?.DataCollectorSubmissionLocalReferenceID;

    public override string TextValue
    {
        get
        {
            if (Value?.Any() ?? false)
            {
                // Uses the newest CreatedTimeStamp, with a singular or plural label, e.g. "1
                // Image" or "3 Images".
                var lastDate = Value.OrderByDescending(m => m.CreatedTimeStamp).First().CreatedTimeStamp;
                var images = Value.Count == 1 ? $"{Value.Count} {AppResources.Image}" : $"{Value.Count} {AppResources.Images}";
                return $"Last captured {DateTimeHelper.ToLongDate(lastDate)} at {lastDate.ToString("h:mm:ss tt")} - {images}";
            }

            return string.Empty;
        }
    }

    public override string TextValueForSummary
    {
        get
        {
            if (HasValue)
            {
                // HasValue guarantees at least one photo here, so the plural label covers two or
                // more.
                return Value.Count() != 1
                    ? $"{Value.Count()} {AppResources.Images}"
                    : $"{Value.Count()} {AppResources.Image}";
            }

            return string.Empty;
        }
    }

    public IList<DataCollectorMedia> Value
    {
        get => _value;
        set
        {
            // Compares by reference, so assigning the same list instance raises nothing. Assigning
            // null stores an empty list.
            if (_value != value)
            {
                _value = value;
                if (_value == null)
                {
					_value = new List<DataCollectorMedia>();
				}
                IsDirty = true;
                OnPropertyChanged(nameof(Value));
                OnPropertyChanged(nameof(TextValue));
            }
        }
    }

    public bool HasPhotos => Value?.Any() ?? false;

    public override void UpdateDataCollectorSubmissionField()
    {
        if (_value != null)
        {
            if (DataCollectorSubmissionMedia == null)
            {
                DataCollectorSubmissionMedia = new List<DataCollectorSubmissionMedia>();
            }

            // Adds a row for each photo whose file name has no row yet.
            foreach (var photo in _value)
            {
                if (!DataCollectorSubmissionMedia.Any(p => p.FileName == photo.Filename))
                {
                    DataCollectorSubmissionMedia.Add(photo.ToDatabase(DataCollectorSubmissionField.DataCollectorSubmissionLocalReferenceID,
                        DataCollectorSubmissionField.DataCollectorSubmissionFieldReferenceID));
                }
            }

            // Rows whose file name is no longer among the photos are flagged deleted but kept, so
            // the deletion can be saved.
            foreach (var media in DataCollectorSubmissionMedia)
            {
                if (!_value.Select(m => m.Filename).Contains(media.FileName))
                {
                    media.IsDeleted = true;
                }
            }
        }

        DataCollectorSubmissionField.SectionInstanceID = SectionInstanceID?.ToString();
    }

    public IEnumerable<DataCollectorSubmissionMedia> NewSubmissionMediaValue()
    {
        // Builds a fresh row for every current photo, including ones already recorded. The Select
        // is deferred, so the rows are created when the result is enumerated.
        var newList = _value?.Select(m => m.ToDatabase(DataCollectorSubmissionField.DataCollectorSubmissionLocalReferenceID, DataCollectorSubmissionField.DataCollectorSubmissionFieldReferenceID));

        foreach (var media in DataCollectorSubmissionMedia)
        {
            if (!_value.Select(m => m.Filename).Contains(media.FileName))
            {
                media.IsDeleted = true;
            }
        }
        // Returns the fresh rows followed by every row flagged deleted.
        return newList.Concat(DataCollectorSubmissionMedia.Where(m => m.IsDeleted));
    }

    public override string NewSubmissionValue()
    {
        // Photos are stored as media rows, so there is no text value.
        return null;
    }

    public override bool HasValue => HasPhotos;

    public override void ClearValue()
    {
        Value = new List<DataCollectorMedia>();
    }

    public override void SetValue(object value)
    {
        // Only a List<DataCollectorMedia> survives the cast; anything else becomes null, which the
        // setter turns into an empty list.
        Value = value as List<DataCollectorMedia>;
    }

    public override Task<BaseFieldControl> CreateControl(DataCollectorSubmissionViewModel viewModel, bool readOnly, Action<string, string> openToolTipPDFAction)
    {
        var control = new PhotoFieldControl(this, viewModel, readOnly, openToolTipPDFAction);
        return Task.FromResult<BaseFieldControl>(control);
    }

    /// <summary>
    /// Orders photos by SortOrder with unset ones last, breaking ties by timestamp, and numbers
    /// them from 1 while skipping sortOrderToSkip. With three photos and a skip of 2, they get 1, 3
    /// and 4. The skip is checked only after an increment, so a skip of 1 is never honoured.
    /// </summary>
    public void AssignSortOrders(int? sortOrderToSkip = null)
    {
        var sortOrder = 1;
        foreach (var media in Value.OrderBy(m => m.SortOrder ?? int.MaxValue).ThenBy(m => m.CreatedTimeStamp))
        {
            // Only photos whose order changes are flagged for metadata sync, along with their
            // matching database row.
            if (media.SortOrder != sortOrder)
            {
                media.SortOrder = sortOrder;
                media.RequiresMetadataSync = true;
                var submissionMedia = DataCollectorSubmissionMedia.FirstOrDefault(m => m.FileName == media.Filename);
                if (submissionMedia != null)
                {
                    submissionMedia.SortOrder = sortOrder;
                    submissionMedia.MetadataUpdateSyncStatus = MetadataUpdateSyncStatus.RequiresSync;
                }
            }

            if (++sortOrder == sortOrderToSkip)
            {
                sortOrder++;
            }
        }
    }

    public override void SetValueFromField(Field field)
    {
        // An exact type match is required, so subclasses of PhotoField are ignored.
        if (field.GetType() == typeof(PhotoField))
        {
            // Clears and fills the current list in place without the setter, so IsDirty is not set
            // and no change notification fires. Unlike Clone, the copies go straight into Value.
            Value.Clear();
            foreach (var c in ((PhotoField)field).Value)
            {
                var guid = Guid.NewGuid();
                var newFile = !string.IsNullOrEmpty(c.Filename) ? guid + "." + c.Suffix : null;
                if (!string.IsNullOrEmpty(newFile))
                {
                    DependencyService.Get<IStorageService>().CopyMedia(
                        ApplicationVariable.CurrentUserName,
                        SubmissionReferenceId,
                        c.Filename,
                        SubmissionReferenceId,
                        newFile
                    );
                }
                Value.Add(new DataCollectorMedia
                {
					CreatedTimeStamp = c.CreatedTimeStamp,
					Filename = newFile,
					Latitude = c.Latitude,
					Longitude = c.Longitude,
					UniqueKey = c.UniqueKey[..(c.UniqueKey.IndexOf("_", StringComparison.Ordinal) + 1)] + guid
				});
			}
        }
    }

    /// <summary>
    /// Copies only in-memory state through the copy constructor; no files are copied, unlike Clone.
    /// </summary>
    public override Field DeepClone()
    {
        return new PhotoField(this);
    }
}
