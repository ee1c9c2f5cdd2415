/*
 * Observable list entry for an app; only its name and new item count notify bindings. Equality
 * covers type, ID, name, visibility and count, while the hash uses type and ID alone.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using MitaNex.Mobile.Enums;

namespace MitaNex.Mobile.Models.Domain;

public class AppListItem : ObservableObject, IEquatable<AppListItem>
{
    private string _appName;
    private int _newItemCount;

    public AppType AppType { get; set; }

    public int AppID { get; set; }

    public string AppName
    {
        get => _appName;
        set => SetProperty(ref _appName, value);
    }

    public int SortOrder { get; set; }

    public bool PrimaryDataCollector { get; set; }

    public bool IsPositionFixed { get; set; }

    /// <summary>
    /// Entries start visible unless set otherwise.
    /// </summary>
    public bool IsVisible { get; set; } = true;

    public bool IsDocumentDistributor => AppType == AppType.DocumentDistributor;

    public int NewItemCount
    {
        get => _newItemCount;
        set => SetProperty(ref _newItemCount, value);
    }

    public bool Equals(AppListItem other)
    {
        // SortOrder, PrimaryDataCollector and IsPositionFixed are left out, so entries differing
        // only there are equal.
        return other is not null
            && AppType == other.AppType
            && AppID == other.AppID
            && AppName == other.AppName
            && IsVisible == other.IsVisible
            && NewItemCount == other.NewItemCount;
    }

    public override bool Equals(object obj)
    {
        return Equals(obj as AppListItem);
    }

    public override int GetHashCode()
    {
        // Type and ID are both compared by Equals, so equal entries hash alike; a changed name or
        // count keeps the hash but makes the entry unequal to its earlier state.
        return HashCode.Combine(AppType, AppID);
    }
}
