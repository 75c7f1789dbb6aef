/*
 * Keeps the small values in the platform's SecureStorage under fixed keys, all stored as text.
 * Flags are written as "true" or "false", and the last log time is written in round-trip format.
 */
using System.Globalization;

namespace LantaVia.Storage;

/// <summary>
/// ISmallDataStorage on the platform's SecureStorage. A hardware id source reads as working until
/// it is set off.
/// </summary>
public class SecureSmallDataStorage : ISmallDataStorage
{
    public Task<string> GetToken() => SecureStorage.Default.GetAsync("token");

    public Task storeToken(string token) => SecureStorage.Default.SetAsync("token", token);

    public Task storePhoneNumber(string phoneNumber) => SecureStorage.Default.SetAsync("phone_number", phoneNumber);

    public Task<string> getPhoneNumber() => SecureStorage.Default.GetAsync("phone_number");

    public Task storeck(string ck) => SecureStorage.Default.SetAsync("ck", ck);

    /// <summary>
    /// Only a stored "false" reads as false; a missing key gives null, which reads as true.
    /// </summary>
    public async Task<bool> doesMoterboardIdWork() => await SecureStorage.Default.GetAsync("motherboard_id_works") != "false";

    public Task setDoesMoterboardIdWork(bool works) => SecureStorage.Default.SetAsync("motherboard_id_works", works ? "true" : "false");

    public async Task<bool> doesProcessorIdWork() => await SecureStorage.Default.GetAsync("processor_id_works") != "false";

    public Task setDoesProcessorIdWork(bool works) => SecureStorage.Default.SetAsync("processor_id_works", works ? "true" : "false");

    public Task<string> getUUID() => SecureStorage.Default.GetAsync("uuid");

    public Task storeUUID(string uuid) => SecureStorage.Default.SetAsync("uuid", uuid);

    public async Task<DateTime?> getLastLogSent()
    {
        var value = await SecureStorage.Default.GetAsync("last_log_sent");
        // RoundtripKind keeps the stored Kind, so a UTC time read back is still UTC.
        return value == null ? null : DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
    }

    /// <summary>
    /// The "o" format with the invariant culture writes text that the parse in getLastLogSent reads
    /// back exactly.
    /// </summary>
    public Task storeLastLogSent(DateTime time) => SecureStorage.Default.SetAsync("last_log_sent", time.ToString("o", CultureInfo.InvariantCulture));

    /// <summary>
    /// RemoveAll clears every key, including the token, the UUID and the hardware flags, which then
    /// read as working again.
    /// </summary>
    public void ClearStorage() => SecureStorage.Default.RemoveAll();
}
