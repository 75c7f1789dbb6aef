using LantaVia.ApiService.NetworkModels;

namespace LantaVia.MiscField.Interfaces;

/// <summary>
/// The signed-in user's info, kept in memory for the pages once it is read from the database.
/// </summary>
public interface IUserInfoContainer
{
    UserInfo getUserInfo();

    MirrorTestInfo getMirrorTestInfo();
}
