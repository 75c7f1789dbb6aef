using System.Runtime.CompilerServices;
using HeadlessHost;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LantaVia.Tests;

/// <summary>The headless platform, installed once for every test on a fresh data folder.</summary>
static class TestPlatform
{
    static readonly string root = Path.Combine(Path.GetTempPath(), "lantavia-tests-" + Environment.ProcessId);

    [ModuleInitializer]
    internal static void Install()
    {
        HeadlessPlatform.Install(root);
        Environment.CurrentDirectory = AppContext.BaseDirectory;
    }

    public static void ClearStorage() => SecureStorage.Default.RemoveAll();
}
