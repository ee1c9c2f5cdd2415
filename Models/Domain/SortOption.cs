/*
 * Describes one sort rule: field and property names, a Sort direction and a control type.
 */
using MitaNex.Mobile.Enums;

namespace MitaNex.Mobile.Models.Domain;

public class SortOption
{
    public string FieldName { get; set; }

    public string PropertyName { get; set; }

    public Sort SortOrder { get; set; }

    public DataCollectorControlType SortType { get; set; }
}
