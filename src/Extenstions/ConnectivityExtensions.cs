namespace LantaVia.Extenstions;

public static class ConnectivityExtensions
{
    /// <summary>
    /// Answers from the platform's connectivity state alone; no address is contacted.
    /// </summary>
    public static Task<bool> IsInternetReachableQuickCascadingAsync(this IConnectivity connectivity, bool quick) =>
        Task.FromResult(connectivity.NetworkAccess == NetworkAccess.Internet);
}
