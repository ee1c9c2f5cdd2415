/*
 * Defines the request body assigning a form to a user by their IDs.
 */
namespace MitaNex.Mobile.Models.API.RequestModel;

public class DataCollectorAssignmentRequestModel
{
    public int FormId { get; set; }

    public int UserId { get; set; }
}
