using LantaVia.ApiService.NetworkServices;

namespace LantaVia.Utils;

/// <summary>
/// Sends errors and notes to the server's log. Sending never throws: a log that can't be sent is
/// dropped.
/// </summary>
public class ServerLogger(UserLogApiService logApiService)
{
    public Task LogError(string title, string message, string stack) =>
        logApiService.SendLog(new { title, message, stack, level = "error" });

    public Task LogNormalMessage(string message) =>
        logApiService.SendLog(new { title = "info", message, level = "info" });
}
