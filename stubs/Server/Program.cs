// Stand-in for the ordering server and the support-chat service: command-line entry point.
namespace StandIn.Server;

public static class Program
{
    public static void Main(string[] args)
    {
        var url = "http://127.0.0.1:5080";
        string state = null;
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--urls") url = args[i + 1];
            if (args[i] == "--state") state = args[i + 1];
        }
        using var app = StandInServer.Start(url, state);
        Console.WriteLine($"stand-in server listening on {url}, state in {StandInServer.StateDirOf(app)}");
        app.WaitForShutdown();
    }
}
