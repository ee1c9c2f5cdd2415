// Stand-in for the Android host: starts the app as Android would and reads the user's commands from standard input.
namespace MitaNex.Host;

public static class Program
{
    public static int Main()
    {
        var device = DeviceHost.Start(Environment.GetEnvironmentVariable("MITANEX_API_URL"));
        Console.WriteLine(device.Render());

        string line;
        while (!device.HasQuit && (line = Console.ReadLine()) != null)
        {
            if (string.IsNullOrWhiteSpace(line))
            {
                continue;
            }
            Console.WriteLine($"> {line}");
            Console.WriteLine(device.Execute(line));
        }
        return 0;
    }
}
