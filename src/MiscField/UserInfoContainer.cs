using LantaVia.ApiService.NetworkModels;
using LantaVia.Factory;
using LantaVia.MiscField.Interfaces;

namespace LantaVia.MiscField;

public class UserInfoContainer(DatabaseFactory factory) : IUserInfoContainer
{
    private UserInfo userInfo;

    public UserInfo getUserInfo() => userInfo;

    /// <summary>
    /// No mirror test result is kept between runs, so the mirrors are measured again.
    /// </summary>
    public MirrorTestInfo getMirrorTestInfo() => null;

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
