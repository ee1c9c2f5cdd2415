/*
 * Codes for the data collector field controls; no member has the values 5 or 6.
 */
namespace MitaNex.Mobile.Enums;

public enum DataCollectorControlType
{
    Text = 1,
    Date = 2,
    Time = 3,
    DateAndTime = 4,
    Select = 7,
    MultipleSelect = 8,
    Photo = 9,
    Note = 10,
    Number = 11,
    Currency = 12,
    SketchOrSignature = 13,
    Location = 14,
    GlobalDataField = 15,
    Timer = 16,
    Calculation = 17,
    SetValue = 18,
    DateCalculation = 19,
    Video = 20,
    /// <summary>
    /// These four are aliases that share the codes of the members they name, so each pair compares
    /// equal.
    /// </summary>
    SingleSelect = Select,
    MultiSelect = MultipleSelect,
    Notes = Note,
    Signature = SketchOrSignature
}
