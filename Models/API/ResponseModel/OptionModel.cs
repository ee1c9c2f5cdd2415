/*
 * Describes one selectable option, tied to a form and a field by reference ids, with a title, a
 * value and an optional sort position. Each property stores into a private field and calls
 * RaisePropertyChanged only when the new value differs. JSON nulls are skipped on read and left
 * out on write.
 */
using System;
using Newtonsoft.Json;

namespace MitaNex.Mobile.Models.API.ResponseModel;

public class OptionModel : BaseResponseModel
{ 
    private System.Guid _optionReferenceId;
    private System.Guid _fieldReferenceId;
    private System.Guid _formReferenceId;
    /// <summary>
    /// Nullable, so an option without a sort position stays null rather than 0, and a move from
    /// null to 0 counts as a change that notifies.
    /// </summary>
    private int? _sortOrder;
    private string _title;
    private string _value;


    [JsonProperty("OptionReferenceId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public System.Guid OptionReferenceId
    {
        get => _optionReferenceId;
        set
        {
            if (_optionReferenceId != value)
            {
                _optionReferenceId = value;
                RaisePropertyChanged(nameof(OptionReferenceId));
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

    [JsonProperty("SortOrder", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public int? SortOrder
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

    [JsonProperty("Title", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public string Title
    {
        get => _title;
        set
        {
            if (_title != value)
            {
                _title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }
    }

    /// <summary>
    /// Title and Value are independent strings compared ordinally. Setting one never changes the
    /// other, and a change in letter case alone is treated as a new value.
    /// </summary>
    [JsonProperty("Value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public string Value
    {
        get => _value;
        set
        {
            if (_value != value)
            {
                _value = value;
                RaisePropertyChanged(nameof(Value));
            }
        }
    }
}
