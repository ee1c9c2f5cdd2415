// Stand-in for Syncfusion.Maui.ImageEditor: ImageSavingEventArgs, the encoded image about to be saved (cancellable).
using System.ComponentModel;

namespace Syncfusion.Maui.ImageEditor;

public class ImageSavingEventArgs : CancelEventArgs
{
    internal ImageSavingEventArgs(Stream imageStream)
    {
        ImageStream = imageStream;
    }

    public Stream ImageStream { get; }
}
