/*
 * Builds the MAUI app. It sets Serilog to write daily-rolled log files under
 * LogFileCompressor.LogDirectory, lets the LANTAVIA_API_URL environment variable replace the API
 * URL, and registers services, view models and pages. Most registrations are singletons; the
 * transient ones give a new instance on every resolve. The optional configurePlatform callback
 * runs last, just before Build.
 */
using LantaVia.ApiService.NetworkServices;
using LantaVia.Config;
using LantaVia.Factory;
using LantaVia.MiscField;
using LantaVia.MiscField.Interfaces;
using LantaVia.Storage;
using LantaVia.Utils;
using LantaVia.ViewModels;
using LantaVia.Views;
using Microsoft.Extensions.Logging;
using Serilog;

namespace LantaVia;

public static class MauiProgram
{
    /// <summary>
    /// Builds the app; the platform host may add its own services (configurePlatform) last.
    /// </summary>
    public static MauiApp CreateMauiApp(Action<MauiAppBuilder> configurePlatform = null)
    {
        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp<App>();

        // With daily rolling, Serilog adds the day to the file name; shared: true lets more than
        // one process write to the same file.
        Log.Logger = new LoggerConfiguration()
            .WriteTo.File(Path.Combine(LogFileCompressor.LogDirectory, "log-.txt"), rollingInterval: RollingInterval.Day, shared: true)
            .CreateLogger();
        // dispose: true has the logging provider flush and close Log.Logger when it is disposed.
        builder.Logging.AddSerilog(dispose: true);

        var configs = new Configs();
        // The override happens before registration, so every service resolving Configs sees the
        // final URL.
        configs.AppConfig.ApiUrl = Environment.GetEnvironmentVariable("LANTAVIA_API_URL") ?? configs.AppConfig.ApiUrl;
        builder.Services.AddSingleton(configs);
        builder.Services.AddSingleton<ISmallDataStorage, SecureSmallDataStorage>();
        builder.Services.AddSingleton<UniqueIdHelper>();
        builder.Services.AddSingleton<DatabaseFactory>();
        builder.Services.AddSingleton<UserInfoContainer>();
        // This forwards to the UserInfoContainer singleton. A separate registration would create a
        // second container, so App would load one while the shell read the other, still empty.
        builder.Services.AddSingleton<IUserInfoContainer>(services => services.GetRequiredService<UserInfoContainer>());
        builder.Services.AddSingleton<LoginAndAuthService>();
        builder.Services.AddSingleton<HomePageApiService>();
        builder.Services.AddSingleton<UserLogApiService>();
        builder.Services.AddSingleton<CourseApiService>();
        builder.Services.AddSingleton<ServerLogger>();
        // One shared HttpClient, which LatencyChecker receives through its constructor.
        builder.Services.AddSingleton(new HttpClient());
        builder.Services.AddSingleton<LatencyChecker>();
        builder.Services.AddSingleton<LogFileCompressor>();
        // The factory defers reading Connectivity.Current until the first resolve.
        builder.Services.AddSingleton(_ => Connectivity.Current);

        builder.Services.AddSingleton<NavigationViewModel>();
        builder.Services.AddTransient<NoticeBoardViewModel>();
        builder.Services.AddSingleton<AppShell>();
        builder.Services.AddTransient<NoticeBoardPage>();
        // Pages and their view models
        builder.Services.AddSingleton<CoursesViewModel>();
        builder.Services.AddTransient<Views.CorePages.Courses>();
        builder.Services.AddTransient<CourseDetailsViewModel>();
        builder.Services.AddTransient<Views.CorePages.CourseDetails.CourseDetails>();
        builder.Services.AddTransient<Views.CorePages.CourseDetails.TestSeriesPages.McqTestPage>();

        // Runs after every registration above, so a platform registration of the same service type
        // is the one that a single resolve returns.
        configurePlatform?.Invoke(builder);
        return builder.Build();
    }
}
