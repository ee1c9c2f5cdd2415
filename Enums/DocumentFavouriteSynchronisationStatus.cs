/*
 * Gives the sync state of a document favourite; only Completed, valued two, exists.
 */
namespace MitaNex.Mobile.Enums;

public enum DocumentFavouriteSynchronisationStatus
{
    Completed = 2
}
