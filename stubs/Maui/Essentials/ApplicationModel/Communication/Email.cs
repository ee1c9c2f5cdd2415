// Stand-in for MAUI Essentials: Email. The message goes to "the mail app": recorded in HeadlessDevice.SentEmails.
using Microsoft.Maui.Devices;

namespace Microsoft.Maui.ApplicationModel.Communication;

public static class Email
{
    public static IEmail Default { get; } = new HeadlessEmail();

    private sealed class HeadlessEmail : IEmail
    {
        public bool IsComposeSupported => true;

        /// <summary>As on a device, each attachment must exist when the message is handed over.</summary>
        public Task ComposeAsync(EmailMessage message)
        {
            ArgumentNullException.ThrowIfNull(message);
            foreach (var attachment in message.Attachments ?? Enumerable.Empty<EmailAttachment>())
            {
                if (!File.Exists(attachment.FullPath))
                {
                    throw new FileNotFoundException("An email attachment does not exist.", attachment.FullPath);
                }
            }
            HeadlessDevice.RecordEmail(message);
            return Task.CompletedTask;
        }
    }
}
