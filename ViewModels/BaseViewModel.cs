using CommunityToolkit.Mvvm.ComponentModel;
using MitaNex.Mobile.Interfaces;
using MitaNex.Mobile.Repository;
using MitaNex.Mobile.Services.Interfaces;
using MitaNex.Mobile.Sync;

namespace MitaNex.Mobile.ViewModels;

/// <summary>
/// Base of the view models. Services are looked up through DependencyService on every access, not
/// held.
/// </summary>
public class BaseViewModel : ObservableObject
{
    #region Fields

    private bool _isBusy;
    private string _title;

    #endregion

    #region Properties

    public bool IsBusy
    {
        get => _isBusy;
        // SetProperty raises PropertyChanged only when the value actually changes.
        set => SetProperty(ref _isBusy, value);
    }

    public string Title
    {
        get => _title;
        set => SetProperty(ref _title, value);
    }

    /// <summary>
    /// This is whichever user database is open at the moment of access, so it changes after
    /// InitDatabase for another user.
    /// </summary>
    public IDatabase UserDatabase => DependencyService.Get<IDatabaseService>().Database;

    public IStorageService StorageService => DependencyService.Get<IStorageService>();

    public IToastService ToastService => DependencyService.Get<IToastService>();

    public SynchroniseService SyncService => DependencyService.Get<SynchroniseService>();

    /// <summary>
    /// The view model of the home page's app list, which the other screens refresh and sync through.
    /// </summary>
    public AppListViewModel RootViewModel => App.GetAppListViewModel();

    /// <summary>
    /// Only full internet access counts; local-only or constrained access is treated as offline.
    /// </summary>
    public bool HasInternetConnection => Connectivity.NetworkAccess == NetworkAccess.Internet;

    /// <summary>
    /// On an Android tablet the app is a flyout: pages show their own header instead of the navigation bar.
    /// </summary>
    public bool IsAndroidFlyout => DeviceInfo.Platform == DevicePlatform.Android && DeviceInfo.Idiom != DeviceIdiom.Phone;

    #endregion

    #region Methods

    /// <summary>
    /// Does nothing here; subclasses reload their data.
    /// </summary>
    public virtual void Refresh()
    {
    }

    #endregion
}
