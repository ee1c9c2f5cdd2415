// Stand-in for Android.Net: the app imports the namespace but names none of its types; ConnectivityManager is here so the using resolves.
namespace Android.Net;

public sealed class ConnectivityManager
{
    private ConnectivityManager()
    {
    }
}
