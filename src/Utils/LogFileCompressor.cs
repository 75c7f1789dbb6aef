using System.IO.Compression;

namespace LantaVia.Utils;

public class LogFileCompressor
{
    public enum CompressLogMode { Silent }

    /// <summary>Folder of the app's log files; the Serilog file sink writes here.</summary>
    public static string LogDirectory => Path.Combine(FileSystem.Current.AppDataDirectory, "Logs");

    /// <summary>
    /// Zips the 3 newest log files into the cache folder as {id}_{timestamp}.zip and returns its
    /// path. Silent shows no UI. Files a logger still holds open are read with FileShare.ReadWrite.
    /// </summary>
    public async Task<string> CompressAndSaveLatestLogsAndReturnPath(string id, CompressLogMode mode)
    {
        var files = Directory.CreateDirectory(LogDirectory).GetFiles()
            .OrderByDescending(f => f.LastWriteTimeUtc).Take(3);
        var zipPath = Path.Combine(FileSystem.Current.CacheDirectory, $"{id}_{DateTime.Now:yyyyMMdd_HHmmssfff}.zip");
        await using var zipStream = new FileStream(zipPath, FileMode.Create);
        using var zip = new ZipArchive(zipStream, ZipArchiveMode.Create);
        foreach (var file in files)
        {
            await using var source = new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            await using var entry = zip.CreateEntry(file.Name).Open();
            await source.CopyToAsync(entry);
        }
        return zipPath;
    }
}
