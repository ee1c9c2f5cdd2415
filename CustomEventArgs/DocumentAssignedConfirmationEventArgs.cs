/*
 * Event data holding how many documents an assignment confirmation covers.
 */
using System;

namespace MitaNex.Mobile.CustomEventArgs
{
    public class DocumentAssignedConfirmationEventArgs : EventArgs
    {
        public int NumberOfDocuments { get; set; }
    }
}
