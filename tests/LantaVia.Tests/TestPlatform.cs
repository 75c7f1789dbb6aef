using System.Runtime.CompilerServices;
using HeadlessHost;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LantaVia.Tests;

/// <summary>
/// The headless platform on a fresh data folder, and one app session against the stand-in server
/// on the sample data, shared by every test of the run (the app's HTTP client is one per process).
/// </summary>
static class TestPlatform
{
    static readonly string root = Path.Combine(Path.GetTempPath(), "lantavia-tests-" + Environment.ProcessId);

    static readonly Lazy<HostSession> session = new(() =>
        Task.Run(() => HostSession.StartAsync(root, Path.Combine(AppContext.BaseDirectory, "sample-data.json"))).GetAwaiter().GetResult());

    public static HostSession Session => session.Value;

    [ModuleInitializer]
    internal static void Install()
    {
        Environment.CurrentDirectory = AppContext.BaseDirectory;
        HeadlessPlatform.Install(root);
    }

    public static T Get<T>() => (T)Session.Services.GetService(typeof(T));
}
