/*
 * A document in a folder; it adds nothing to the properties of ValidDateRangeDocumentModel.
 */
namespace MitaNex.Mobile.Models.API.ResponseModel;

public class FolderDocument : ValidDateRangeDocumentModel
{
}
