// Stand-in for MAUI Essentials: MediaPickerOptions.
namespace Microsoft.Maui.Media;

public class MediaPickerOptions
{
    public string Title { get; set; }
}
