// Stand-in for the Windows platform host: the services a platform gives a MAUI app, done here
// without a screen. App data lives under one folder; secure storage is a file there.
using System.Reflection;
using System.Text.Json;
using Microsoft.Maui.Dispatching;

namespace HeadlessHost;

public static class HeadlessPlatform
{
    public static string DataDirectory { get; private set; }

    public static HostConnectivity Network { get; } = new();

    public static HostBrowser Browser { get; } = new();

    public static HostFilePicker FilePicker { get; } = new();

    /// <summary>Installs the dispatcher and the Essentials the app calls, on one data folder.</summary>
    public static void Install(string dataDirectory)
    {
        DataDirectory = Directory.CreateDirectory(dataDirectory).FullName;
        DispatcherProvider.SetCurrent(new HostDispatcherProvider());
        SetInternal(typeof(FileSystem), "SetCurrent", new HostFileSystem(DataDirectory));
        SetInternal(typeof(SecureStorage), "SetDefault", new FileSecureStorage(Path.Combine(DataDirectory, "secure.json")));
        SetInternal(typeof(Connectivity), "SetCurrent", Network);
        SetInternal(typeof(Browser), "SetDefault", Browser);
        SetInternal(typeof(FilePicker), "SetDefault", FilePicker);
        typeof(MainThread).GetMethod("SetCustomImplementation", BindingFlags.Static | BindingFlags.NonPublic)!
            .Invoke(null, new object[] { (Func<bool>)(() => true), (Action<Action>)(action => action()) });
    }

    internal static void SetInternal(Type type, string method, object implementation) =>
        type.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)!
            .Invoke(null, new[] { implementation });
}

class HostDispatcherProvider : IDispatcherProvider
{
    readonly HostDispatcher dispatcher = new();

    public IDispatcher GetForCurrentThread() => dispatcher;
}

/// <summary>Runs work at once on the calling thread: there is no UI thread to post to.</summary>
class HostDispatcher : IDispatcher
{
    public bool IsDispatchRequired => false;

    public bool Dispatch(Action action)
    {
        action();
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Task.Delay(delay).ContinueWith(_ => action());
        return true;
    }

    public IDispatcherTimer CreateTimer() => new HostTimer();
}

class HostTimer : IDispatcherTimer
{
    Timer timer;

    public TimeSpan Interval { get; set; }
    public bool IsRepeating { get; set; } = true;
    public bool IsRunning => timer != null;

    public event EventHandler Tick;

    public void Start() => timer = new Timer(_ =>
    {
        if (!IsRepeating) Stop();
        Tick?.Invoke(this, EventArgs.Empty);
    }, null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);

    public void Stop()
    {
        timer?.Dispose();
        timer = null;
    }
}

/// <summary>The network as the app sees it; the host can switch it off.</summary>
public class HostConnectivity : IConnectivity
{
    public bool Online { get; set; } = true;

    public NetworkAccess NetworkAccess => Online ? NetworkAccess.Internet : NetworkAccess.None;

    public IEnumerable<ConnectionProfile> ConnectionProfiles => Online ? new[] { ConnectionProfile.Ethernet } : Array.Empty<ConnectionProfile>();

    public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged { add { } remove { } }
}

/// <summary>A browser that prints the address it is asked to open.</summary>
public class HostBrowser : IBrowser
{
    public List<string> Opened { get; } = new();

    public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options)
    {
        Opened.Add(uri.ToString());
        Console.WriteLine($"(browser) {uri}");
        return Task.FromResult(true);
    }
}

/// <summary>A file picker that answers with the path set beforehand (typed in the host).</summary>
public class HostFilePicker : IFilePicker
{
    public string NextPath { get; set; }

    public Task<FileResult> PickAsync(PickOptions options) =>
        Task.FromResult(NextPath == null ? null : new FileResult(NextPath));

    public Task<IEnumerable<FileResult>> PickMultipleAsync(PickOptions options) =>
        Task.FromResult<IEnumerable<FileResult>>(NextPath == null ? Array.Empty<FileResult>() : new[] { new FileResult(NextPath) });
}

class HostFileSystem(string root) : IFileSystem
{
    public string AppDataDirectory => root;

    public string CacheDirectory => Directory.CreateDirectory(Path.Combine(root, "cache")).FullName;

    public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult<Stream>(File.OpenRead(filename));

    public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(filename));
}

/// <summary>Secure storage as a JSON file of the data folder.</summary>
class FileSecureStorage(string path) : ISecureStorage
{
    readonly object gate = new();

    Dictionary<string, string> Read() =>
        File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new();

    void Update(Action<Dictionary<string, string>> change)
    {
        lock (gate)
        {
            var values = Read();
            change(values);
            File.WriteAllText(path, JsonSerializer.Serialize(values));
        }
    }

    public Task<string> GetAsync(string key)
    {
        lock (gate)
            return Task.FromResult(Read().GetValueOrDefault(key));
    }

    public Task SetAsync(string key, string value)
    {
        Update(values => values[key] = value);
        return Task.CompletedTask;
    }

    public bool Remove(string key)
    {
        bool removed = false;
        Update(values => removed = values.Remove(key));
        return removed;
    }

    public void RemoveAll() => Update(values => values.Clear());
}
