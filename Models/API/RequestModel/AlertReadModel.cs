/*
 * Defines the request body reporting when an alert was read and in which time zone.
 */
namespace MitaNex.Mobile.Models.API.RequestModel;

public class AlertReadModel
{
    public int AlertId { get; set; }

    public DateTime ReadTimeStamp { get; set; }

    public string ReadTimeZone { get; set; }
}
