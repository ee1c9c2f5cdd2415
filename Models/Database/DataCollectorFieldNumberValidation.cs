/*
 * Stores a field's optional number bounds and decimal places; the key and the indexed field
 * reference come from the shared validation base.
 */
using MitaNex.Mobile.Models.Database.Base;

namespace MitaNex.Mobile.Models.Database;

public class DataCollectorFieldNumberValidation : DataCollectorFieldValidationBase
{
    public decimal? MinValue { get; set; }

    public decimal? MaxValue { get; set; }

    public int? SetDecimalPlaces { get; set; }
}
