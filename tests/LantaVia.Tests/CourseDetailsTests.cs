using System.Text.Json.Nodes;
using CommunityToolkit.Maui.Views;
using HeadlessHost;
using LantaVia.Popups;
using LantaVia.Storage;
using LantaVia.Utils;
using LantaVia.ViewModels;

namespace LantaVia.Tests;

public class CourseDetailsTests
{
    /// <summary>
    /// Going to the absolute //Course route first puts the stack in a known state, so the relative
    /// CourseDetails route pushes onto that tab. The method then waits, by default up to 10 s,
    /// until the given text is on screen.
    /// </summary>
    static async Task<HostSession> Open(string courseId, string shown)
    {
        var session = TestPlatform.Session;
        await session.GoToAsync("//Course");
        await session.GoToAsync($"CourseDetails?ItemId={courseId}");
        Assert.True(await HostSession.WaitUntil(() => session.Screen().Contains(shown)));
        return session;
    }

    [Fact]
    public async Task FolderItemsShowByTypeAndRefreshLoadsThemAgain()
    {
        var session = await Open("c-1", "Questions: 50");
        var screen = session.Screen();
        // The screen prints each element on its own indented line, so this one string also checks
        // the order within an item.
        Assert.Contains("Introduction\n  1h:2m:5s out of 2h:15m\n  Not downloaded\n  Request Access", screen);
        Assert.Contains("Polity Test 1", screen);
        Assert.Contains("Doubt Clearing Live\n  [Attend]", screen);
        Assert.Contains("MCQ Tests\n  Polity Test 1\n  Status: unattempted", screen); // the TabbedMcqTest card

        var items = TestPlatform.Session.Server.Data["courses"][0]["items"].AsArray();
        var added = JsonNode.Parse("""{ "id": "i-9", "item_type": "VIDEO_DOWNLOADED", "data": { "id": "v-9", "title": "Revision", "duration": 30 } }""");
        // Server data is edited directly. The lock keeps the edit from interleaving with other
        // code that locks the same node.
        lock (session.Server.Data) items.Add(added);
        try
        {
            Assert.True(session.Tap("Refresh"));
            // The new VIDEO_DOWNLOADED item, with a duration of 30, shows as "0m" and "Downloaded"
            // after the refresh.
            Assert.True(await HostSession.WaitUntil(() => session.Screen().Contains("Revision\n  0m\n  Downloaded")));
        }
        finally
        {
            // The item is removed again, so later tests see the original course.
            lock (session.Server.Data) items.Remove(added);
        }
    }

    [Fact]
    public async Task StudyMaterialIsDeletedOnlyOnlineAndConfirmed()
    {
        var phone = await new SecureSmallDataStorage().getPhoneNumber() ?? "default";
        // This builds the folder the page lists for course c-1, under the stored phone number or
        // "default".
        var folder = Directory.CreateDirectory(Path.Combine(HeadlessPlatform.DataDirectory, "LorveRix", "StudyMaterial", phone, "c-1")).FullName;
        // 1 MiB plus 2 MiB is the "3.00 MB" that Open waits for. After notes.pdf is deleted, the
        // total drops to "2.00 MB".
        File.WriteAllBytes(Path.Combine(folder, "notes.pdf"), new byte[1 << 20]);
        File.WriteAllBytes(Path.Combine(folder, "map.pdf"), new byte[2 << 20]);
        var session = await Open("c-1", "3.00 MB");
        async Task Delete(string alert, bool? answer)
        {
            // The last label in the notes.pdf row serves as its delete control.
            HostUi.Tap(((Layout)session.Find("notes.pdf").Parent).Children.OfType<Label>().Last());
            Assert.True(await HostSession.WaitUntil(() => session.Screen().Contains($"-- alert: {alert}")));
            // A null answer accepts, which is enough for the one-button warning.
            session.AnswerAlert(answer ?? true);
        }

        // While offline, a delete only brings up the connection warning. The finally block turns
        // the network back on.
        HeadlessPlatform.Network.Online = false;
        try
        {
            await Delete("Warning: Check your Internet connection", null);
        }
        finally
        {
            HeadlessPlatform.Network.Online = true;
        }
        await Delete("Clear Study Material", false);
        // After a refusal there is nothing to wait for, so a short pause gives any deletion time
        // to happen.
        await Task.Delay(200);
        Assert.True(File.Exists(Path.Combine(folder, "notes.pdf")));

        await Delete("Clear Study Material", true);
        Assert.True(await HostSession.WaitUntil(() => session.Screen().Contains("2.00 MB")));
        Assert.False(File.Exists(Path.Combine(folder, "notes.pdf")));
        Assert.DoesNotContain("notes.pdf", session.Screen());
        Assert.Contains("map.pdf", session.Screen());
        Directory.Delete(folder, true);
    }

    [Fact]
    public async Task VideoAccessIsRequestedOnlyForAnUnexpiredCourse()
    {
        var session = await Open("c-1", "Request Access");
        Assert.True(session.Tap("Request Access"));
        Assert.True(await HostSession.WaitUntil(() => Popup.Open.OfType<RequestVideoAccessPopup>().Any()));
        Assert.True(session.Type("Reason", "exam revision"));
        Assert.True(session.Tap("Send"));
        Assert.True(await HostSession.WaitUntil(() => session.Server.AccessRequests.Any(r => $"{r["item_id"]}" == "i-1" && $"{r["reason"]}" == "exam revision")));
        Assert.True(await HostSession.WaitUntil(() => Popup.Open.Count == 0));

        // Course c-2 is expired: the tap only queries the item's expiry, and no request popup
        // opens.
        session = await Open("c-2", "Essay Basics");
        Assert.True(session.Tap("Request Access"));
        Assert.True(await HostSession.WaitUntil(() => session.Server.Requests.Any(r => r.Path.Contains("i-4/expiry"))));
        // The pause gives a wrongly opened popup time to appear before the empty check.
        await Task.Delay(300);
        Assert.Empty(Popup.Open);
    }

    [Fact]
    public async Task SubmitCopySendsThePickedFile()
    {
        var path = Path.Combine(HeadlessPlatform.DataDirectory, "copy.pdf");
        File.WriteAllText(path, "my answers");
        // The picker's next path is set before any tap, so Choose File returns this file.
        HeadlessPlatform.FilePicker.NextPath = path;
        var session = await Open("c-1", "Submit Copy");
        Assert.True(session.Tap("Submit Copy"));
        // The popup is open straight after the tap; no wait is needed.
        Assert.True(Popup.Open.Single() is SubmitMainsTestPracticeCopyPopup);
        Assert.True(session.Tap("Choose File"));
        Assert.True(await HostSession.WaitUntil(() => session.Server.MainsCopies.Any(c => c.CourseId == "c-1" && c.FileName == "copy.pdf" && System.Text.Encoding.UTF8.GetString(c.Content) == "my answers")));
        Assert.True(await HostSession.WaitUntil(() => Popup.Open.Count == 0));
        HeadlessPlatform.FilePicker.NextPath = null;
    }

    [Theory]
    [InlineData("ViewDetailsButton")] // the TabbedMcqTest card
    [InlineData("View Details")] // the MCQ folder item
    public async Task ViewDetailsOpensTheMcqTestPage(string button)
    {
        var session = await Open("c-1", "Questions: 50");
        Assert.True(session.Tap(button));
        Assert.True(await HostSession.WaitUntil(() => session.Route.EndsWith("/McqTestPage")));
        Assert.Contains("Polity Test 1\n  Item: i-2\n  Slug: polity-test-1", session.Screen());
    }

    [Fact]
    public async Task AttendStartsTheLiveClassOfTheItem()
    {
        var session = await Open("c-1", "Attend");
        var received = Path.Combine(AppContext.BaseDirectory, "LiveClasses", "received.txt");
        File.Delete(received);
        try
        {
            Assert.True(session.Tap("Attend"));
            // The trailing newline shows the whole line has been written.
            Assert.True(await HostSession.WaitUntil(() => File.Exists(received) && File.ReadAllText(received).EndsWith("\n")));
            Assert.StartsWith("lc-9|#|#|sample-token|#|#|", File.ReadAllText(received));
        }
        finally
        {
            GenericUtils.CloseChildProcesses();
        }
    }
}
