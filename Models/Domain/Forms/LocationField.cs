/*
 * Holds a form field whose value is a geographic point, kept as separate nullable latitude and
 * longitude. A stored submission is parsed from latitude#longitude text. Clone returns an empty
 * field that may carry the coordinates as pending values, and SetValueFromCloneIfExists applies
 * them only while the field has no usable point. Value builds a Location from the two numbers on
 * each read, and setting a different point marks the field dirty.
 * UpdateDataCollectorSubmissionField writes the converted text, or null when there is no usable
 * point.
 */
using MitaNex.Mobile.Controls.DataCollector;
using MitaNex.Mobile.Enums;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Models.Database;
using MitaNex.Mobile.ViewModels;
using static Microsoft.Maui.ApplicationModel.Permissions;

namespace MitaNex.Mobile.Models.Domain.Forms;

[Serializable]
public class LocationField : Field
{
    public LocationField(DataCollectorField dataCollectorField, string dataCollectorSubmissionReferenceID, string? sectionInstanceID) : base(dataCollectorField, dataCollectorSubmissionReferenceID, sectionInstanceID)
    {
        _latitude = null;
        _longitude = null;
    }

    public LocationField(DataCollectorField dataCollectorField, DataCollectorSubmissionField? dataCollectorSubmissionField) : base(dataCollectorField, dataCollectorSubmissionField)
    {
        //Parse Value
        if (dataCollectorSubmissionField != null && dataCollectorSubmissionField.SubmissionValue != null && dataCollectorSubmissionField.SubmissionValue.Contains('#'))
        {
            _latitude = Convert.ToDouble(dataCollectorSubmissionField.SubmissionValue.Split('#')[0]);
            _longitude = Convert.ToDouble(dataCollectorSubmissionField.SubmissionValue.Split('#')[1]);
        }

    }

    /// <summary>
    /// Copies both the live and the pending coordinate pairs.
    /// </summary>
    public LocationField(LocationField field) : base(field)
    {
        _latitude = field._latitude;
        _longitude = field._longitude;
        _clonedLatitude = field._clonedLatitude;
        _clonedLongitude = field._clonedLongitude;
    }

    /// <summary>
    /// Carries the point over as pending coordinates only for a copyable definition with copyValue
    /// true.
    /// </summary>
    public override Field Clone(string? sectionInstanceID = null, bool copyValue = false)
    {
        LocationField clonedField = new LocationField(DataCollectorField, DataCollectorSubmissionField.DataCollectorSubmissionLocalReferenceID, sectionInstanceID);

        if (DataCollectorField.IsCopyable && copyValue == true)
        {
            clonedField._clonedLatitude = _latitude;
            clonedField._clonedLongitude = _longitude;
        }

        return clonedField;
    }

    /// <summary>
    /// Needs both pending coordinates. A current point at 0,0 counts as empty, so it can be
    /// replaced.
    /// </summary>
    public override bool SetValueFromCloneIfExists()
    {
        if (!HasValue && _clonedLatitude != null && _clonedLongitude != null)
        {
            Value = new Location((double)_clonedLatitude, (double)_clonedLongitude);
            _clonedLatitude = null;
            _clonedLongitude = null;
            return true;
        }
        return false;
    }

    #region Properties

    /// <summary>
    /// The capture time is the submission field's ClientUpdatedTimeStamp. Coordinates print with up
    /// to 15 decimals and no trailing zeros, and the doubled braces print literal { }.
    /// </summary>
    public override string TextValue
    {
        get
        {
            if (Value != null)
            {
                return $"Captured {DateTimeHelper.ToLongDate(DataCollectorSubmissionField.ClientUpdatedTimeStamp)} at {DataCollectorSubmissionField.ClientUpdatedTimeStamp.ToString("h:mm:ss tt")} - " +
                      $"{{{Value.Latitude.ToString("0.###############")}, {Value.Longitude.ToString("0.###############")}}}";
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// Email and summary use the same "lat,lon" form with no space and no time, for example
    /// "51.5,-0.12".
    /// </summary>
    public override string TextValueForEmail
    {
        get
        {
            if (Value != null)
            {
                return string.Format("{0},{1}", Value.Latitude.ToString("0.###############"), Value.Longitude.ToString("0.###############"));
            }
            return string.Empty;
        }
    }

    public override string TextValueForSummary
    {
        get
        {
            if (Value != null)
            {
                return string.Format("{0},{1}", Value.Latitude.ToString("0.###############"), Value.Longitude.ToString("0.###############"));
            }
            return string.Empty;
        }
    }

    private double? _clonedLatitude { get; set; }

    private double? _clonedLongitude { get; set; }


    private double? _latitude { get; set; }
    private double? _longitude { get; set; }

    /// <summary>
    /// Rebuilt on each read, so changing the returned Location does not change the field. It is
    /// null unless both coordinates are set.
    /// </summary>
    public Location? Value
    {
        get
        {
            if (_latitude != null && _longitude != null)
            {
                return new Location((double)_latitude, (double)_longitude);
            }
            return null;
        }
        set
        {
            // Compares coordinates rather than references, so assigning an equal point does not
            // mark the field dirty. Assigning null clears both coordinates.
            if (_latitude != value?.Latitude || _longitude != value?.Longitude)
            {
                _latitude = value?.Latitude;
                _longitude = value?.Longitude;
                IsDirty = true;
                OnPropertyChanged();
            }
        }
    }

    public Boolean LocationMovePinDisabled
    {
        get { return DataCollectorField.LocationMovePinDisabled; }
    }
    #endregion

    /// <summary>
    /// Writes SubmissionValue on every call regardless of IsDirty. A missing point or 0,0 stores
    /// null.
    /// </summary>
    public override void UpdateDataCollectorSubmissionField()
    {
        if (HasValue)
        {
            DataCollectorSubmissionField.SubmissionValue = NewSubmissionValue();
        }
        else
        {
            DataCollectorSubmissionField.SubmissionValue = null;
        }
        DataCollectorSubmissionField.SectionInstanceID = SectionInstanceID?.ToString();
    }

    public override string? NewSubmissionValue()
    {
        return FieldValueConversion.ToString(Value);
    }

    /// <summary>
    /// A point at exactly 0,0 counts as no value. It still appears in TextValue but is submitted as
    /// null.
    /// </summary>
    public override bool HasValue
    {
        get { return _latitude != null && _longitude != null && (_latitude != 0 || _longitude != 0); }
    }

    public override void ClearValue()
    {
        Value = null;
    }

    public override void SetValue(object? value)
    {
        // The cast throws for an object that is not a Location, and null clears the point.
        Value = (Location?)value;
    }

    /// <summary>
    /// The control needs no asynchronous setup, so it is returned as a completed task.
    /// </summary>
    public override Task<BaseFieldControl> CreateControl(DataCollectorSubmissionViewModel viewModel, bool readOnly, Action<String, String>? openToolTipPDFAction = null)
    {
        LocationFieldControl locationFieldControl = new LocationFieldControl(this, viewModel, readOnly, openToolTipPDFAction);
        return Task.FromResult(locationFieldControl as BaseFieldControl);
    }

    /// <summary>
    /// Requires the exact type. Copying goes through Value, so the coordinates themselves are
    /// copied.
    /// </summary>
    public override void SetValueFromField(Field field)
    {
        if (field.GetType() == typeof(LocationField))
        {
            Value = ((LocationField)field).Value;
        }
    }

    public override Field DeepClone()
    {
        return new LocationField(this);
    }

}
