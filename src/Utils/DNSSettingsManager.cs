/*
 * Reads and switches the DNS servers of the machine's physical network adapters through the WMI
 * class Win32_NetworkAdapterConfiguration. GetActiveNetworkAdapters queries the IP-enabled adapter
 * configurations and drops any adapter whose description is empty or names a virtual, tunnel or
 * VPN device, and every read and write goes through that list. An adapter counts as using the
 * constant pair only when its first DNS server is CLOUDFLARE_PRIMARY, and ToggleDNS uses that
 * check to pick the opposite setting. Writes call SetDNSServerSearchOrder on each adapter and fold
 * the return codes into one DNSOperationResult, with Task.Run wrappers for callers that must not
 * block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace LantaVia.Utils;

public class DNSSettingsManager
{
    // Cloudflare DNS first, Google DNS second
    private const string CLOUDFLARE_PRIMARY = "1.1.1.1";
    private const string GOOGLE_SECONDARY = "8.8.8.8";

    /// <summary>
    /// Gets whether any network adapter is currently using Cloudflare DNS
    /// </summary>
    public static bool IsUsingCloudflare
    {
        get
        {
            try
            {
                var adapters = GetActiveNetworkAdapters();
                // True as soon as one filtered adapter has CLOUDFLARE_PRIMARY first; with no
                // adapters, Any returns false.
                return adapters.Any(adapter => IsAdapterUsingCloudflare(adapter));
            }
            catch
            {
                // A failed WMI query reads as not using the constant servers, so ToggleDNS then
                // tries SetCloudflareDNS.
                return false;
            }
        }
    }

    /// <summary>
    /// Gets a user-friendly description of the current DNS status
    /// </summary>
    public static string CurrentDNSDescription
    {
        get
        {
            try
            {
                // One adapter with CLOUDFLARE_PRIMARY first is enough for the whole machine to be
                // reported this way, even if other adapters still use servers from DHCP.
                if (IsUsingCloudflare)
                    return "Cloudflare DNS (1.1.1.1) - Fast & Secure";
                
                return "Automatic DNS (ISP Default)";
            }
            catch
            {
                return "Unable to determine DNS settings";
            }
        }
    }

    /// <summary>
    /// Toggles DNS between Cloudflare and Automatic
    /// </summary>
    public static DNSOperationResult ToggleDNS()
    {
        // The choice rests on a fresh query, so two calls in a row switch back and forth.
        return IsUsingCloudflare ? SetAutomaticDNS() : SetCloudflareDNS();
    }

    /// <summary>
    /// Sets DNS to Cloudflare (1.1.1.1), with Google (8.8.8.8) second
    /// </summary>
    public static DNSOperationResult SetCloudflareDNS()
    {
        try
        {
            var adapters = GetActiveNetworkAdapters();
            
            // If every adapter was filtered out as virtual, nothing is changed and an error is
            // returned.
            if (!adapters.Any())
            {
                return DNSOperationResult.CreateError("No active network adapters found");
            }

            // success becomes true once any single adapter accepts the change, so one success
            // outweighs failures on the others; lastError keeps only the message from the last
            // adapter that failed.
            bool success = false;
            string lastError = "";

            foreach (var adapter in adapters)
            {
                try
                {
                    // The order matters because IsAdapterUsingCloudflare checks only the first
                    // entry.
                    var dnsServers = new[] { CLOUDFLARE_PRIMARY, GOOGLE_SECONDARY };
                    // InvokeMethod takes the method's arguments as an object array, so the string
                    // array is wrapped in one; the WMI method returns a uint status code boxed as
                    // object.
                    var result = adapter.InvokeMethod("SetDNSServerSearchOrder", new object[] { dnsServers });
                    
                    // A return of 1 also means the change was applied, pending a restart.
                    if ((uint)result == 0 || (uint)result == 1)
                    {
                        success = true;
                    }
                    else
                    {
                        // For example, a return of 91 gives the access-denied text, and if no
                        // later adapter fails it ends up in the error message.
                        lastError = GetErrorMessage((uint)result);
                    }
                }
                catch (Exception ex)
                {
                    // An exception on one adapter is kept as its message, and the loop moves on to
                    // the next adapter.
                    lastError = ex.Message;
                }
            }

            if (success)
            {
                return DNSOperationResult.CreateSuccess("DNS switched to Cloudflare successfully");
            }
            else
            {
                return DNSOperationResult.CreateError($"Failed to set Cloudflare DNS: {lastError}");
            }
        }
        catch (Exception ex)
        {
            // Reached when the adapter query itself fails; the exception is kept on the result.
            return DNSOperationResult.CreateError("Error accessing network settings", ex);
        }
    }

    /// <summary>
    /// Sets DNS to Automatic (DHCP)
    /// </summary>
    public static DNSOperationResult SetAutomaticDNS()
    {
        try
        {
            var adapters = GetActiveNetworkAdapters();
            
            if (!adapters.Any())
            {
                return DNSOperationResult.CreateError("No active network adapters found");
            }

            bool success = false;
            string lastError = "";

            foreach (var adapter in adapters)
            {
                try
                {
                    // A null search order clears the static servers, so the adapter takes its DNS
                    // servers from DHCP again.
                    var result = adapter.InvokeMethod("SetDNSServerSearchOrder", new object[] { null });
                    
                    // This uses the same rule as SetCloudflareDNS: 0 and 1 count as applied.
                    if ((uint)result == 0 || (uint)result == 1)
                    {
                        success = true;
                    }
                    else
                    {
                        lastError = GetErrorMessage((uint)result);
                    }
                }
                catch (Exception ex)
                {
                    lastError = ex.Message;
                }
            }

            if (success)
            {
                return DNSOperationResult.CreateSuccess("DNS switched to Automatic successfully");
            }
            else
            {
                return DNSOperationResult.CreateError($"Failed to set Automatic DNS: {lastError}");
            }
        }
        catch (Exception ex)
        {
            return DNSOperationResult.CreateError("Error accessing network settings", ex);
        }
    }

    /// <summary>
    /// Toggles DNS asynchronously
    /// </summary>
    public static async Task<DNSOperationResult> ToggleDNSAsync()
    {
        // Task.Run moves the blocking WMI calls onto a thread-pool thread; the result is the same
        // as the synchronous call's.
        return await Task.Run(() => ToggleDNS());
    }

    public static async Task<DNSOperationResult> SetCloudflareDNSAsync()
    {
        return await Task.Run(() => SetCloudflareDNS());
    }

    public static async Task<DNSOperationResult> SetAutomaticDNSAsync()
    {
        return await Task.Run(() => SetAutomaticDNS());
    }

    /// <summary>
    /// Checks if the application has permission to modify network settings
    /// </summary>
    public static bool HasRequiredPermissions()
    {
        try
        {
            // Returns true when the query yields at least one IP-enabled configuration, counted
            // before the virtual-adapter filter; any exception from the query gives false.
            using (var searcher = new ManagementObjectSearcher(
                "SELECT * FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled = True"))
            {
                ManagementObjectCollection collection = searcher.Get();
                return collection.Count > 0;
            }
        }
        catch (UnauthorizedAccessException)
        {
            return false;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Gets detailed DNS information for all network adapters
    /// </summary>
    public static List<string> GetDetailedDNSInfo()
    {
        var dnsInfo = new List<string>();

        try
        {
            var adapters = GetActiveNetworkAdapters();
            
            foreach (var adapter in adapters)
            {
                // These adapters are already filtered; one with no description shows as Unknown
                // Adapter.
                string description = adapter["Description"]?.ToString() ?? "Unknown Adapter";
                string[] dnsServers = adapter["DNSServerSearchOrder"] as string[];

                // A null or empty DNSServerSearchOrder is shown as DHCP. An adapter set by
                // SetCloudflareDNS lists both constants, joined by a comma.
                if (dnsServers != null && dnsServers.Length > 0)
                {
                    dnsInfo.Add($"{description}: {string.Join(", ", dnsServers)}");
                }
                else
                {
                    dnsInfo.Add($"{description}: Automatic (DHCP)");
                }
            }
        }
        catch (Exception ex)
        {
            // An error becomes one more line in the list, after any lines already added, instead
            // of being thrown.
            dnsInfo.Add($"Error retrieving DNS info: {ex.Message}");
        }

        return dnsInfo;
    }

    #region Private Helper Methods

    /// <summary>
    /// The list is built again on each call, and the same ManagementObjects serve both for reading
    /// properties and for InvokeMethod.
    /// </summary>
    private static List<ManagementObject> GetActiveNetworkAdapters()
    {
        var adapters = new List<ManagementObject>();

        // A failed query reaches the callers, which report it, rather than reading as no adapters
        using (var searcher = new ManagementObjectSearcher(
            "SELECT * FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled = True"))
        {
            foreach (ManagementObject adapter in searcher.Get())
            {
                // An empty description counts as virtual in IsVirtualAdapter, so such adapters are
                // skipped.
                string description = adapter["Description"]?.ToString() ?? "";
                
                if (!IsVirtualAdapter(description))
                {
                    adapters.Add(adapter);
                }
            }
        }

        return adapters;
    }

    private static bool IsAdapterUsingCloudflare(ManagementObject adapter)
    {
        try
        {
            // DNSServerSearchOrder is null when no static servers are set; it becomes an empty
            // array, so the check returns false.
            string[] dnsServers = adapter["DNSServerSearchOrder"] as string[] ?? Array.Empty<string>();
            // Only the first server is compared, so a list that has GOOGLE_SECONDARY alone is
            // not counted.
            return dnsServers.Length > 0 && dnsServers[0] == CLOUDFLARE_PRIMARY;
        }
        catch
        {
            return false;
        }
    }

    private static bool IsVirtualAdapter(string description)
    {
        if (string.IsNullOrEmpty(description))
            return true;

        string[] virtualKeywords = new[] 
        { 
            "Loopback", "Virtual", "VMware", "VirtualBox", "Hyper-V", 
            "TAP", "VPN", "Tunnel" 
        };
        
        // The match is case-insensitive and on substrings, so a description that contains a
        // keyword anywhere is excluded.
        return virtualKeywords.Any(keyword => 
            description.Contains(keyword, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Maps SetDNSServerSearchOrder return codes to text; a code not listed gives its number, so 66
    /// gives "Error code: 66".
    /// </summary>
    private static string GetErrorMessage(uint errorCode)
    {
        return errorCode switch
        {
            0 => "Success",
            1 => "Success (restart required)",
            64 => "Method not supported",
            65 => "Unknown failure",
            68 => "Invalid parameter",
            70 => "Invalid IP address",
            84 => "IP not enabled on adapter",
            91 => "Access denied - Run as Administrator",
            92 => "Out of memory",
            97 => "Interface not configurable",
            100 => "DHCP not enabled on adapter",
            _ => $"Error code: {errorCode}"
        };
    }

    #endregion

    #region Result Class

    /// <summary>
    /// Every public DNS write returns one of these instead of throwing; Exception is set only on
    /// the outer catch paths.
    /// </summary>
    public class DNSOperationResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public Exception Exception { get; set; }

        public static DNSOperationResult CreateSuccess(string message = "Operation completed successfully")
        {
            return new DNSOperationResult { Success = true, Message = message };
        }

        public static DNSOperationResult CreateError(string message, Exception ex = null)
        {
            return new DNSOperationResult 
            { 
                Success = false, 
                Message = message,
                Exception = ex 
            };
        }
    }

    #endregion
}
