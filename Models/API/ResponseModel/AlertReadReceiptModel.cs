/*
 * Read receipt for one alert: its ID, an optional read time and that time's zone name.
 */
namespace MitaNex.Mobile.Models.API.ResponseModel;

public class AlertReadReceiptModel : BaseResponseModel
{
    public int AlertId { get; set; }

    public DateTime? ReadTimeStamp { get; set; }

    public string ReadTimeZone { get; set; }
}
