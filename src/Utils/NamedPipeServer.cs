using System.Collections.Concurrent;
using System.IO.Pipes;
using System.Text;

namespace LantaVia.Utils;

/// <summary>
/// Serves one line of text to each client of a named pipe until stopped, or until a newer server
/// of the same pipe starts, so a program started later never reads older text. On Linux and macOS
/// .NET maps the pipe name to a Unix domain socket.
/// </summary>
public class NamedPipeServer
{
    private static readonly ConcurrentDictionary<string, NamedPipeServer> Serving = new();
    private readonly string _pipeName;
    private readonly CancellationTokenSource _stop = new();

    public NamedPipeServer(string pipeName)
    {
        _pipeName = pipeName;
    }

    public async Task StartServerAsync(string message)
    {
        Serving.AddOrUpdate(_pipeName, this, (name, earlier) =>
        {
            earlier.StopServer();
            return this;
        });
        var bytes = Encoding.UTF8.GetBytes(message + "\n");
        while (!_stop.IsCancellationRequested)
        {
            try
            {
                await using var server = new NamedPipeServerStream(_pipeName, PipeDirection.Out,
                    NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                await server.WaitForConnectionAsync(_stop.Token);
                await server.WriteAsync(bytes, _stop.Token);
                await server.FlushAsync();
                // Windows drops unread data when the server end closes; Unix sockets keep it.
                if (OperatingSystem.IsWindows())
                {
                    server.WaitForPipeDrain();
                }
            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch (IOException)
            {
                // The client left early, or the pipe name is still held: try again.
                await Task.Delay(100);
            }
        }
    }

    /// <summary>
    /// Cancels the wait; the pending server stream is disposed as the wait ends. Safe to call twice.
    /// </summary>
    public void StopServer()
    {
        _stop.Cancel();
    }
}
