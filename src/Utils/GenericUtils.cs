using System.Diagnostics;
using LantaVia.Constants;

namespace LantaVia.Utils;

public class GenericUtils
{
    
    /// <summary>
    /// Kills every viewer and player process by exact name, and every process whose name contains
    /// LIVE_CLASS_NAME.
    /// </summary>
    public static void CloseChildProcesses()
    {
        try
        {
            var processToKill = Process.GetProcessesByName(AppConstants.VIEWER_NAME);
            if (processToKill.Length > 0)
            {
                foreach (var process in processToKill)
                {
                    Kill(process);
                }
            }
            
            var playerToKill = Process.GetProcessesByName(AppConstants.PLAYER_NAME);
            if (playerToKill.Length > 0)
            {
                foreach (var process in playerToKill)
                {
                    Kill(process);
                }
            }
            
            var allProcesses = Process.GetProcesses();
            var filtered = allProcesses.Where(e => e.ProcessName.Contains(AppConstants.LIVE_CLASS_NAME)).ToArray();
            if (filtered.Length>0)
            {
                foreach (var process in filtered)
                {
                    Kill(process);
                }
            }
        }
        catch(Exception e)
        {
            Console.Write(e.Message);
        }
    }

    /// <summary>
    /// A process that can't be ended is written to the console, and the others are still ended.
    /// </summary>
    static void Kill(Process process)
    {
        try
        {
            process.Kill();
        }
        catch (Exception e)
        {
            Console.Write(e.Message);
        }
    }
}
