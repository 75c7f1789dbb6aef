// Stand-in for the Windows platform host: runs the app without a screen against the stand-in
// server. Commands: go ROUTE | tap TEXT | type NAME TEXT | yes | no | offline | online | pick PATH | quit
namespace HeadlessHost;

public static class Program
{
    public static async Task Main(string[] args)
    {
        var dataDirectory = args.FirstOrDefault() ?? Path.Combine(Path.GetTempPath(), "LantaVia");
        var session = await HostSession.StartAsync(dataDirectory, Path.Combine(AppContext.BaseDirectory, "sample-data.json"));
        await Task.Delay(500);
        Console.WriteLine(session.Screen());
        for (string line; (line = Console.ReadLine()) != null && line != "quit";)
        {
            var (command, rest) = (line.Split(' ', 2)[0], line.Split(' ', 2).ElementAtOrDefault(1) ?? "");
            try
            {
                var done = command switch
                {
                    "go" => await Go(session, rest),
                    "tap" => session.Tap(rest),
                    "type" => session.Type(rest.Split(' ', 2)[0], rest.Split(' ', 2).ElementAtOrDefault(1) ?? ""),
                    "yes" or "no" => session.AnswerAlert(command == "yes"),
                    "offline" or "online" => HeadlessPlatform.Network.Online = command == "online",
                    "pick" => (HeadlessPlatform.FilePicker.NextPath = rest) != null,
                    _ => false
                };
                await Task.Delay(500);
                session.Hook();
                Console.WriteLine(done ? session.Screen() : $"(nothing done: {line})");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"(error: {ex.Message})");
            }
        }

        await session.Server.DisposeAsync();
    }

    static async Task<bool> Go(HostSession session, string route)
    {
        await session.GoToAsync(route);
        return true;
    }
}
