/*
 * Stores an optional maximum length for video field validation as a nullable column in its own
 * SQLite table.
 */
using MitaNex.Mobile.Models.Database.Base;

namespace MitaNex.Mobile.Models.Database;

[Serializable]
[SQLite.Table("DataCollectorFieldVideoValidation")]
public class DataCollectorFieldVideoValidation : DataCollectorFieldValidationBase
{
    public int? MaxLength { get; set; }
}
