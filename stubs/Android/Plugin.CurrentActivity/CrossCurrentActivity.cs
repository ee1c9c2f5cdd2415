// Stand-in for Plugin.CurrentActivity: the app imports the namespace but names none of it; CrossCurrentActivity is here so the using resolves.
namespace Plugin.CurrentActivity;

public static class CrossCurrentActivity
{
}
