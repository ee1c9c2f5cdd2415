// Stand-in for Android.Provider: the app imports the namespace but names none of its types; MediaStore is here so the using resolves.
namespace Android.Provider;

public static class MediaStore
{
}
