/*
 * Represents one form submission for JSON exchange through Newtonsoft: the ids of the submission
 * and its form, version and revision numbers, audit and assignment details, a deletion flag, and
 * several timestamp and time-zone pairs. Every property except the first two stores into a private
 * backing field. Those setters call RaisePropertyChanged with their own name only when the
 * incoming value differs from the stored one, so assigning an equal value notifies nothing. Each
 * JsonProperty spells out its JSON key, so renaming a C# property leaves the wire format unchanged
 * as long as the attribute string stays. Each timestamp and its zone string are separate
 * properties, set and notified independently.
 */
using System;
using Newtonsoft.Json;

namespace MitaNex.Mobile.Models.API.ResponseModel;

/// <summary>
/// Deriving from BaseResponseModel lets instances serve as PaginatedResponse&lt;T&gt; results,
/// since that type only accepts BaseResponseModel subclasses for T.
/// </summary>
public class FormSubmissionModel : BaseResponseModel
{
    /// <summary>
    /// Backing fields for the notifying properties below. Each holds its C# default (false, null,
    /// 0, or DateTimeOffset.MinValue for the non-nullable timestamps) until its setter runs, and
    /// Newtonsoft goes through those setters too.
    /// </summary>
    private bool _isDeleted;
    private bool _isDraftAfterSubmission;
    private bool _isLinkedAppChild;
    private string _assignedByName;
    private string _assignedToName;
    private string _author;
    private string _assignedByTimeZone;
    private string _assignedToTimeZone;
    private string _clientCreatedTimeZone;
    private string _clientModifiedTimeZone;
    private string _clientSubmittedTimeZone;
    private string _completedTimeZone;
    private string _fileFromSiteDataCollectorName;
    private string _uploadedTimeZone;
    private string _uploadStatus;
    /// <summary>
    /// These two are non-nullable, so a payload that omits ClientCreatedTimeStamp or
    /// UploadedTimeStamp leaves DateTimeOffset.MinValue rather than null. The nullable timestamp
    /// fields below can record absence directly.
    /// </summary>
    private System.DateTimeOffset _clientCreatedTimeStamp;
    private System.DateTimeOffset _uploadedTimeStamp;
    private System.DateTimeOffset? _assignedByTimeStamp;
    private System.DateTimeOffset? _assignedToTimeStamp;
    private System.DateTimeOffset? _clientModifiedTimeStamp;
    private System.DateTimeOffset? _clientSubmittedTimeStamp;
    private System.DateTimeOffset? _completedTimeStamp;
    private int _formId;
    private int _formSubmissionId;
    private int _formVersion;
    private int? _fileFromSiteDataCollectorId;
    private int _modifiedBy;
    private int? _assignedTo;
    private int? _assignedBy;
    private System.Guid _formReferenceId;
    private System.Guid _formSubmissionReferenceId;
    private int _revisionNumber;
    private int? _assignedToSortOrder;
    private System.Guid? _assignedToGroupId;


    /// <summary>
    /// These two auto-properties carry no JsonProperty attribute, so the serializer settings alone
    /// decide their JSON mapping. Setting them never calls RaisePropertyChanged.
    /// </summary>
    public string ClientReferenceId { get; set; }
    public bool IsOneToManySubmission { get; set; }

    /// <summary>
    /// Required.Default lets the key be absent, leaving the field at its default.
    /// NullValueHandling.Ignore skips a JSON null on read, so the non-nullable int is never
    /// assigned from null, and leaves null values out on write.
    /// </summary>
    [JsonProperty("FormSubmissionId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public int FormSubmissionId
    {
        get => _formSubmissionId;
        set
        {
            // This inequality guard is what suppresses repeated notifications. Setting 42 twice
            // calls RaisePropertyChanged once. Setting 0 on a fresh instance calls it zero times,
            // because the field already holds 0.
            if (_formSubmissionId != value)
            {
                _formSubmissionId = value;
                RaisePropertyChanged(nameof(FormSubmissionId));
            }
        }
    }

    [JsonProperty("FormSubmissionReferenceId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public System.Guid FormSubmissionReferenceId
    {
        get => _formSubmissionReferenceId;
        set
        {
            if (_formSubmissionReferenceId != value)
            {
                _formSubmissionReferenceId = value;
                RaisePropertyChanged(nameof(FormSubmissionReferenceId));
            }
        }
    }

    [JsonProperty("FormReferenceId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public System.Guid FormReferenceId
    {
        get => _formReferenceId;
        set
        {
            if (_formReferenceId != value)
            {
                _formReferenceId = value;
                RaisePropertyChanged(nameof(FormReferenceId));
            }
        }
    }

    [JsonProperty("FormId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public int FormId
    {
        get => _formId;
        set
        {
            if (_formId != value)
            {
                _formId = value;
                RaisePropertyChanged(nameof(FormId));
            }
        }
    }

    /// <summary>
    /// Nullable, so null can stand for no completed time. Because of NullValueHandling.Ignore, a
    /// JSON null leaves whatever the instance already held, and a null value is left out of the
    /// written JSON.
    /// </summary>
    [JsonProperty("CompletedTimeStamp", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public System.DateTimeOffset? CompletedTimeStamp
    {
        get => _completedTimeStamp;
        set
        {
            // The lifted != treats two nulls as equal and null against any value as different.
            // Clearing a set timestamp to null therefore notifies exactly once.
            if (_completedTimeStamp != value)
            {
                _completedTimeStamp = value;
                RaisePropertyChanged(nameof(CompletedTimeStamp));
            }
        }
    }

    /// <summary>
    /// Kept apart from CompletedTimeStamp; setting either one leaves the other untouched.
    /// </summary>
    [JsonProperty("CompletedTimeZone", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public string CompletedTimeZone
    {
        get => _completedTimeZone;
        set
        {
            // String != is ordinal and case-sensitive. Changing "ab" to "AB" counts as a change,
            // and so does changing null to the empty string, so each raises a notification.
            if (_completedTimeZone != value)
            {
                _completedTimeZone = value;
                RaisePropertyChanged(nameof(CompletedTimeZone));
            }
        }
    }

    /// <summary>
    /// Unlike CompletedTimeStamp this is non-nullable. A JSON null is skipped through
    /// NullValueHandling.Ignore instead of being converted, and the previous value stays.
    /// </summary>
    [JsonProperty("ClientCreatedTimeStamp", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public System.DateTimeOffset ClientCreatedTimeStamp
    {
        get => _clientCreatedTimeStamp;
        set
        {
            // DateTimeOffset equality compares instants, not offsets. With 10:00+02:00 stored,
            // assigning 08:00+00:00 compares equal, so the guard keeps the stored value with its
            // +02:00 offset and raises nothing. This holds for every timestamp setter here.
            if (_clientCreatedTimeStamp != value)
            {
                _clientCreatedTimeStamp = value;
                RaisePropertyChanged(nameof(ClientCreatedTimeStamp));
            }
        }
    }

    [JsonProperty("ClientCreatedTimeZone", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public string ClientCreatedTimeZone
    {
        get => _clientCreatedTimeZone;
        set
        {
            if (_clientCreatedTimeZone != value)
            {
                _clientCreatedTimeZone = value;
                RaisePropertyChanged(nameof(ClientCreatedTimeZone));
            }
        }
    }

    [JsonProperty("Author", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public string Author
    {
        get => _author;
        set
        {
            if (_author != value)
            {
                _author = value;
                RaisePropertyChanged(nameof(Author));
            }
        }
    }

    /// <summary>
    /// A plain int, so a submission without ModifiedBy reads as 0, and a missing value cannot be
    /// told apart from an explicit 0.
    /// </summary>
    [JsonProperty("ModifiedBy", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public int ModifiedBy
    {
        get => _modifiedBy;
        set
        {
            if (_modifiedBy != value)
            {
                _modifiedBy = value;
                RaisePropertyChanged(nameof(ModifiedBy));
            }
        }
    }

    [JsonProperty("FormVersion", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public int FormVersion
    {
        get => _formVersion;
        set
        {
            if (_formVersion != value)
            {
                _formVersion = value;
                RaisePropertyChanged(nameof(FormVersion));
            }
        }
    }

    /// <summary>
    /// Non-nullable like ClientCreatedTimeStamp, so an absent value reads as
    /// DateTimeOffset.MinValue.
    /// </summary>
    [JsonProperty("UploadedTimeStamp", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public System.DateTimeOffset UploadedTimeStamp
    {
        get => _uploadedTimeStamp;
        set
        {
            if (_uploadedTimeStamp != value)
            {
                _uploadedTimeStamp = value;
                RaisePropertyChanged(nameof(UploadedTimeStamp));
            }
        }
    }

    [JsonProperty("UploadedTimeZone", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public string UploadedTimeZone
    {
        get => _uploadedTimeZone;
        set
        {
            if (_uploadedTimeZone != value)
            {
                _uploadedTimeZone = value;
                RaisePropertyChanged(nameof(UploadedTimeZone));
            }
        }
    }

    /// <summary>
    /// ClientModifiedTimeStamp and ClientSubmittedTimeStamp are nullable. Each is paired with its
    /// own zone string that follows the same guarded-setter pattern.
    /// </summary>
    [JsonProperty("ClientModifiedTimeStamp", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public System.DateTimeOffset? ClientModifiedTimeStamp
    {
        get => _clientModifiedTimeStamp;
        set
        {
            if (_clientModifiedTimeStamp != value)
            {
                _clientModifiedTimeStamp = value;
                RaisePropertyChanged(nameof(ClientModifiedTimeStamp));
            }
        }
    }

    [JsonProperty("ClientModifiedTimeZone", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public string ClientModifiedTimeZone
    {
        get => _clientModifiedTimeZone;
        set
        {
            if (_clientModifiedTimeZone != value)
            {
                _clientModifiedTimeZone = value;
                RaisePropertyChanged(nameof(ClientModifiedTimeZone));
            }
        }
    }

    [JsonProperty("ClientSubmittedTimeStamp", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public System.DateTimeOffset? ClientSubmittedTimeStamp
    {
        get => _clientSubmittedTimeStamp;
        set
        {
            if (_clientSubmittedTimeStamp != value)
            {
                _clientSubmittedTimeStamp = value;
                RaisePropertyChanged(nameof(ClientSubmittedTimeStamp));
            }
        }
    }

    [JsonProperty("ClientSubmittedTimeZone", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public string ClientSubmittedTimeZone
    {
        get => _clientSubmittedTimeZone;
        set
        {
            if (_clientSubmittedTimeZone != value)
            {
                _clientSubmittedTimeZone = value;
                RaisePropertyChanged(nameof(ClientSubmittedTimeZone));
            }
        }
    }

    /// <summary>
    /// A payload that omits IsDeleted leaves the flag false, and a JSON null leaves it unchanged.
    /// </summary>
    [JsonProperty("IsDeleted", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public bool IsDeleted
    {
        get => _isDeleted;
        set
        {
            if (_isDeleted != value)
            {
                _isDeleted = value;
                RaisePropertyChanged(nameof(IsDeleted));
            }
        }
    }

    /// <summary>
    /// This nullable id is paired with FileFromSiteDataCollectorName. The two are set separately,
    /// so one can be null while the other holds a value.
    /// </summary>
    [JsonProperty("FileFromSiteDataCollectorId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public int? FileFromSiteDataCollectorId
    {
        get => _fileFromSiteDataCollectorId;
        set
        {
            if (_fileFromSiteDataCollectorId != value)
            {
                _fileFromSiteDataCollectorId = value;
                RaisePropertyChanged(nameof(FileFromSiteDataCollectorId));
            }
        }
    }

    [JsonProperty("FileFromSiteDataCollectorName", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public string FileFromSiteDataCollectorName
    {
        get => _fileFromSiteDataCollectorName;
        set
        {
            if (_fileFromSiteDataCollectorName != value)
            {
                _fileFromSiteDataCollectorName = value;
                RaisePropertyChanged(nameof(FileFromSiteDataCollectorName));
            }
        }
    }

    [JsonProperty("UploadStatus", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public string UploadStatus
    {
        get => _uploadStatus;
        set
        {
            if (_uploadStatus != value)
            {
                _uploadStatus = value;
                RaisePropertyChanged(nameof(UploadStatus));
            }
        }
    }

    /// <summary>
    /// AssignedTo and AssignedBy are nullable ints, so a submission can carry null here instead of
    /// 0. Each has its own name, timestamp and time-zone property below, none of which is updated
    /// when this one changes.
    /// </summary>
    [JsonProperty("AssignedTo", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public int? AssignedTo
    {
        get => _assignedTo;
        set
        {
            if (_assignedTo != value)
            {
                _assignedTo = value;
                RaisePropertyChanged(nameof(AssignedTo));
            }
        }
    }

    [JsonProperty("AssignedBy", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public int? AssignedBy
    {
        get => _assignedBy;
        set
        {
            if (_assignedBy != value)
            {
                _assignedBy = value;
                RaisePropertyChanged(nameof(AssignedBy));
            }
        }
    }

    [JsonProperty("AssignedByName", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public string AssignedByName
    {
        get => _assignedByName;
        set
        {
            if (_assignedByName != value)
            {
                _assignedByName = value;
                RaisePropertyChanged(nameof(AssignedByName));
            }
        }
    }

    [JsonProperty("AssignedToName", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public string AssignedToName
    {
        get => _assignedToName;
        set
        {
            if (_assignedToName != value)
            {
                _assignedToName = value;
                RaisePropertyChanged(nameof(AssignedToName));
            }
        }
    }

    /// <summary>
    /// Each assignment timestamp is nullable and set independently of its zone string, so a
    /// timestamp can be present while its zone is null, or the reverse.
    /// </summary>
    [JsonProperty("AssignedByTimeStamp", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public System.DateTimeOffset? AssignedByTimeStamp
    {
        get => _assignedByTimeStamp;
        set
        {
            if (_assignedByTimeStamp != value)
            {
                _assignedByTimeStamp = value;
                RaisePropertyChanged(nameof(AssignedByTimeStamp));
            }
        }
    }

    [JsonProperty("AssignedByTimeZone", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public string AssignedByTimeZone
    {
        get => _assignedByTimeZone;
        set
        {
            if (_assignedByTimeZone != value)
            {
                _assignedByTimeZone = value;
                RaisePropertyChanged(nameof(AssignedByTimeZone));
            }
        }
    }

    [JsonProperty("AssignedToTimeStamp", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public System.DateTimeOffset? AssignedToTimeStamp
    {
        get => _assignedToTimeStamp;
        set
        {
            if (_assignedToTimeStamp != value)
            {
                _assignedToTimeStamp = value;
                RaisePropertyChanged(nameof(AssignedToTimeStamp));
            }
        }
    }

    [JsonProperty("AssignedToTimeZone", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public string AssignedToTimeZone
    {
        get => _assignedToTimeZone;
        set
        {
            if (_assignedToTimeZone != value)
            {
                _assignedToTimeZone = value;
                RaisePropertyChanged(nameof(AssignedToTimeZone));
            }
        }
    }

    /// <summary>
    /// A nullable Guid, so null stays distinct from every Guid value, Guid.Empty included.
    /// </summary>
    [JsonProperty("AssignedToGroupId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public System.Guid? AssignedToGroupId
    {
        get => _assignedToGroupId;
        set
        {
            if (_assignedToGroupId != value)
            {
                _assignedToGroupId = value;
                RaisePropertyChanged(nameof(AssignedToGroupId));
            }
        }
    }


    /// <summary>
    /// Nullable, so null and 0 are distinct: changing null to 0 counts as a change and raises a
    /// notification.
    /// </summary>
    [JsonProperty("AssignedToSortOrder", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public int? AssignedToSortOrder
    {
        get => _assignedToSortOrder;
        set
        {
            if (_assignedToSortOrder != value)
            {
                _assignedToSortOrder = value;
                RaisePropertyChanged(nameof(AssignedToSortOrder));
            }
        }
    }

    /// <summary>
    /// RevisionNumber and FormVersion are both non-nullable ints, so each defaults to 0 when absent
    /// from the JSON.
    /// </summary>
    [JsonProperty("RevisionNumber", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public int RevisionNumber
    {
        get => _revisionNumber;
        set
        {
            if (_revisionNumber != value)
            {
                _revisionNumber = value;
                RaisePropertyChanged(nameof(RevisionNumber));
            }
        }
    }

    [JsonProperty("IsDraftAfterSubmission", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public bool IsDraftAfterSubmission
    {
        get => _isDraftAfterSubmission;
        set
        {
            if (_isDraftAfterSubmission != value)
            {
                _isDraftAfterSubmission = value;
                RaisePropertyChanged(nameof(IsDraftAfterSubmission));
            }
        }
    }

    /// <summary>
    /// This attribute and the two that follow omit NullValueHandling. Null handling for
    /// IsLinkedAppChild and the two static reference ids therefore follows the serializer's own
    /// settings. Under Newtonsoft's defaults, a null Guid is written as an explicit null rather
    /// than left out.
    /// </summary>
    [JsonProperty("IsLinkedAppChild", Required = Required.Default)]
    public bool IsLinkedAppChild
    {
        get => _isLinkedAppChild;
        set
        {
            if (_isLinkedAppChild != value)
            {
                _isLinkedAppChild = value;
                RaisePropertyChanged(nameof(IsLinkedAppChild));
            }
        }
    }

    [JsonProperty("LinkedAppParentSubmissionStaticReferenceId", Required = Required.Default)]
    public Guid? LinkedAppParentSubmissionStaticReferenceId
    {
        get => _linkedAppParentSubmissionStaticReferenceId;
        set
        {
            if (_linkedAppParentSubmissionStaticReferenceId != value)
            {
                _linkedAppParentSubmissionStaticReferenceId = value;
                RaisePropertyChanged(nameof(LinkedAppParentSubmissionStaticReferenceId));
            }
        }
    }

    /// <summary>
    /// Backing fields for the two static reference id properties. They are declared among the
    /// properties rather than at the top, which C# allows and which changes nothing at run time.
    /// </summary>
    private Guid? _linkedAppParentSubmissionStaticReferenceId;
    private Guid? _formSubmissionStaticReferenceId;

    /// <summary>
    /// This property is separate from FormSubmissionReferenceId and is stored and notified
    /// independently. It is nullable, while that one is not.
    /// </summary>
    [JsonProperty("FormSubmissionStaticReferenceId", Required = Required.Default)]
    public Guid? FormSubmissionStaticReferenceId
    {
        get => _formSubmissionStaticReferenceId;
        set
        {
            if (_formSubmissionStaticReferenceId != value)
            {
                _formSubmissionStaticReferenceId = value;
                RaisePropertyChanged(nameof(FormSubmissionStaticReferenceId));
            }
        }
    }
}
