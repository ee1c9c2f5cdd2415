// Stand-in for MAUI Essentials: IEmail.
namespace Microsoft.Maui.ApplicationModel.Communication;

public interface IEmail
{
    bool IsComposeSupported { get; }

    Task ComposeAsync(EmailMessage message);
}
