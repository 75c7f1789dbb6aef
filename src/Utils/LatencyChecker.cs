using System.Diagnostics;
using System.Text.Json;

namespace LantaVia.Utils;

/// <summary>Measures the video mirrors and keeps the fastest that answers.</summary>
public class LatencyChecker
{
    private readonly HttpClient _httpClient;
    private string _bestUrl;

    public LatencyChecker(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    /// <summary>
    /// GETs each mirror in turn and keeps the fastest one that answers with success. Each failure is
    /// reported through onError(logTextError, jsonText, message) when logToServer is true. A mirror
    /// slower than minLatencyMs (when above 0) is reported as too slow, but still counts for the
    /// choice, so the fastest answering mirror is kept even when none is under the bound.
    /// </summary>
    public async Task LogBestVideoUrlAsync(List<string> mirrors, bool logToServer, int minLatencyMs, Func<string, string, string, Task> onError)
    {
        string best = null;
        long bestMs = long.MaxValue;
        foreach (var url in mirrors)
        {
            string error = null;
            var watch = Stopwatch.StartNew();
            try
            {
                using var response = await _httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
                if (!response.IsSuccessStatusCode)
                {
                    error = $"HTTP {(int)response.StatusCode}";
                }
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            var ms = watch.ElapsedMilliseconds;
            if (error == null && ms < bestMs)
            {
                best = url;
                bestMs = ms;
            }
            if (error == null && minLatencyMs > 0 && ms > minLatencyMs)
            {
                error = $"too slow: over {minLatencyMs} ms";
            }
            if (error != null && logToServer)
            {
                var json = JsonSerializer.Serialize(new { url, error, latency = ms });
                await onError($"Mirror {url} failed: {error}", json, "Video mirror check failed");
            }
        }
        _bestUrl = best;
    }

    public string GetBestUrl() => _bestUrl;
}
