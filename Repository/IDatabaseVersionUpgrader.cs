namespace MitaNex.Mobile.Repository;
/// <summary>
/// Exposes only an upgrade to the latest version, not to a chosen one.
/// </summary>
public interface IDatabaseVersionUpgrader
{
    /// <summary>
    /// Upgrades to latest version.
    /// </summary>
    Task UpgradeToLatestAsync();
}
