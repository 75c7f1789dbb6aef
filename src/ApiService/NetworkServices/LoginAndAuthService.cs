/*
 * Fetches the signed-in user's personal info through BaseApiService.SendAsync; App's start passes
 * this service to FetchUserInfo.
 */
using LantaVia.ApiService.NetworkModels;
using LantaVia.Config;
using LantaVia.Factory;
using LantaVia.Storage;

namespace LantaVia.ApiService.NetworkServices;

public class LoginAndAuthService(Configs configs, ISmallDataStorage smallDataStorage, DatabaseFactory factory) : BaseApiService(configs, smallDataStorage, factory)
{
    public Task<Resource<UserInfo>> GetPersonalInfo() => SendAsync<UserInfo>(HttpMethod.Get, "api/v1/user/personal-info/");
}
