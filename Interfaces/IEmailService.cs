/*
 * Defines email composition with either one optional file or a string dictionary of images, zipped
 * by default; each Create returns a bool.
 */
using System.Collections.Generic;
using System.ComponentModel.Design;

namespace MitaNex.Mobile.Interfaces
{
    public interface IEmailService
    {
        bool CanSendEmail { get; }

        bool Create(string subject, string bodyText, string bodyHtml, string filepath = null, string targetFilename = null);
        bool Create(string subject, string bodyText, string bodyHtml, IDictionary<string, string> imageFilesToAttach, bool zipAttachments = true);
    }
}
