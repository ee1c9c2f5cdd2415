/*
 * Defines the request body reporting when an alert was received, with its time zone.
 */
namespace MitaNex.Mobile.Models.API.RequestModel;

public class AlertReceivedModel
{
    public int AlertId { get; set; }

    public DateTime ReceivedTimeStamp { get; set; }

    public string ReceivedTimeZone { get; set; }
}
