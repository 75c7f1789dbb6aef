namespace LantaVia.Storage;

/// <summary>
/// Small values kept between runs: the session token, the user's phone and ck, the device id
/// sources that work, and when the logs were last sent.
/// </summary>
public interface ISmallDataStorage
{
    Task<string> GetToken();
    Task storeToken(string token);
    Task storePhoneNumber(string phoneNumber);
    Task<string> getPhoneNumber();
    Task storeck(string ck);
    Task<bool> doesMoterboardIdWork();
    Task setDoesMoterboardIdWork(bool works);
    Task<bool> doesProcessorIdWork();
    Task setDoesProcessorIdWork(bool works);
    Task<string> getUUID();
    Task storeUUID(string uuid);
    Task<DateTime?> getLastLogSent();
    Task storeLastLogSent(DateTime time);
    void ClearStorage();
}
