/*
 * Covers the navigation shell. NavigationViewModel shows sidebar items according to the user's
 * feature flags and selects an item by route. The tests also cover the notice board's link
 * handling, the log upload limited to once per interval, the video mirror choice and the
 * live-class launcher. Container hands a chosen PersonalInfo to the view model without changing
 * the session's user, and Sidebar cuts the sidebar block out of the screen text. The flag test
 * rebuilds the sidebar at its end so later tests see the session user's items again.
 */
using HeadlessHost;
using LantaVia.ApiService.NetworkModels;
using LantaVia.MiscField;
using LantaVia.MiscField.Interfaces;
using LantaVia.Storage;
using LantaVia.Utils;
using LantaVia.ViewModels;

namespace LantaVia.Tests;

public class StartTests
{
    class Container(PersonalInfo info) : IUserInfoContainer
    {
        public UserInfo getUserInfo() => new() { personal_info = info };

        public MirrorTestInfo getMirrorTestInfo() => null;
    }

    /// <summary>
    /// Takes the text between the "-- sidebar --" line and the next line starting with "--"; it
    /// throws if the marker is absent.
    /// </summary>
    static string Sidebar(HostSession session) => session.Screen().Split("-- sidebar --\n")[1].Split("\n--")[0];

    [Fact]
    public async Task StartShowsTheUsersSidebarAndNavigationMovesTheSelection()
    {
        var session = TestPlatform.Session;
        await session.GoToAsync("//Course");
        var sidebar = Sidebar(session);
        // The selected item shows its blue icon and the rest gray ones, so these lines check both
        // which items appear and that Home starts selected; Mentoring is hidden for this user.
        Assert.Contains("Home (home_blue.png)", sidebar);
        Assert.Contains("Live Classes (live_classes_gray.png)", sidebar);
        Assert.Contains("All Courses (shop_gray.png)", sidebar);
        Assert.DoesNotContain("Mentoring", sidebar);

        Assert.True(session.Tap("Notice Board"));
        // Waiting for Home to turn gray shows the selection has moved before the route and the new
        // blue item are checked.
        Assert.True(await HostSession.WaitUntil(() => Sidebar(session).Contains("Home (home_gray.png)")));
        Assert.Equal("//NoticeBoard", session.Route);
        Assert.Contains("Notice Board (notice_board_blue.png)", Sidebar(session));
    }

    [Fact]
    public void FeatureTogglesFollowEachFlagAndCourseDetailsSelectsHome()
    {
        var viewModel = TestPlatform.Get<NavigationViewModel>();
        bool Shown(string title) => viewModel.RoutesList.Single(i => i.Title == title).IsVisible;

        // A route under //Course/CourseDetails still selects Home, and each true flag makes its
        // item visible; all_courses_tab_name becomes the all-courses item's title, which is why it
        // is looked up as Store Front.
        viewModel.changeSelectedItemColors("//Course/CourseDetails", new Container(new PersonalInfo
        {
            mains_test = true, mcq_test_integration_type = "CLIENT_WRAPPER", live_class = true, all_courses = true,
            all_courses_tab_name = "Store Front", chat = true, mentoring = true
        }));
        Assert.True(Shown("Mains Test") && Shown("Prelims Test") && Shown("Live Classes") && Shown("Store Front") && Shown("Chat") && Shown("Mentoring"));
        Assert.Equal("Home", viewModel.RoutesList.Single(i => i.IsSelected).Title);

        // With those flags unset and ON_LORVERIX as the integration type, all six items are
        // hidden, and the details route again selects Home.
        viewModel.changeSelectedItemColors("//Home/CourseDetails", new Container(new PersonalInfo { mcq_test_integration_type = "ON_LORVERIX", all_courses_tab_name = "Store Front" }));
        Assert.False(Shown("Mains Test") || Shown("Prelims Test") || Shown("Live Classes") || Shown("Store Front") || Shown("Chat") || Shown("Mentoring"));
        Assert.Equal("Home", viewModel.RoutesList.Single(i => i.IsSelected).Title);
        // A null PersonalInfo is accepted, and the item whose route equals the given route becomes
        // selected.
        viewModel.changeSelectedItemColors("//Store", new Container(null));
        Assert.Equal("//Store", viewModel.RoutesList.Single(i => i.IsSelected).Route);
        // Rebuilds the sidebar from the session's own user after the flag changes above.
        TestPlatform.Get<AppShell>().RefreshSidebar();
    }

    [Fact]
    public async Task NoticeBoardListsAnnouncementsAndOpensSanitizedLinks()
    {
        var session = TestPlatform.Session;
        await session.GoToAsync("//NoticeBoard");
        Assert.True(await HostSession.WaitUntil(() => session.Screen().Contains("No live classes on Friday.")));
        var opened = HeadlessPlatform.Browser.Opened.Count;
        // The tapped link contains an HTML-escaped ampersand and a trailing encoded space; the
        // browser must receive it unescaped, with the trailing %20 removed.
        Assert.True(session.Tap("https://example.invalid/notice?a=1&amp;b=2%20"));
        Assert.True(await HostSession.WaitUntil(() => HeadlessPlatform.Browser.Opened.Count == opened + 1));
        Assert.Equal("https://example.invalid/notice?a=1&b=2", HeadlessPlatform.Browser.Opened.Last());

        // A blank URL opens nothing, so the count stays one above the starting count.
        await TestPlatform.Get<NoticeBoardViewModel>().OpenUrlAsync(" ");
        Assert.Equal(opened + 1, HeadlessPlatform.Browser.Opened.Count);
    }

    [Fact]
    public async Task LogsAreSentOncePerIntervalAndTheBestMirrorIsPicked()
    {
        var session = TestPlatform.Session;
        var viewModel = TestPlatform.Get<NavigationViewModel>();
        var container = TestPlatform.Get<IUserInfoContainer>();
        await Task.Delay(500);
        // A fresh log file exists, and removing last_log_sent clears the time of the previous
        // send, so the first call below uploads.
        File.WriteAllText(Path.Combine(LogFileCompressor.LogDirectory, "log-extra.txt"), "latest log line");
        SecureStorage.Default.Remove("last_log_sent");
        var uploads = session.Server.Uploads.Count;

        await viewModel.SendLogToServer(container);
        Assert.Equal(uploads + 1, session.Server.Uploads.Count);
        Assert.NotNull(await new SecureSmallDataStorage().getLastLogSent());
        // A second call within the interval sends nothing, so the upload count is unchanged.
        await viewModel.SendLogToServer(container);
        Assert.Equal(uploads + 1, session.Server.Uploads.Count);

        // The check settles on the server's mirror-test URL and reports at least one failing
        // mirror; the second call returns the same URL and adds no report.
        Assert.Equal(session.Server.BaseUrl + "mirror-test/", await viewModel.GetBestVideoUrlAsync(container));
        var reports = session.Server.Logs.Count(log => log["title"]?.ToString() == "Video mirror check failed");
        Assert.True(reports > 0);
        Assert.Equal(session.Server.BaseUrl + "mirror-test/", await viewModel.GetBestVideoUrlAsync(container));
        Assert.Equal(reports, session.Server.Logs.Count(log => log["title"]?.ToString() == "Video mirror check failed"));
    }

    [Fact]
    public async Task LiveClassLaunchServesTheFieldsAndReplacesTheRunningOne()
    {
        var session = TestPlatform.Session;
        var received = Path.Combine(AppContext.BaseDirectory, "LiveClasses", "received.txt");
        File.Delete(received);
        // The launcher is built here from its dependencies, so the test controls the instance it
        // calls twice.
        var launcher = new LiveClassLauncher(TestPlatform.Get<ServerLogger>(), TestPlatform.Get<Microsoft.Extensions.Logging.ILogger<StartTests>>(), new SecureSmallDataStorage(), new UniqueIdHelper());
        try
        {
            // The program writes the received fields joined by |#|#| and ending in a newline, with
            // the stored device identifier inserted after the user id.
            Assert.True(await launcher.LaunchLiveClass("lc-1", "sample-token", "org-1", "u-100", "9800000001", "Asha Rao"));
            Assert.True(await HostSession.WaitUntil(() => File.Exists(received)));
            var deviceId = await new SecureSmallDataStorage().getUUID();
            Assert.Equal($"lc-1|#|#|sample-token|#|#|org-1|#|#|u-100|#|#|{deviceId}|#|#|9800000001|#|#|Asha Rao\n", File.ReadAllText(received));
            var first = System.Diagnostics.Process.GetProcesses().Single(p => p.ProcessName.Contains("LiveClasses"));

            // Launching a second class ends the running program, which must exit within five
            // seconds, and the new one then writes lc-2.
            Assert.True(await launcher.LaunchLiveClass("lc-2", "sample-token", "org-1", "u-100", "9800000001", "Asha Rao"));
            Assert.True(first.WaitForExit(5000));
            Assert.True(await HostSession.WaitUntil(() => File.ReadAllText(received).Contains("lc-2|")));
        }
        finally
        {
            GenericUtils.CloseChildProcesses();
        }

        var baseDirectory = Environment.CurrentDirectory;
        try
        {
            // With the temp folder as working directory, the launch returns false and logs an
            // error titled with the launcher's file name.
            Environment.CurrentDirectory = Path.GetTempPath();
            Assert.False(await launcher.LaunchLiveClass("lc-3", "sample-token", "org-1", "u-100", "9800000001", "Asha Rao"));
            Assert.Contains(session.Server.Logs, log => log["title"]?.ToString() == "error on LaunchLiveClass:LiveClassLauncher.cs");
        }
        finally
        {
            // TestPlatform set the working directory to the test output folder, and later launches
            // rely on it.
            Environment.CurrentDirectory = baseDirectory;
        }
    }
}
