/*
 * Stores a field's optional time-picker start as a nullable int, rather than the TimeSpan used by
 * the API model.
 */
using MitaNex.Mobile.Models.Database.Base;

namespace MitaNex.Mobile.Models.Database;

public class DataCollectorFieldTimeValidation : DataCollectorFieldValidationBase
{
    public int? TimePickerInitialTimeInSeconds { get; set; }
}
