/*
 * The MAUI application. The constructor merges AppStyles and keeps the injected services, and
 * CreateWindow shows the shell. OnStart begins StartAsync without awaiting it and keeps the task
 * as Started. StartAsync fetches and stores the user info, loads it into the container, and only
 * then refreshes the sidebar, so the sidebar reads the fresh info.
 */
using LantaVia.ApiService.NetworkServices;
using LantaVia.Extenstions;
using LantaVia.Factory;
using LantaVia.MiscField;
using LantaVia.Resources;
using LantaVia.Storage;

namespace LantaVia;

public class App : Application
{
    private readonly AppShell shell;
    private readonly LoginAndAuthService authService;
    private readonly ISmallDataStorage storage;
    private readonly DatabaseFactory factory;
    private readonly UserInfoContainer infoContainer;

    public App(AppShell shell, LoginAndAuthService authService, ISmallDataStorage storage, DatabaseFactory factory, UserInfoContainer infoContainer)
    {
        Resources.MergedDictionaries.Add(new AppStyles());
        this.shell = shell;
        this.authService = authService;
        this.storage = storage;
        this.factory = factory;
        this.infoContainer = infoContainer;
    }

    /// <summary>
    /// The start's work: the user's info fetched and kept, then the sidebar shown for it.
    /// </summary>
    public Task Started { get; private set; } = Task.CompletedTask;

    protected override Window CreateWindow(IActivationState activationState) => new Window(shell);

    /// <summary>
    /// OnStart cannot await, so the task is kept; its exceptions surface only when something awaits
    /// Started.
    /// </summary>
    protected override void OnStart() => Started = StartAsync();

    private async Task StartAsync()
    {
        // This must finish first, because LoadAsync reads the info from the local database.
        await HttpExtenstions.FetchUserInfo(authService, storage, factory);
        await infoContainer.LoadAsync();
        shell.RefreshSidebar();
    }
}
