/*
 * Pairs a page reference id with the form reference id it belongs to. Its guarded setters call
 * RaisePropertyChanged only on an actual change.
 */
using System;
using Newtonsoft.Json;

namespace MitaNex.Mobile.Models.API.ResponseModel;

public class PageModel : BaseResponseModel
{
    private System.Guid _formReferenceId;
    private System.Guid _pageReferenceId;

    /// <summary>
    /// Both ids are non-nullable Guids. Keys missing from the JSON leave them at their default, and
    /// a JSON null is skipped through NullValueHandling.Ignore rather than assigned.
    /// </summary>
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

    [JsonProperty("PageReferenceId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public System.Guid PageReferenceId
    {
        get => _pageReferenceId;
        set
        {
            if (_pageReferenceId != value)
            {
                _pageReferenceId = value;
                RaisePropertyChanged(nameof(PageReferenceId));
            }
        }
    }
}
