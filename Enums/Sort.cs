/*
 * Sort direction; NotSet comes last, so default(Sort) is Ascending, not NotSet.
 */
namespace MitaNex.Mobile.Enums;

public enum Sort
{
    Ascending,
    Descending,
    NotSet
}
