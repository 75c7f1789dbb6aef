/*
 * Fetches the home page announcements through BaseApiService.SendAsync. If the answer lacks the
 * field, the Resource holds an empty list.
 */
using LantaVia.ApiService.NetworkModels;
using LantaVia.Config;
using LantaVia.Factory;
using LantaVia.Storage;

namespace LantaVia.ApiService.NetworkServices;

public class HomePageApiService(Configs configs, ISmallDataStorage smallDataStorage, DatabaseFactory factory) : BaseApiService(configs, smallDataStorage, factory)
{
    public Task<Resource<OnlyAnnouncements>> GetAnnouncementData() => SendAsync<OnlyAnnouncements>(HttpMethod.Get, "api/v1/home/announcements/");
}
