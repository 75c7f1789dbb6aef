using LantaVia.ApiService.NetworkModels;
using LantaVia.Factory;
using LantaVia.MiscField.Interfaces;
using LantaVia.Utils;

namespace LantaVia.MiscField;

public class UserInfoContainer(DatabaseFactory factory, LatencyChecker latencyChecker) : IUserInfoContainer
{
    private UserInfo userInfo;

    public UserInfo getUserInfo() => userInfo;

    /// <summary>
    /// The mirror that the app's latency check kept, or null while none was measured or answered.
    /// </summary>
    public MirrorTestInfo getMirrorTestInfo() => latencyChecker.GetBestUrl() is string bestUrl ? new MirrorTestInfo { BestUrl = bestUrl } : null;

    /// <summary>
    /// Fills the container from the local database.
    /// </summary>
    public async Task LoadAsync()
    {
        var db = await factory.GetDatabaseInstance();
        userInfo = await db.GetUserInfoAsync();
    }
}

public class MirrorTestInfo
{
    public string BestUrl { get; set; }
}
