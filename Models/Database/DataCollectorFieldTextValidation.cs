/*
 * Stores optional minimum and maximum lengths for text field validation as nullable columns in
 * their own SQLite table.
 */
using MitaNex.Mobile.Models.Database.Base;

namespace MitaNex.Mobile.Models.Database;

[Serializable]
[SQLite.Table("DataCollectorFieldTextValidation")]
public class DataCollectorFieldTextValidation : DataCollectorFieldValidationBase
{
    public int? MinLength { get; set; }

    public int? MaxLength { get; set; }
}
