/*
 * Plain auto-property description of a global data field, with flags for multiple and cascading
 * selection. None of its setters notify.
 */
using System;

namespace MitaNex.Mobile.Models.API.ResponseModel
{
    public class GlobalDataFieldModel : BaseResponseModel
    {
        public int GlobalDataFieldId { get; set; }
        public int Version { get; set; }
        public string Title { get; set; }
        public bool AllowMultipleSelect { get; set; }
        public Guid ReferenceId { get; set; }
        public bool IsCascadingSelect { get; set; }
    }
}
