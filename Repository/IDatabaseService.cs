using MitaNex.Mobile.Interfaces;

namespace MitaNex.Mobile.Repository;

/// <summary>
/// Initialisation takes a username, matching IStorageService.GetDatabasePath, and Database has a
/// public setter.
/// </summary>
public interface IDatabaseService
{
    /// <summary>
    /// Gets or sets the database.
    /// </summary>
    /// <value>
    /// The database.
    /// </value>
    IDatabase Database { get; set; }

    /// <summary>
    /// Initializes the database.
    /// </summary>
    Task InitDatabase(string username);

    /// <summary>
    /// Closes the database.
    /// </summary>
    void CloseDatabase();
}
