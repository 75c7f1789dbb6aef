/*
 * Log upload endpoints. The presigned URL and the JSON log entries go through
 * BaseApiService.SendAsync, while UploadLogFiles PUTs a file straight to the presigned URL with
 * its own error handling.
 */
using System.Net.Http.Json;
using LantaVia.ApiService.NetworkModels;
using LantaVia.Config;
using LantaVia.Factory;
using LantaVia.Storage;

namespace LantaVia.ApiService.NetworkServices;

public class UserLogApiService(Configs configs, ISmallDataStorage smallDataStorage, DatabaseFactory factory) : BaseApiService(configs, smallDataStorage, factory)
{
    public Task<Resource<PresignedUrl>> GetFileUploadPresignedUrl() => SendAsync<PresignedUrl>(HttpMethod.Get, "api/v1/logs/upload-url/");

    /// <summary>
    /// The log is serialized with JsonContent's default options, not with the snake-case
    /// JsonOptions.
    /// </summary>
    public Task<Resource<object>> SendLog(object log) => SendAsync<object>(HttpMethod.Post, "api/v1/logs/", JsonContent.Create(log));

    /// <summary>
    /// The presigned URL is the storage service's own, so the file goes there directly and not
    /// through the pinned client.
    /// </summary>
    public async Task<Resource<bool>> UploadLogFiles(string filePath, string url)
    {
        try
        {
            // A fresh client per upload, disposed once the PUT completes.
            using var client = new HttpClient();
            await using var file = File.OpenRead(filePath);
            var response = await client.PutAsync(url, new StreamContent(file));
            // A failed status becomes its code in the message, e.g. a 403 gives "Upload failed
            // (403)".
            return response.IsSuccessStatusCode ? Resource<bool>.Success(true) : Resource<bool>.Error($"Upload failed ({(int)response.StatusCode})");
        }
        catch (Exception ex)
        {
            // Exceptions, including a missing file, return the raw exception text without the
            // rewording that SendAsync applies.
            return Resource<bool>.Error(ex.Message);
        }
    }
}
