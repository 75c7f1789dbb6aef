using System.Diagnostics;

namespace LantaVia.Utils;

public class ProcessLauncher
{
    public Process Start(ProcessStartInfo info) => Process.Start(info);
}
