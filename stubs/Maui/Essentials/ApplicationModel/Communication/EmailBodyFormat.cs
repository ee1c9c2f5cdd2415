// Stand-in for MAUI Essentials: EmailBodyFormat.
namespace Microsoft.Maui.ApplicationModel.Communication;

public enum EmailBodyFormat
{
    PlainText,
    Html,
}
