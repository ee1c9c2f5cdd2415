// Stand-in for Android.Util: the app imports the namespace but calls none of it; Log is here so the using resolves.
namespace Android.Util;

public static class Log
{
}
