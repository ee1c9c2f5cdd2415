// Stand-in for Mopups: MopupService, the app-wide popup navigation.
namespace Mopups.Services;

public static class MopupService
{
    public static IPopupNavigation Instance { get; } = new PopupNavigation();
}
