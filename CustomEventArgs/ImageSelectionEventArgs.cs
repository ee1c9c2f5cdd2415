/*
 * Event data naming a selected image file and its index.
 */
using System;

namespace MitaNex.Mobile.CustomEventArgs
{
    public class ImageSelectionEventArgs : EventArgs
    {
        public string ImageFileName { get; set; }
        public int Index { get; set; }
    }
}
