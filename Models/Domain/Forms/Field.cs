/*
 * Base model for one form field paired with its stored submission record. Subclasses hold a typed
 * value, and this class tracks the dirty, new-record, hidden-by-branching and locked flags and
 * raises change notifications. A field is built in one of three ways: new, with a fresh record;
 * from a stored record; or copied from another field for deep clones. Edits set IsDirty, which
 * restamps the record's client time, and UpdateDataCollectorSubmissionField later writes the
 * subclass's serialised value back into the record. Most state changes also raise a change for
 * Instance, so bindings on the whole field refresh.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using MitaNex.Mobile.Controls.DataCollector;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Models.Database;
using MitaNex.Mobile.ViewModels;

namespace MitaNex.Mobile.Models.Domain.Forms;

[Serializable]
public abstract class Field : INotifyPropertyChanged
{
    #region Fields

    /// <summary>
    /// Backing state for the flags below. The copy constructor copies these directly, so clones
    /// keep their state without raising change events.
    /// </summary>
    private bool _isDirty;
    private bool _isNewRecord;
    private bool _isHiddenByBranching;
    private bool _isLocked;

    /// <summary>
    /// Excluded from binary serialisation so that subscribers are not serialised along with the
    /// field.
    /// </summary>
    [field: NonSerialized]
    public event PropertyChangedEventHandler PropertyChanged;

    #endregion

    #region Construction

    /// <summary>
    /// Creates a field for a new submission. The record's UniqueKey is the submission reference ID,
    /// an underscore and a fresh GUID, so fields of the same submission get distinct keys. The
    /// record starts stamped with the corrected current time.
    /// </summary>
    protected Field(DataCollectorField dataCollectorField, string dataCollectorSubmissionReferenceID, string sectionInstanceID)
    {
        DataCollectorField = dataCollectorField;

        var fieldReferenceID = Guid.NewGuid().ToString();

        DataCollectorSubmissionField = new DataCollectorSubmissionField
        {
            UniqueKey = $"{dataCollectorSubmissionReferenceID}_{fieldReferenceID}",
            DataCollectorSubmissionFieldReferenceID = fieldReferenceID,
            DataCollectorSubmissionLocalReferenceID = dataCollectorSubmissionReferenceID,
            DataCollectorFieldReferenceID = dataCollectorField.DataCollectorFieldReferenceID,
            SectionInstanceID = sectionInstanceID,
            ClientUpdatedTimeStamp = DateTimeHelper.NowCorrected(),
            ClientUpdatedTimeZone = DateTimeHelper.GetCurrentTimeZone()
        };

        // An empty or non-GUID section instance ID yields a null SectionInstanceID rather than an
        // exception.
        SectionInstanceID = ParseSectionInstanceID(sectionInstanceID);
        // Only this constructor marks the field as new. HighlightAsMandatory uses this to hold
        // back highlighting until the user has edited the field.
        _isNewRecord = true;
    }

    /// <summary>
    /// Wraps an existing stored record. The null-conditional lets construction proceed with a null
    /// record, which leaves SectionInstanceID null.
    /// </summary>
    protected Field(DataCollectorField dataCollectorField, DataCollectorSubmissionField dataCollectorSubmissionField)
    {
        DataCollectorField = dataCollectorField;
        DataCollectorSubmissionField = dataCollectorSubmissionField;
        SectionInstanceID = ParseSectionInstanceID(dataCollectorSubmissionField?.SectionInstanceID);
    }

    /// <summary>
    /// Copy constructor used by the subclasses' DeepClone. The definition is shared, the record
    /// goes through its own copy constructor, and the media items go into a new list. The private
    /// flags are copied directly, so no change events fire.
    /// </summary>
    protected Field(Field field)
    {
        DataCollectorField = field.DataCollectorField;
        DataCollectorSubmissionField = field.DataCollectorSubmissionField == null
            ? null
            : new DataCollectorSubmissionField(field.DataCollectorSubmissionField);
        DataCollectorSubmissionMedia = field.DataCollectorSubmissionMedia?.ToList();
        SectionInstanceID = field.SectionInstanceID;
        RepeatingSectionIndex = field.RepeatingSectionIndex;
        ValueSetOnLoad = field.ValueSetOnLoad;
        IsDirtyWithoutChanges = field.IsDirtyWithoutChanges;
        _isDirty = field._isDirty;
        _isNewRecord = field._isNewRecord;
        _isHiddenByBranching = field._isHiddenByBranching;
        _isLocked = field._isLocked;
    }

    #endregion

    #region Properties

    public DataCollectorField DataCollectorField { get; }

    public DataCollectorSubmissionField DataCollectorSubmissionField { get; }

    public List<DataCollectorSubmissionMedia> DataCollectorSubmissionMedia { get; set; }

    /// <summary>
    /// Exposes the field itself, so a change raised for Instance makes bindings re-read the whole
    /// field.
    /// </summary>
    public Field Instance => this;

    /// <summary>
    /// Throws if the definition's reference ID is not a GUID.
    /// </summary>
    public Guid ID => Guid.Parse(DataCollectorField.DataCollectorFieldReferenceID);

    public string Title => DataCollectorField.Title;

    /// <summary>
    /// Repeating sections count from zero: index 2 shows as "Title (3)", while index 0 shows the
    /// bare title.
    /// </summary>
    public string FieldName => RepeatingSectionIndex > 0
        ? $"{Title} ({RepeatingSectionIndex + 1})"
        : Title;

    public string ToolTipText => DataCollectorField.ToolTipText;

    public string ToolTipPDFFilename => DataCollectorField.ToolTipDocumentFileName;

    public Guid? SectionInstanceID { get; set; }

    public int RepeatingSectionIndex { get; set; }

    public bool ValueSetOnLoad { get; set; }

    public bool IsDirtyWithoutChanges { get; set; }

    public bool IsDirty
    {
        // Reads true if either flag is set, so setting IsDirty to false does not clear
        // IsDirtyWithoutChanges.
        get => _isDirty || IsDirtyWithoutChanges;
        set
        {
            // Setting true restamps the record even when the field is already dirty, so every edit
            // refreshes the timestamp.
            if (value && DataCollectorSubmissionField != null)
            {
                DataCollectorSubmissionField.ClientUpdatedTimeStamp = DateTimeHelper.NowCorrected();
                DataCollectorSubmissionField.ClientUpdatedTimeZone = DateTimeHelper.GetCurrentTimeZone();
            }

            if (_isDirty != value)
            {
                _isDirty = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Instance));
            }
        }
    }

    public bool IsNewRecord
    {
        get => _isNewRecord;
        set
        {
            if (_isNewRecord != value)
            {
                _isNewRecord = value;
                OnPropertyChanged(nameof(Instance));
            }
        }
    }

    public bool IsHiddenByBranching
    {
        get => _isHiddenByBranching;
        set
        {
            if (_isHiddenByBranching != value)
            {
                _isHiddenByBranching = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Instance));
            }
        }
    }

    public bool IsLocked => _isLocked;

    public bool IsExemptFromDraft => IsLocked;

    /// <summary>
    /// Highlights only an empty, visible, unlocked mandatory field. A new record is highlighted
    /// only after it has been edited, while a loaded record is highlighted at once.
    /// </summary>
    public bool HighlightAsMandatory =>
        IsMandatory && !HasValue && !IsHiddenByBranching && !IsLocked && (IsDirty || !IsNewRecord);

    /// <summary>
    /// Stored as a comma-separated GUID string. Entries that don't parse become Guid.Empty so their
    /// positions are kept, and a null or empty string reads as null rather than as an empty list.
    /// </summary>
    public List<Guid> LinkedAppSubmissionStaticReferences
    {
        get
        {
            var references = DataCollectorSubmissionField?.LinkedAppSubmissionStaticReferences;

            if (string.IsNullOrEmpty(references))
            {
                return null;
            }

            return references
                .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(r => Guid.TryParse(r, out var reference) ? reference : Guid.Empty)
                .ToList();
        }
        set
        {
            // An empty list is stored as null, so reading it back gives null.
            DataCollectorSubmissionField.LinkedAppSubmissionStaticReferences = value == null || value.Count == 0
                ? null
                : string.Join(",", value);
            OnPropertyChanged();
        }
    }

    public virtual bool IsMandatory => DataCollectorField.IsMandatory;

    public virtual bool IsValid => true;

    public virtual string TextValue => TextValueForSummary;

    public virtual string TextValueForEmail => TextValue;

    public abstract string TextValueForSummary { get; }

    public abstract bool HasValue { get; }

    #endregion

    #region Methods

    /// <summary>
    /// Locks the field only when its record was populated for locking and the field currently has a
    /// value. The lock is not recomputed by value changes, so this must be called again afterwards.
    /// </summary>
    public void ApplyLocking()
    {
        var isLocked = DataCollectorSubmissionField?.PopulatedForLock == true && HasValue;

        if (_isLocked != isLocked)
        {
            _isLocked = isLocked;
            OnPropertyChanged(nameof(IsLocked));
            OnPropertyChanged(nameof(Instance));
        }
    }

    public virtual bool IsMandatoryRequirementMatched()
    {
        return !IsMandatory || HasValue;
    }

    /// <summary>
    /// Writes the serialised value and timestamp only when the field is dirty, but writes the
    /// section instance ID every time. This requires the field to have a record.
    /// </summary>
    public virtual void UpdateDataCollectorSubmissionField()
    {
        if (IsDirty || IsDirtyWithoutChanges)
        {
            DataCollectorSubmissionField.SubmissionValue = NewSubmissionValue();
            DataCollectorSubmissionField.ClientUpdatedTimeStamp = DateTimeHelper.NowCorrected();
            DataCollectorSubmissionField.ClientUpdatedTimeZone = DateTimeHelper.GetCurrentTimeZone();
        }

        DataCollectorSubmissionField.SectionInstanceID = SectionInstanceID?.ToString();
    }

    public abstract string NewSubmissionValue();

    public abstract void SetValue(object value);

    public abstract void ClearValue();

    public abstract void SetValueFromField(Field field);

    public abstract bool SetValueFromCloneIfExists();

    public abstract Field Clone(string sectionInstanceID, bool copyValue);

    public abstract Field DeepClone();

    public abstract Task<BaseFieldControl> CreateControl(DataCollectorSubmissionViewModel viewModel, bool readOnly, Action<string, string> openToolTipPDFAction = null);

    /// <summary>
    /// A change to "Value" also announces HasValue, TextValue, TextValueForSummary and Instance,
    /// since the subclasses derive those from the value.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        if (propertyName == "Value")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasValue)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TextValue)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TextValueForSummary)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Instance)));
        }
    }

    private static Guid? ParseSectionInstanceID(string sectionInstanceID)
    {
        return Guid.TryParse(sectionInstanceID, out var instanceID) ? instanceID : null;
    }

    #endregion
}
