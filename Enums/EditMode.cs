/*
 * Three edit states, implicitly numbered 0 for Create, 1 for View and 2 for Edit.
 */
namespace MitaNex.Mobile.Enums;

public enum EditMode
{
    Create,
    View,
    Edit
}
