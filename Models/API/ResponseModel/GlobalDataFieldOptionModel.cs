/*
 * Plain auto-property option record, tied to a global data field through GlobalDataFieldId, with
 * its own sort order, reference id and deletion flag.
 */
using System;

namespace MitaNex.Mobile.Models.API.ResponseModel
{
    public class GlobalDataFieldOptionModel : BaseResponseModel
    {
        public int GlobalDataFieldOptionId { get; set; }
        public int GlobalDataFieldId { get; set; }
        public int SortOrder { get; set; }
        public string Title { get; set; }
        public Guid ReferenceId { get; set; }
        public bool IsDeleted { get; set; }
        public string? PdfUrl { get; set; }
    }
}
