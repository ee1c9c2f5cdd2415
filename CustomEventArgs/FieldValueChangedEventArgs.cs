/*
 * Event data for a changed form field. The constructor sets the field and its reference id.
 * SectionReferenceId stays null until a caller assigns it.
 */
using System;
using MitaNex.Mobile.Models.Domain.Forms;

namespace MitaNex.Mobile.CustomEventArgs
{
    public class FieldValueChangedEventArgs : EventArgs
    {
        public FieldValueChangedEventArgs(string fieldReferenceId, Field field)
        {
            FieldReferenceId = fieldReferenceId;
            Field = field;
        }

        public string SectionReferenceId { get; set; }

        public string FieldReferenceId { get; set; }

        public Field Field { get; set; }
    }
}
