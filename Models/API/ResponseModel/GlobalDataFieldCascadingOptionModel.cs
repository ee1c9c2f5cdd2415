/*
 * Plain auto-property record for a cascading option. ParentOptionId is nullable so an option can
 * lack a parent, while ColumnId and the other ints default to 0.
 */
using System;

namespace MitaNex.Mobile.Models.API.ResponseModel
{
    public class GlobalDataFieldCascadingOptionModel : BaseResponseModel
    {
        public int GlobalDataFieldCascadingOptionId { get; set; }
        public int GlobalDataFieldId { get; set; }
        public Guid OptionReferenceId { get; set; }
        public int ColumnId { get; set; }
        public int? ParentOptionId { get; set; }
        public bool IsNotInListOption { get; set; }
        public int SortOrder { get; set; }
        public string PdfUrl { get; set; }
    }
}
