// Stand-in for the Windows platform host: runs the app without a screen.
namespace HeadlessHost;

public static class Program
{
    public static void Main(string[] args)
    {
        HeadlessPlatform.Install(args.FirstOrDefault() ?? Path.Combine(Path.GetTempPath(), "LantaVia"));
    }
}
