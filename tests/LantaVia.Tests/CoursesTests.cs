/*
 * Drives the course screen through the shared headless session. OpenCourses goes to the course
 * route and waits for a course name and a live-class name, and each test starts from it. The first
 * test checks that tapping a searched course opens its details page, or the store page for a
 * store-backed course, and that coming back leaves the search bar empty. The second test checks
 * the live-class strip's arrow buttons. It then checks that tapping a live class launches the
 * LiveClasses program, which writes the fields it received to a file.
 */
using HeadlessHost;
using LantaVia.Storage;
using LantaVia.Utils;

namespace LantaVia.Tests;

public class CoursesTests
{
    static async Task<HostSession> OpenCourses()
    {
        var session = TestPlatform.Session;
        await session.GoToAsync("//Course");
        // One name comes from the course list and one from the live-class strip, so later taps
        // find both filled; the screen text is read again on every poll.
        Assert.True(await HostSession.WaitUntil(() => session.Screen().Contains("Optional Geography") && session.Screen().Contains("Economy Live")));
        return session;
    }

    [Fact]
    public async Task CoursesAreListedAndATapOpensDetailsOrTheStoreClearingTheSearch()
    {
        var session = await OpenCourses();
        var screen = session.Screen();
        Assert.Contains("Prelims Foundation", screen);
        Assert.Contains("Mains Answer Writing", screen);
        Assert.Contains("Polity Live", screen);

        Assert.True(session.Type("searchBarEntry", "prelims"));
        Assert.True(session.Tap("Prelims Foundation"));
        Assert.True(await HostSession.WaitUntil(() => session.Route == "//Course/CourseDetails" && session.Screen().Contains("Polity Test 1")));
        Assert.Contains("Introduction", session.Screen());

        session = await OpenCourses();
        // Each return must show an empty search entry, so a query typed before leaving does not
        // carry over.
        Assert.Contains("<searchBarEntry: >", session.Screen());
        Assert.True(session.Type("searchBarEntry", "geo"));
        Assert.True(session.Tap("Optional Geography"));
        Assert.True(await HostSession.WaitUntil(() => session.Route == "//Store"));
        Assert.Contains("load_url: https://store.example.invalid/geography", session.Screen());

        session = await OpenCourses();
        Assert.Contains("<searchBarEntry: >", session.Screen());
    }

    [Fact]
    public async Task TheLiveClassStripScrollsBy200AndATapStartsTheClass()
    {
        var session = await OpenCourses();
        var strip = (ScrollView)session.Find("LiveClassListScrollView");
        var x = strip.ScrollX;
        Assert.True(session.Tap(">"));
        // The right arrow moves the strip by exactly 200 and the left arrow moves it back by the
        // same amount, so a round trip returns to the starting offset.
        Assert.True(await HostSession.WaitUntil(() => strip.ScrollX == x + 200));
        Assert.True(session.Tap("<"));
        Assert.True(await HostSession.WaitUntil(() => strip.ScrollX == x));

        var received = Path.Combine(AppContext.BaseDirectory, "LiveClasses", "received.txt");
        // The file is deleted first so the wait below succeeds only on output from this launch;
        // the trailing newline marks a finished write.
        File.Delete(received);
        try
        {
            Assert.True(session.Tap("Economy Live"));
            Assert.True(await HostSession.WaitUntil(() => File.Exists(received) && File.ReadAllText(received).EndsWith("\n")));
            var deviceId = await new SecureSmallDataStorage().getUUID();
            Assert.Equal($"lc-2|#|#|sample-token|#|#|YOUR_ORGANIZATION_ID|#|#|u-100|#|#|{deviceId}|#|#|9800000001|#|#|Asha Rao\n", File.ReadAllText(received));
        }
        finally
        {
            // Ends the launched program even when an assertion fails, so it does not outlive the
            // test.
            GenericUtils.CloseChildProcesses();
        }
    }
}
