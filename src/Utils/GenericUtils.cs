using System.Diagnostics;
using LantaVia.Constants;

namespace LantaVia.Utils;

public class GenericUtils
{
    
    /// <summary>
    /// Kills every viewer and player process by exact name, but only the first process whose name
    /// contains LIVE_CLASS_NAME.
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
                    process.Kill();
                }
            }
            
            var playerToKill = Process.GetProcessesByName(AppConstants.PLAYER_NAME);
            if (playerToKill.Length > 0)
            {
                foreach (var process in playerToKill)
                {
                    process.Kill();
                }
            }
            
            var allProcesses = Process.GetProcesses();
            var filtered = allProcesses.Where(e => e.ProcessName.Contains(AppConstants.LIVE_CLASS_NAME)).ToArray();
            if (filtered.Length>0)
            {
                var process = filtered.First();
                process.Kill();
            }
        }
        catch(Exception e)
        {
            // The first failing Kill stops all the later ones.
            Console.Write(e.Message);
        }
    }
}
