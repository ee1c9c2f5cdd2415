extern alias server;
using Microsoft.Maui.ApplicationModel;
using MitaNex.Host;
using ServerHost = server::MitaNex.Server.ServerHost;

namespace MitaNex.Mobile.Tests;

/// <summary>
/// The server replacement on 127.0.0.1 and the app started by the console host on a new device, driven with the host's commands.
/// </summary>
public sealed class AppSession : IDisposable
{
    private AppSession(ServerHost server, DeviceHost device, string home)
    {
        Server = server;
        Device = device;
        Home = home;
    }

    public ServerHost Server { get; }

    public DeviceHost Device { get; private set; }

    public string Home { get; private set; }

    public static AppSession Start(string seedPath = null)
    {
        var server = ServerHost.StartAsync("http://127.0.0.1:0", seedPath).GetAwaiter().GetResult();
        var home = Directory.CreateTempSubdirectory("mitanex-device-").FullName;
        Environment.SetEnvironmentVariable("MITANEX_HOME", home);
        return new AppSession(server, DeviceHost.Start(server.ApiUrl), home);
    }

    /// <summary>The app on a new device against the same server, as another user's phone (this device's app quits).</summary>
    public void NewDevice()
    {
        Device.Execute("quit");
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
        while (HeadlessScreen.Dialogs.FirstOrDefault()?.Buttons.SequenceEqual(["OK"]) == true)
        {
            screen = Run("answer OK");
        }
        return screen;
    }

    /// <summary>Lets the app work until the screen shows the text, as a user waits for it; returns the screen.</summary>
    public string WaitFor(string text)
    {
        Assert.True(HeadlessMainThread.RunUntil(() => ScreenPrinter.Print(Application.Current, keepMessages: true).Contains(text)),
            $"'{text}' never showed on\n{ScreenPrinter.Print(Application.Current, keepMessages: true)}");
        return Run("show");
    }

    /// <summary>Waits for the app's own work, letting its main thread run meanwhile (as the device would).</summary>
    public T Wait<T>(Task<T> task)
    {
        Assert.True(HeadlessMainThread.RunUntil(() => task.IsCompleted), "the app did not finish in time");
        return task.GetAwaiter().GetResult();
    }

    public void Dispose()
    {
        Device.Execute("quit");
        Task.Run(() => Server.DisposeAsync().AsTask()).GetAwaiter().GetResult();
    }
}
