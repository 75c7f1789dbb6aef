using System.Diagnostics;

namespace LantaVia.Utils;

public static class ProgramVisibilityDetector
{
    /// <summary>
    /// True once the process has a main window; false for no process, when it exits, or when no
    /// window shows within about 3 seconds (so a windowless program does not hold the launch).
    /// </summary>
    public static async Task<bool> DetectVisiblity(Process process)
    {
        for (int i = 0; process != null && i < 30; i++)
        {
            process.Refresh();
            if (process.HasExited)
            {
                return false;
            }
            if (process.MainWindowHandle != IntPtr.Zero)
            {
                return true;
            }
            await Task.Delay(100);
        }
        return false;
    }
}
