/*
 * Exercises the app's networking against the session's local server. It covers the shared API
 * client's client certificate, headers and certificate pinning, and the user-info refresh with
 * logout on an unknown token. It also covers where each precondition-failed code routes the app,
 * and the server logger, web-data cleanup, connectivity check and error-message rewrite. Tests
 * that change server data, the stored token or the pinned hash restore them in finally blocks,
 * because every test of the run uses the same session.
 */
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Text.Json.Nodes;
using LantaVia.ApiService;
using LantaVia.ApiService.NetworkModels;
using LantaVia.ApiService.NetworkServices;
using LantaVia.Extenstions;
using LantaVia.Factory;
using LantaVia.MiscField;
using LantaVia.Storage;
using LantaVia.Utils;

namespace LantaVia.Tests;

public class ServerTests
{
    [Fact]
    public async Task ApiClientSendsCertificateAndHeadersAndRefusesAnotherKey()
    {
        var session = TestPlatform.Session;
        var result = await TestPlatform.Get<HomePageApiService>().GetAnnouncementData();
        Assert.Equal(Status.Success, result.Status);
        Assert.Equal("New batch starts", result.Data.Announcements[0].Title);
        // Last is taken because earlier tests in the shared session may already have requested
        // announcements.
        var request = session.Server.Requests.Last(r => r.Path.Contains("announcements"));
        Assert.True(request.HasClientCertificate);
        Assert.Equal("Bearer sample-token", request.Headers["Authorization"]);
        // Header D must carry the same device identifier the app keeps in secure storage, and
        // header S the literal WC.
        Assert.Equal(await new SecureSmallDataStorage().getUUID(), request.Headers["D"]);
        Assert.Equal("WC", request.Headers["S"]);

        var pin = Cert.public_pin_cert_hash;
        try
        {
            // A hash that does not match the server certificate makes the handler refuse the
            // connection, which surfaces as HttpRequestException; the saved array is put back in
            // finally so later requests still connect.
            Cert.public_pin_cert_hash = new byte[32];
            using var client = new HttpClient(ApiClient.getHttpHandler());
            await Assert.ThrowsAsync<HttpRequestException>(() => client.GetAsync(session.Server.BaseUrl + "mirror-test/"));
        }
        finally
        {
            Cert.public_pin_cert_hash = pin;
        }
    }

    [Fact]
    public async Task FetchUserInfoKeepsTheUserAndAnUnknownTokenLogsOut()
    {
        var session = TestPlatform.Session;
        var storage = new SecureSmallDataStorage();
        var factory = TestPlatform.Get<DatabaseFactory>();
        // On success FetchUserInfo returns true and stores the phone number, the ck value in
        // secure storage and the user record in the database.
        Assert.True(await HttpExtenstions.FetchUserInfo(TestPlatform.Get<LoginAndAuthService>(), storage, factory));
        Assert.Equal("9800000001", await storage.getPhoneNumber());
        Assert.Equal("ck-sample-100", await SecureStorage.Default.GetAsync("ck"));
        Assert.Equal("Asha Rao", (await (await factory.GetDatabaseInstance()).GetUserInfoAsync()).personal_info.name);

        // The pause lets requests started by the page on screen finish before the token changes.
        await Task.Delay(300);
        try
        {
            await storage.storeToken("revoked-token");
            // With a token the server does not know, the call returns false and the app logs out:
            // it goes to the main page, clears the token and deletes the stored user info.
            Assert.False(await HttpExtenstions.FetchUserInfo(TestPlatform.Get<LoginAndAuthService>(), storage, factory));
            Assert.Equal("//MainPage", session.Route);
            Assert.Null(await storage.GetToken());
            Assert.Null(await (await factory.GetDatabaseInstance()).GetUserInfoAsync());
        }
        finally
        {
            // Signing in again and refetching restores the user and route the other tests expect.
            await session.SignInAsync();
            await HttpExtenstions.FetchUserInfo(TestPlatform.Get<LoginAndAuthService>(), storage, factory);
            await session.GoToAsync("//Home");
        }
    }

    /// <summary>
    /// Each row pairs a code the server returns for this device with the route the app must land on
    /// and a text that page shows, either the code parameter or a data parameter.
    /// </summary>
    [Theory]
    [InlineData("D0001", "//GenericDeviceErrors", "code: D0001")]
    [InlineData("D0002", "//DeviceRegistration", "DeviceRegistration")]
    [InlineData("D0003", "//GenericDeviceErrors", "code: D0003")]
    [InlineData("D0004", "//DeviceMismatch", "data: ")]
    [InlineData("D0005", "//GenericDeviceErrors", "code: D0005")]
    [InlineData("S0004", "//DeviceSwitchDetected", "data: ")]
    [InlineData("D0006", "//EditPersonalInfo", "code: D0006")]
    [InlineData("V0002", "//VersionUpgrade", "code: V0002")]
    public async Task PreconditionFailedLandsOnItsRouteWithAMaskedMessage(string code, string route, string shown)
    {
        var session = TestPlatform.Session;
        var deviceId = await new SecureSmallDataStorage().getUUID();
        await Task.Delay(300); // loads that the page shown started are answered first
        try
        {
            // The server's data is also read while it answers requests, so writes take its lock;
            // the code is keyed by this device's identifier.
            lock (session.Server.Data)
                session.Server.Data["device_codes"] = new JsonObject { [deviceId] = code };
            var result = await TestPlatform.Get<HomePageApiService>().GetAnnouncementData();
            Assert.Equal(Status.Error, result.Status);
            // Of these rows only D0006 keeps its own message; every other code's message is
            // replaced by one general text.
            Assert.Equal(code == "D0006" ? "Please complete your personal info." : "This device needs your attention", result.Message);
            Assert.Equal(route, session.Route);
            Assert.Contains(shown, session.Screen());
            // A page reached again for another code shows only this visit's parameters.
            Assert.Equal(shown.StartsWith("code: ") ? 1 : 0, session.Screen().Split("code: ").Length - 1);
        }
        finally
        {
            // Clearing the codes stops later requests from failing, and going home leaves the
            // error page.
            lock (session.Server.Data)
                session.Server.Data["device_codes"] = new JsonObject();
            await session.GoToAsync("//Home");
        }
    }

    [Fact]
    public async Task ServerLoggerReachesTheServerAndWebDataIsCleared()
    {
        var session = TestPlatform.Session;
        await TestPlatform.Get<ServerLogger>().LogError("Player crash", "decoder failed", "at Player.Decode");
        // The logged entry must carry both the title and the stack text passed to LogError.
        Assert.Contains(session.Server.Logs, log => log["title"]?.ToString() == "Player crash" && log["stack"]?.ToString() == "at Player.Decode");

        // The folder gives ClearWebData something to delete, and the check is that the whole
        // WebView2 folder goes, not just its Default child.
        var webView = Directory.CreateDirectory(Path.Combine(FileSystem.Current.AppDataDirectory, "WebView2", "Default"));
        HttpExtenstions.ClearWebData();
        Assert.False(Directory.Exists(Path.Combine(FileSystem.Current.AppDataDirectory, "WebView2")));
        await HttpExtenstions.ClearWebViewCookies();

        // The web runtime of another program, not started by this app, keeps running.
        var runtime = Path.Combine(FileSystem.Current.CacheDirectory, "msedgewebview2");
        // The link gives a process the WebView2 runtime's name while it runs sleep and is not
        // started by the app.
        File.CreateSymbolicLink(runtime, "/bin/sleep");
        // The inner shell backgrounds the process inside a subshell, so it is not a child of the
        // test process; WaitForExit waits only for the outer shell.
        Process.Start("sh", ["-c", $"(sh -c \"'{runtime}' 30; :\" >/dev/null 2>&1 &)"]).WaitForExit();
        Assert.True(SpinWait.SpinUntil(() => Process.GetProcessesByName("msedgewebview2").Length > 0, 5000));
        var other = Process.GetProcessesByName("msedgewebview2").Single();
        try
        {
            HttpExtenstions.KillWebView2Processes();
            // The process must still be running 500 ms later, showing that KillWebView2Processes
            // left it alone.
            Assert.False(other.WaitForExit(500));
        }
        finally
        {
            other.Kill();
        }
        // A loopback address counts as connected.
        Assert.True(HttpExtenstions.IsConnectedToInternet("127.0.0.1"));
        // A connect failure text is replaced by the user-facing connection hint.
        Assert.Equal("Failed to connect to server. Please check your internet connection", "Failed to connect: refused".ModifyServerError());
    }
}
