// Stand-in for the device's outside world: what the host gives the device (its position, the next photo or video
// the camera / gallery returns) and what the app handed to other apps (mails, opened links, shares).
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Devices.Sensors;

namespace Microsoft.Maui.Devices;

public static class HeadlessDevice
{
    private static readonly object _lock = new();
    private static readonly Queue<string> _pickedFiles = new();
    private static readonly List<EmailMessage> _sentEmails = new();
    private static readonly List<string> _openedUris = new();
    private static readonly List<ShareRequestBase> _sharedItems = new();
    private static Location _currentLocation;

    /// <summary>The device's position; null means no fix. Setting a position reports it to the app if it listens.</summary>
    public static Location CurrentLocation
    {
        get
        {
            lock (_lock)
            {
                return _currentLocation;
            }
        }
        set
        {
            lock (_lock)
            {
                _currentLocation = value;
            }
            Geolocation.OnLocationSet(value);
        }
    }

    public static IReadOnlyList<EmailMessage> SentEmails
    {
        get
        {
            lock (_lock)
            {
                return _sentEmails.ToArray();
            }
        }
    }

    public static IReadOnlyList<string> OpenedUris
    {
        get
        {
            lock (_lock)
            {
                return _openedUris.ToArray();
            }
        }
    }

    public static IReadOnlyList<ShareRequestBase> SharedItems
    {
        get
        {
            lock (_lock)
            {
                return _sharedItems.ToArray();
            }
        }
    }

    /// <summary>The next photo or video capture / pick returns a copy of this file (several queued files are taken in order).</summary>
    public static void QueuePickedFile(string path)
    {
        var fullPath = Path.GetFullPath(path);
        if (!File.Exists(fullPath))
        {
            throw new FileNotFoundException("The file to pick does not exist.", fullPath);
        }
        lock (_lock)
        {
            _pickedFiles.Enqueue(fullPath);
        }
    }

    /// <summary>Forgets the position, the queued files and what was handed to other apps.</summary>
    public static void Reset()
    {
        lock (_lock)
        {
            _currentLocation = null;
            _pickedFiles.Clear();
            _sentEmails.Clear();
            _openedUris.Clear();
            _sharedItems.Clear();
        }
    }

    internal static string TakePickedFile()
    {
        lock (_lock)
        {
            return _pickedFiles.TryDequeue(out var path) ? path : null;
        }
    }

    internal static void RecordEmail(EmailMessage message)
    {
        lock (_lock)
        {
            _sentEmails.Add(message);
        }
    }

    internal static void RecordOpenedUri(Uri uri)
    {
        lock (_lock)
        {
            _openedUris.Add(uri.IsAbsoluteUri ? uri.AbsoluteUri : uri.OriginalString);
        }
    }

    internal static void RecordShare(ShareRequestBase request)
    {
        lock (_lock)
        {
            _sharedItems.Add(request);
        }
    }

    /// <summary>Delivers a device event as Android does, through the main looper (at once when no main thread is attached).</summary>
    internal static void Raise(Action raise)
    {
        if (HeadlessMainThread.IsAttached)
        {
            HeadlessMainThread.Post(raise);
        }
        else
        {
            raise();
        }
    }
}
