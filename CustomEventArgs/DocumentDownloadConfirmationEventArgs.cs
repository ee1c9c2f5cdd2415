/*
 * Event data holding how many documents a download confirmation covers.
 */
using System;

namespace MitaNex.Mobile.CustomEventArgs
{
    public class DocumentDownloadConfirmationEventArgs : EventArgs
    {
        public int NumberOfDocuments { get; set; }
    }
}
