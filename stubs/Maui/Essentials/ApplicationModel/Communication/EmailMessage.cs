// Stand-in for MAUI Essentials: EmailMessage, a message the app hands to the mail app.
namespace Microsoft.Maui.ApplicationModel.Communication;

public class EmailMessage
{
    public EmailMessage()
    {
    }

    public EmailMessage(string subject, string body, params string[] to)
    {
        Subject = subject;
        Body = body;
        To = to?.ToList() ?? new List<string>();
    }

    public string Subject { get; set; }

    public string Body { get; set; }

    public EmailBodyFormat BodyFormat { get; set; }

    public List<string> To { get; set; } = new();

    public List<string> Cc { get; set; } = new();

    public List<EmailAttachment> Attachments { get; set; } = new();
}
