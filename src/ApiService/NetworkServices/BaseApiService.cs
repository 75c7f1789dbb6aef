/*
 * Sends every service request through ApiClient's client for the configured API URL and folds the
 * answer into a Resource. A success body is read as T. A 412 body is read as ErrorResponse, passed
 * to HandlePreconditionFailed, and its message is either shown or masked. Any other status takes
 * its message from GetLogoutMessage before LogoutUserIfInvalidToken runs. Any exception becomes an
 * Error carrying the reworded exception text.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using LantaVia.ApiService.NetworkModels;
using LantaVia.Config;
using LantaVia.Extenstions;
using LantaVia.Factory;
using LantaVia.Storage;

namespace LantaVia.ApiService.NetworkServices;

/// <summary>
/// Sends the services' requests through ApiClient and turns the answer into a Resource: a 401
/// logs the user out, a 412 goes to HandlePreconditionFailed, a failed connection is reworded.
/// </summary>
public abstract class BaseApiService(Configs configs, ISmallDataStorage smallDataStorage, DatabaseFactory factory)
{
    /// <summary>
    /// SnakeCaseLower maps names such as Publish_date_time to publish_date_time, and
    /// case-insensitivity also lets the lowercase UserInfo names match.
    /// </summary>
    protected static readonly JsonSerializerOptions JsonOptions = new() { PropertyNameCaseInsensitive = true, PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower };

    protected async Task<Resource<T>> SendAsync<T>(HttpMethod method, string path, HttpContent content = null)
    {
        try
        {
            var client = ApiClient.GetHttpClient(configs.AppConfig.ApiUrl);
            var response = await client.SendAsync(new HttpRequestMessage(method, path) { Content = content });
            if (response.IsSuccessStatusCode)
            {
                // A body of JSON null gives a Success whose Data is null.
                return Resource<T>.Success(await response.Content.ReadFromJsonAsync<T>(JsonOptions));
            }

            if (response.StatusCode == HttpStatusCode.PreconditionFailed)
            {
                var error = await response.Content.ReadFromJsonAsync<ErrorResponse>(JsonOptions);
                await error.HandlePreconditionFailed();
                // If ShouldMaskError holds for the code, a fixed text replaces the server's
                // message. If the body is null, the whole expression falls to false and the
                // message is null.
                return Resource<T>.Error(error?.Code.ShouldMaskError() ?? false ? "This device needs your attention" : error?.Data?.Message);
            }

            // The message is taken before the logout step runs. The default text carries the
            // status, e.g. a 500 gives "Request failed (500)".
            var message = response.GetLogoutMessage($"Request failed ({(int)response.StatusCode})");
            await response.LogoutUserIfInvalidToken(smallDataStorage, factory);
            return Resource<T>.Error(message);
        }
        catch (Exception ex)
        {
            // This also catches a success body that fails to parse as T, turning it into an Error.
            return Resource<T>.Error(ex.Message.ModifyServerError());
        }
    }
}
