/*
 * Gives the sync state of a document; only Completed, valued two, exists.
 */
namespace MitaNex.Mobile.Enums;

public enum DocumentSynchronisationStatus
{
    Completed = 2
}
