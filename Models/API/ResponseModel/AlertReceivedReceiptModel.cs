/*
 * Received receipt for one alert. The timestamp is a non-nullable DateTime, so an unset value
 * reads as DateTime.MinValue.
 */
namespace MitaNex.Mobile.Models.API.ResponseModel;

public class AlertReceivedReceiptModel : BaseResponseModel
{
    public int AlertId { get; set; }

    public DateTime ReceivedTimeStamp { get; set; }

    public string ReceivedTimeZone { get; set; }
}
