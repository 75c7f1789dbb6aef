using System.Management;
using LantaVia.Storage;

namespace LantaVia.Utils;

/// <summary>
/// The device id sources: the board serial and the processor id through WMI (blank where WMI is
/// not there), and a generated id kept in storage as the last fallback.
/// </summary>
public class UniqueIdHelper
{
    public string GetMotherboardSerialNumber() => QueryWmi("SELECT SerialNumber FROM Win32_BaseBoard", "SerialNumber");

    public string GetProcessorId() => QueryWmi("SELECT ProcessorId FROM Win32_Processor", "ProcessorId");

    public async Task<string> getUUIDInLast(ISmallDataStorage storage)
    {
        var uuid = await storage.getUUID();
        if (string.IsNullOrWhiteSpace(uuid))
        {
            uuid = Guid.NewGuid().ToString();
            await storage.storeUUID(uuid);
        }

        return uuid;
    }

    private static string QueryWmi(string query, string property)
    {
        try
        {
            using var searcher = new ManagementObjectSearcher(query);
            foreach (ManagementObject item in searcher.Get())
            {
                var value = item[property]?.ToString()?.Trim();
                if (!string.IsNullOrEmpty(value))
                    return value;
            }
        }
        catch (Exception)
        {
            // WMI is Windows only; elsewhere the source is blank.
        }

        return "";
    }
}
