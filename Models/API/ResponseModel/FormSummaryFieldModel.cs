/*
 * Links a form summary entry to a field reference, with a sort position. It uses the same guarded
 * setters as FormSubmissionModel, calling RaisePropertyChanged only when a value actually changes.
 */
using Newtonsoft.Json;

namespace MitaNex.Mobile.Models.API.ResponseModel;

public class FormSummaryFieldModel : BaseResponseModel
{
    private System.Guid _formSummaryFieldReferenceId;
    private System.Guid _fieldReferenceId;

    /// <summary>
    /// Declared without an access modifier, so it is private like the other backing fields.
    /// SortOrder is a non-nullable int, so a missing key reads as 0 and cannot be told apart from
    /// an explicit 0.
    /// </summary>
    int _sortOrder;

    [JsonProperty("FormSummaryFieldReferenceId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public System.Guid FormSummaryFieldReferenceId
    {
        get => _formSummaryFieldReferenceId;
        set
        {
            if (_formSummaryFieldReferenceId != value)
            {
                _formSummaryFieldReferenceId = value;
                RaisePropertyChanged(nameof(FormSummaryFieldReferenceId));
            }
        }
    }

    [JsonProperty("FieldReferenceId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public System.Guid FieldReferenceId
    {
        get => _fieldReferenceId;
        set
        {
            if (_fieldReferenceId != value)
            {
                _fieldReferenceId = value;
                RaisePropertyChanged(nameof(FieldReferenceId));
            }
        }
    }

    [JsonProperty("SortOrder", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public int SortOrder
    {
        get => _sortOrder;
        set
        {
            if (_sortOrder != value)
            {
                _sortOrder = value;
                RaisePropertyChanged(nameof(SortOrder));
            }
        }
    }
}
