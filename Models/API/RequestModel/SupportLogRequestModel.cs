namespace MitaNex.Mobile.Models.API.RequestModel;

/// <summary>
/// Defines the request body uploading a support log file for a user, with its content held in
/// memory.
/// </summary>
public class SupportLogRequestModel
{
    public string Username { get; set; }

    public string FileName { get; set; }

    public string MimeType { get; set; }

    public byte[] Content { get; set; }
}
