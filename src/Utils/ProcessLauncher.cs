namespace LantaVia.Utils;

/// <summary>
/// LiveClassLauncher only constructs it; the launch itself goes through Process.Start.
/// </summary>
public class ProcessLauncher
{
}
