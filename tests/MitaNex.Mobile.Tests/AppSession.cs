extern alias server;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using MitaNex.Host;
using ServerHost = server::MitaNex.Server.ServerHost;

namespace MitaNex.Mobile.Tests;

/// <summary>
/// The server replacement on 127.0.0.1 and the app started by the console host on a new device, driven with the host's commands.
/// </summary>
public sealed class AppSession : IDisposable
{
    /// <summary>
    /// True only for a session started from a seed. The class fixture's server must outlive each
    /// test, so such a session does not dispose it.
    /// </summary>
    private readonly bool _ownsServer;

    private AppSession(ServerHost server, bool ownsServer)
    {
        Server = server;
        _ownsServer = ownsServer;
        // Device is still null here, so NewDevice skips its quit step.
        NewDevice();
    }

    public ServerHost Server { get; }

    public DeviceHost Device { get; private set; }

    public string Home { get; private set; }

    /// <summary>A server of its own (seeded from seedPath) and the app on a new phone.</summary>
    public static AppSession Start(string seedPath = null)
    {
        // The variable lives for the whole process, so a tablet idiom set by an earlier test would
        // carry over if it were not cleared here.
        Environment.SetEnvironmentVariable("MITANEX_IDIOM", null);
        // Port 0 lets the system pick a free port.
        return new AppSession(ServerHost.StartAsync("http://127.0.0.1:0", seedPath).GetAwaiter().GetResult(), true);
    }

    /// <summary>The app on a new device (a phone, or a tablet when idiom is "Tablet") against the test class's server.</summary>
    public static AppSession Start(AppServer server, string idiom = null)
    {
        // This must be set before the constructor starts the app.
        Environment.SetEnvironmentVariable("MITANEX_IDIOM", idiom);
        return new AppSession(server.Host, false);
    }

    /// <summary>The app on a new device against the same server, as another user's phone (this device's app quits).</summary>
    public void NewDevice()
    {
        Device?.Execute("quit");
        // Each device gets a new temporary folder. MITANEX_HOME must point at it before Restart
        // starts the app.
        Home = Directory.CreateTempSubdirectory("mitanex-device-").FullName;
        Environment.SetEnvironmentVariable("MITANEX_HOME", Home);
        Restart();
    }

    /// <summary>Opens the app again on the same device, as the user does after it closed.</summary>
    public void Restart() => Device = DeviceHost.Start(Server.ApiUrl);

    /// <summary>Runs the commands as a user types them to the host; returns the screen after the last one.</summary>
    public string Run(params string[] commands)
    {
        var screen = string.Empty;
        foreach (var command in commands)
        {
            screen = Device.Execute(command);
            // A crash fails the test at the command that caused it, not at a later assertion.
            Assert.DoesNotContain("crash:", screen);
        }
        return screen;
    }

    public string SignIn(string user = "jane.smith", string password = "Field2026!")
    {
        Run($"type UsernameEntry {user}", $"type PasswordEntry {password}", "tap SignInButton");
        // the home page syncs with the server as it opens: let it finish as a user would wait for it
        Assert.True(HeadlessMainThread.RunUntil(() => !ScreenPrinter.Print(Application.Current, keepMessages: true).Contains("(working...)")), "the first sync did not finish");
        // the sync warning and the new documents notice are acknowledged
        var screen = Run("answer OK");
        // The first OK is answered unconditionally, so at least one dialog must follow the first
        // sync. The loop stops at any dialog offering more than OK.
        while (HeadlessScreen.Dialogs.FirstOrDefault()?.Buttons.SequenceEqual(["OK"]) == true)
        {
            screen = Run("answer OK");
        }
        return screen;
    }

    /// <summary>Lets the app work until the screen shows the text, as a user waits for it; returns the screen.</summary>
    public string WaitFor(string text, int maxMs = 30000)
    {
        Assert.True(HeadlessMainThread.RunUntil(() => ScreenPrinter.Print(Application.Current, keepMessages: true).Contains(text), maxMs),
            $"'{text}' never showed on\n{ScreenPrinter.Print(Application.Current, keepMessages: true)}");
        return Run("show");
    }

    /// <summary>Waits for the app's own work, letting its main thread run meanwhile (as the device would).</summary>
    public T Wait<T>(Task<T> task)
    {
        // Blocking on the task alone would stop the main thread, and a task that needs that thread
        // would never finish.
        Assert.True(HeadlessMainThread.RunUntil(() => task.IsCompleted), "the app did not finish in time");
        return task.GetAwaiter().GetResult();
    }

    /// <summary>Opens an app of the home list; unread alerts are read first, as the app asks.</summary>
    public string OpenApp(string app)
    {
        var screen = Run($"tap {app}");
        if (!screen.Contains("alert: \"Alerts\""))
        {
            return screen;
        }
        var alerts = int.Parse(System.Text.RegularExpressions.Regex.Match(Run("answer OK"), @"\[AllAlertsList\] list, (\d+)").Groups[1].Value);
        for (var row = 0; row < alerts; row++)
        {
            Run($"item AllAlertsList {row}");
        }
        // Only on a phone is back needed before tapping the app again.
        if (DeviceInfo.Idiom == DeviceIdiom.Phone)
        {
            Run("back");
        }
        return Run($"tap {app}");
    }

    /// <summary>From a Site Inspection list on a phone: a new record with its mandatory answers (the Nth site, Yes, a signature) submitted.</summary>
    public void SubmitSiteInspection(string date, int site, string inspector)
    {
        Run("toolbar New", "tap Inspection date: *", $"answer {date}", "tap Site: *", $"item optionsList {site}", $"type Inspector {inspector}",
            "tap Is the site safe to work?: *", "item optionsList 0", "tap Inspector signature: *", "draw imageEditor 10,10 40,40", "tap Done",
            "tap Submit", "answer Submit");
    }

    public void Dispose()
    {
        Device.Execute("quit");
        Environment.SetEnvironmentVariable("MITANEX_IDIOM", null);
        if (_ownsServer)
        {
            // Task.Run keeps DisposeAsync off this thread's synchronization context while the call
            // blocks on it.
            Task.Run(() => Server.DisposeAsync().AsTask()).GetAwaiter().GetResult();
        }
    }
}

/// <summary>One server replacement for the tests of a class, each on a new device (xunit's class fixture).</summary>
public sealed class AppServer : IDisposable
{
    /// <summary>
    /// Started once per test class, on a port chosen by the system.
    /// </summary>
    public ServerHost Host { get; } = ServerHost.StartAsync("http://127.0.0.1:0").GetAwaiter().GetResult();

    public void Dispose() => Task.Run(() => Host.DisposeAsync().AsTask()).GetAwaiter().GetResult();
}
