// Stand-in for CommunityToolkit.Maui.Core: ToastDuration, how long a toast stays on screen.
namespace CommunityToolkit.Maui.Core;

public enum ToastDuration
{
    Short,
    Long,
}
