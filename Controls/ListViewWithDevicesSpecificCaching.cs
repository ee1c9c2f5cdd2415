namespace MitaNex.Mobile.Controls;

/// <summary>
/// The caching strategy can only be passed through the constructor, so it is fixed per instance.
/// </summary>
public class ListViewWithDevicesSpecificCaching : ListView
{
    /// <summary>
    /// This class uses the ListView caching strategy which is specific to each device.
    /// iOS uses the RecycleElement strategy, all other platforms use RetainElement.
    /// </summary>
    
    public ListViewWithDevicesSpecificCaching() :
    base(DeviceInfo.Current.Platform == DevicePlatform.iOS 
        ? ListViewCachingStrategy.RecycleElement 
        : ListViewCachingStrategy.RetainElement)
    {
    }
}
