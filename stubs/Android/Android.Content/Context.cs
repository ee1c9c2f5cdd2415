// Stand-in for Android.Content.Context: the app's way to its folders on the device's storage.
namespace Android.Content;

public class Context
{
    public Java.IO.File GetExternalFilesDir(string type)
    {
        var path = Path.Combine(Android.OS.Environment.StorageRoot, "android", "files");

        if (!string.IsNullOrEmpty(type))
        {
            path = Path.Combine(path, type);
        }

        Directory.CreateDirectory(path);

        return new Java.IO.File(path);
    }
}
