// Stand-in for MAUI Essentials: EmailAttachment, a file attached to a message for the mail app.
using Microsoft.Maui.Storage;

namespace Microsoft.Maui.ApplicationModel.Communication;

/// <summary>
/// No Bcc list here, unlike MAUI's EmailMessage.
/// </summary>
public class EmailAttachment : FileBase
{
    public EmailAttachment(string fullPath)
        : base(fullPath)
    {
    }

    public EmailAttachment(string fullPath, string contentType)
        : base(fullPath, contentType)
    {
    }
}
