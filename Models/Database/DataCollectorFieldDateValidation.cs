/*
 * Stores a field's optional date offsets; the key and the indexed field reference come from the
 * shared validation base.
 */
using MitaNex.Mobile.Models.Database.Base;

namespace MitaNex.Mobile.Models.Database;

public class DataCollectorFieldDateValidation : DataCollectorFieldValidationBase
{
    public int? AfterOffsetInDays { get; set; }

    public int? BeforeOffsetInDays { get; set; }
}
