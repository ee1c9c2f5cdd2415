// Stand-in for Android.App.Application: the process-wide application object and its context.
using Android.Runtime;

namespace Android.App;

public class Application : Android.Content.Context
{
    private static Android.Content.Context _context;

    public Application()
    {
        _context = this;
    }

    /// <summary>
    /// Both arguments are ignored in this stub, unlike Xamarin.Android, where this constructor
    /// wraps the given Java handle as the application object.
    /// </summary>
    protected Application(IntPtr javaReference, JniHandleOwnership transfer)
        : this()
    {
    }

    public static Android.Content.Context Context => _context ??= new Android.Content.Context();

    public virtual void OnCreate()
    {
    }
}
