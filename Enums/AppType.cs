/*
 * App categories: values below 100 are the main app types, and values from 100 up are document
 * types.
 */
namespace MitaNex.Mobile.Enums;

public enum AppType
{
    #region Main AppType
    NotSet = 0,
    DataCollector = 1,
    DocumentDistributor = 2,
    #endregion

    #region Document Type
    UnreadDocument = 100,
    FavouriteDocument = 101,
    Alert = 102,
    Inbox = 103
    #endregion
}
