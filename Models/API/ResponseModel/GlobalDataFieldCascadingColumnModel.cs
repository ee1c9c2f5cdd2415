/*
 * Plain auto-property record for a cascading column of a global data field, with no change
 * notification.
 */
namespace MitaNex.Mobile.Models.API.ResponseModel
{
    public class GlobalDataFieldCascadingColumnModel : BaseResponseModel
    {
        public int GlobalDataFieldCascadingColumnId { get; set; }
        public int GlobalDataFieldId { get; set; }
        public int SortOrder { get; set; }
        public string Title { get; set; }
    }
}
