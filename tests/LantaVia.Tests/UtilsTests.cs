/*
 * Tests three utilities on their own. CloseChildProcesses must end a LiveClasses program started
 * by the test. LogFileCompressor must zip only the three newest log files, one still held open for
 * writing, into a file named with the given id. LatencyChecker must keep the mirror that answers
 * as its best URL and report the one that does not.
 */
using System.Diagnostics;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using LantaVia.Utils;

namespace LantaVia.Tests;

public class UtilsTests
{
    [Fact]
    public void CloseChildProcessesEndsLiveClasses()
    {
        using var process = Process.Start(Path.Combine(AppContext.BaseDirectory, "LiveClasses", "LiveClasses.exe"));
        GenericUtils.CloseChildProcesses();
        var exited = process.WaitForExit(5000);
        if (!exited)
        {
            // Killing on timeout keeps a stuck process from outliving the test before the
            // assertion fails.
            process.Kill();
        }
        Assert.True(exited);
    }

    [Fact]
    public async Task LogFileCompressorZipsTheLatestLogs()
    {
        var dir = Directory.CreateDirectory(LogFileCompressor.LogDirectory);
        foreach (var file in dir.GetFiles())
        {
            file.Delete();
        }
        for (int i = 0; i < 4; i++)
        {
            var path = Path.Combine(dir.FullName, $"log{i}.txt");
            File.WriteAllText(path, $"line {i}");
            // Write times 10, 9, 8 and 7 minutes ago give log0 to log3 a fixed age order.
            File.SetLastWriteTimeUtc(path, DateTime.UtcNow.AddMinutes(i - 10)); // log0 is the oldest
        }
        // The newest file is held open as the logger holds it.
        using var open = new FileStream(Path.Combine(dir.FullName, "log3.txt"), FileMode.Append, FileAccess.Write, FileShare.Read);

        // The id 42 becomes the zip name's prefix, followed by an underscore.
        var zipPath = await new LogFileCompressor().CompressAndSaveLatestLogsAndReturnPath("42", LogFileCompressor.CompressLogMode.Silent);

        Assert.StartsWith("42_", Path.GetFileName(zipPath));
        using var zip = ZipFile.OpenRead(zipPath);
        // log0, the oldest, is left out; names are sorted because the order inside the zip is not
        // asserted.
        Assert.Equal(["log1.txt", "log2.txt", "log3.txt"], zip.Entries.Select(e => e.Name).Order());
        foreach (var entry in zip.Entries)
        {
            // Name[3] is the digit in logN.txt, so each entry must hold the line written to its
            // own file.
            Assert.Equal($"line {entry.Name[3]}", new StreamReader(entry.Open()).ReadToEnd());
        }
    }

    [Fact]
    public async Task LatencyCheckerKeepsTheAnsweringMirrorAndReportsTheOther()
    {
        // Port 0 lets the system choose a free port, which is released again so HttpListener can
        // take it.
        var tcp = new TcpListener(IPAddress.Loopback, 0);
        tcp.Start();
        var good = $"http://127.0.0.1:{((IPEndPoint)tcp.LocalEndpoint).Port}/";
        tcp.Stop();
        using var listener = new HttpListener();
        listener.Prefixes.Add(good);
        listener.Start();
        // Answers one request with an empty response.
        _ = Task.Run(async () => (await listener.GetContextAsync()).Response.Close());
        const string refused = "http://127.0.0.1:1/";
        var reports = new List<string>();
        Func<string, string, string, Task> onError = (text, json, title) =>
        {
            reports.Add(json);
            return Task.CompletedTask;
        };
        var checker = new LatencyChecker(new HttpClient());

        // With both URLs checked, the answering one becomes best and exactly one report names the
        // refused one.
        await checker.LogBestVideoUrlAsync([refused, good], true, 10000, onError);
        Assert.Equal(good, checker.GetBestUrl());
        Assert.Contains(refused, Assert.Single(reports));

        // With only the refused URL the best becomes null, and this call adds no report.
        await checker.LogBestVideoUrlAsync([refused], false, 10000, onError);
        Assert.Null(checker.GetBestUrl());
        Assert.Single(reports);
    }
}
