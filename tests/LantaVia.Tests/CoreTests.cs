/*
 * Checks the app's helpers one at a time with the shared headless session in place. It covers the
 * headers the token handler adds, value converters, custom views and templates firing their events
 * through HostUi taps, file encryption and SHA-256 hashing, drive-space helpers, URL-safe Base64
 * decoding and the DNS toggle's error result. Tests that build views or storage first read
 * TestPlatform.Session, so the shared HostSession exists before they run. Tests that format dates
 * or numbers set CultureInfo.CurrentCulture to invariant, so month names and AM/PM come out the
 * same on any machine.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using CommunityToolkit.Maui.Views;
using HeadlessHost;
using LantaVia.ApiService;
using LantaVia.ApiService.NetworkModels;
using LantaVia.Converters;
using LantaVia.CustomViews;
using LantaVia.Extenstions;
using LantaVia.Storage;
using LantaVia.Templates;
using LantaVia.Utils;
using LiteHtmlMaui.Controls;

namespace LantaVia.Tests;

public class CoreTests
{
    /// <summary>
    /// A handler that records each request and answers 200 OK without touching the network, so the
    /// test can read the headers TokenHandler put on the request.
    /// </summary>
    class Capture : HttpMessageHandler
    {
        /// <summary>
        /// Overwritten on every send, so it holds only the most recent request.
        /// </summary>
        public HttpRequestMessage Last;

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken token)
        {
            Last = request;
            return Task.FromResult(new HttpResponseMessage(System.Net.HttpStatusCode.OK));
        }
    }

    [Fact]
    public async Task TokenHandlerAddsHeadersAndFallsBackToStoredId()
    {
        _ = TestPlatform.Session;
        var storage = new SecureSmallDataStorage();
        // Both flags start as true, so the false asserts below show that the handler itself
        // cleared them.
        await storage.setDoesMoterboardIdWork(true);
        await storage.setDoesProcessorIdWork(true);
        var capture = new Capture();
        var client = new HttpClient(new TokenHandler(capture, storage, new UniqueIdHelper()));

        // The loopback URL is never contacted, because Capture answers in place of the network.
        await client.GetAsync("https://127.0.0.1/api/v1/courses/");
        var first = capture.Last;
        Assert.Equal("Bearer sample-token", first.Headers.Authorization.ToString());
        Assert.Equal("WC", first.Headers.GetValues("S").Single());
        Assert.Equal("251203", first.Headers.GetValues("V").Single());
        Assert.Equal("application/json; version=1.0", first.Headers.Accept.ToString());
        // No WMI here: both hardware sources are flagged off for good and the stored id is used.
        Assert.False(await storage.doesMoterboardIdWork());
        Assert.False(await storage.doesProcessorIdWork());
        // The D header must match the stored UUID, which shows that the fallback id is the one
        // sent.
        var deviceId = first.Headers.GetValues("D").Single();
        Assert.Equal(await storage.getUUID(), deviceId);

        // The login endpoint goes out without the bearer token but with the same device id, so the
        // id stays stable across requests.
        await client.GetAsync("https://127.0.0.1/api/v1/otp-login/");
        Assert.Null(capture.Last.Headers.Authorization);
        Assert.Equal(deviceId, capture.Last.Headers.GetValues("D").Single());
    }

    [Fact]
    public void FirstCommitConvertersFormatAndCheckTheirInput()
    {
        var culture = CultureInfo.InvariantCulture;
        // A Local-kind value is printed unchanged by the UTC-to-local converter below, giving
        // 14:07 as "02:07 PM".
        var local = new DateTime(2024, 3, 5, 14, 7, 0, DateTimeKind.Local);
        Assert.Equal("Requested 5-Mar-2024", new DateOfRequestMultiConverter().Convert(new object[] { "Requested", local }, null, null, culture));
        Assert.Equal("Requested N/A", new DateOfRequestMultiConverter().Convert(new object[] { "Requested", null }, null, null, culture));
        // An array with only one value takes the converter's "Invalid Data" branch.
        Assert.Equal("Invalid Data", new DateOfRequestMultiConverter().Convert(new object[] { "x" }, null, null, culture));

        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        var withTime = new UTCDateToLocalConverterWithTime();
        Assert.Equal("5 Mar 2024 02:07 PM", withTime.Convert(local, null, null, culture));
        // The current TZ value is saved, so the finally block can give later tests back the zone
        // they started with.
        var zone = Environment.GetEnvironmentVariable("TZ");
        try
        {
            // A new TZ only takes effect once ClearCachedData drops the cached local zone.
            // Asia/Kolkata has no daylight saving, so 09:05 UTC becomes 14:35 all year.
            Environment.SetEnvironmentVariable("TZ", "Asia/Kolkata");
            TimeZoneInfo.ClearCachedData();
            // A string without an offset is UTC, shown in local time (UTC+5:30 here).
            Assert.Equal("5 Mar 2024 02:35 PM", withTime.Convert("2024-03-05 09:05", null, null, culture));
        }
        finally
        {
            // If TZ was unset, zone is null, and setting null removes the variable again.
            Environment.SetEnvironmentVariable("TZ", zone);
            TimeZoneInfo.ClearCachedData();
        }
        // An int is neither a date nor a string, so the converter falls back to "N/A".
        Assert.Equal("N/A", withTime.Convert(42, null, null, culture));

        var video = new CourseFolderItem { Item_type = "VIDEO_DOWNLOADED" };
        var templates = new ViewTemplateConverters();
        // The result is true only when the item's Item_type equals the parameter. A bare string
        // gives false even when it matches.
        Assert.Equal(true, templates.Convert(video, null, "VIDEO_DOWNLOADED", culture));
        Assert.Equal(false, templates.Convert(video, null, "VIDEO", culture));
        Assert.Equal(false, templates.Convert("VIDEO", null, "VIDEO", culture));

        var watch = new WatchTimeConverter();
        // 3725 s is 1 h 2 m 5 s, and 135 min is 2 h 15 m.
        Assert.Equal("1h:2m:5s out of 2h:15m", watch.Convert(new object[] { 3725, new Data { Max_watch_duration_in_minutes = 135 } }, null, null, culture));
        // 59 s is under a minute, so it shows as "0m" with no hours or seconds.
        Assert.Equal("0m out of 30m", watch.Convert(new object[] { 59, new Data { Max_watch_duration_in_minutes = 30 } }, null, null, culture));
        Assert.Equal("N/A", watch.Convert(new object[] { null, new Data() }, null, null, culture));
    }

    [Fact]
    public void NewConvertersFormatTheirValue()
    {
        var culture = CultureInfo.InvariantCulture;
        CultureInfo.CurrentCulture = culture;
        Assert.Equal("5 Mar 2024", new UTCDateToLocalConverter().Convert(new DateTime(2024, 3, 5, 12, 0, 0, DateTimeKind.Local), null, null, culture));
        Assert.Equal("42.5%", new DoubleToPercentage().Convert(42.5, null, null, culture));
        // The progress converter divides by 100, so 42.5 becomes 0.425.
        Assert.Equal(0.425, new DoubleToProgressPercentage().Convert(42.5, null, null, culture));
        // Tags are stripped and the &amp; entity is decoded.
        Assert.Equal("Tom & Jerry", new TextValueConverters().Convert("<p>Tom &amp; <b>Jerry</b></p>", null, null, culture));
        // The input is read as minutes: 90 becomes 1h 30m.
        Assert.Equal("1h 30m", new DurationConverter().Convert(90, null, null, culture));
        // 1572864 bytes is 1.5 × 1048576, shown as binary megabytes with two decimals.
        Assert.Equal("1.50 MB", new BytesToMbConverter().Convert(1572864L, null, null, culture));
        Assert.Equal("Opened 3 times", new OpenCountConverter().Convert(3, null, null, culture));
    }

    static void UseAppResources() => _ = TestPlatform.Session;

    [Fact]
    public void ReadMoreShowsThePopupAndItsCloseRaisesPopupClosed()
    {
        UseAppResources();
        var view = new ExpandableLiteHtmlView { HtmlText = "<p>Polity notes</p>" };
        var parts = HostUi.Descendants(view).ToList();
        Assert.Equal("<p>Polity notes</p>", parts.OfType<LiteHtml>().Single().Html);
        bool closed = false;
        view.PopupClosed += (s, e) => closed = true;

        // Read More opens a LiteHtmlPopup that carries the same HTML as the view.
        HostUi.Tap(parts.OfType<Button>().Single(b => b.Text == "Read More"));
        var popup = Assert.IsType<LiteHtmlPopup>(Popup.Open.Last());
        Assert.Equal("<p>Polity notes</p>", HostUi.Descendants(popup).OfType<LiteHtml>().Single().Html);

        // The popup's X button closes it and raises PopupClosed on the owning view.
        HostUi.Tap(HostUi.Descendants(popup).OfType<Button>().Single(b => b.Text == "X"));
        Assert.True(closed);
        Assert.DoesNotContain(popup, Popup.Open);

        // ReadMoreText replaces the button's default caption.
        var renamed = new ExpandableLiteHtmlView { ReadMoreText = "Read all" };
        Assert.Equal("Read all", HostUi.Descendants(renamed).OfType<Button>().Single().Text);
    }

    [Fact]
    public void TemplatesAndButtonsRaiseTheirEvents()
    {
        UseAppResources();
        var download = new PartialDownloadButton();
        bool downloadClicked = false;
        download.DownloadClicked += (s, e) => downloadClicked = true;
        // The first HorizontalStackLayout carries the tap recognizer that raises DownloadClicked.
        HostUi.Tap(HostUi.Descendants(download).OfType<HorizontalStackLayout>().First());
        Assert.True(downloadClicked);

        var test = new McqTestItem { Title = "Polity Test 1" };
        var card = new McqTestCardTemplate { McqTest = test, BindingContext = test };
        McqTestItem opened = null;
        card.ViewDetailsClicked += (s, item) => opened = item;
        // The card passes its own McqTest instance to ViewDetailsClicked, so the handler receives
        // that exact object.
        HostUi.Tap(HostUi.Descendants(card).OfType<Button>().Single());
        Assert.Same(test, opened);

        var folderItem = new CourseFolderItem { Id = "i-2", Item_type = "MCQ_TEST", Data = new Data { Title = "Polity Test 1", Status = "expired" } };
        var itemTemplate = new McqTestItemTemplate { BindingContext = folderItem };
        CourseFolderItem forwarded = null;
        itemTemplate.ViewDetailsClicked += (s, item) => forwarded = item;
        var viewButton = HostUi.Descendants(itemTemplate).OfType<ViewMcqTestButton>().Single();
        object parameter = null;
        viewButton.ViewContnet += (s, e) => parameter = ((TappedEventArgs)e).Parameter;
        // Paramerters is the object that ViewContnet reports as TappedEventArgs.Parameter.
        viewButton.Paramerters = folderItem.Data;
        // One tap raises both the button's ViewContnet and the template's ViewDetailsClicked with
        // the bound folder item.
        HostUi.Tap(HostUi.Descendants(viewButton).OfType<FlexLayout>().First());
        Assert.Same(folderItem, forwarded);
        Assert.Same(folderItem.Data, parameter);
    }

    [Fact]
    public async Task FileHelpersRoundTripHashAndMeasure()
    {
        var path = Path.Combine(FileSystem.Current.CacheDirectory, "material.pdf");
        var content = Encoding.UTF8.GetBytes("study material body");
        File.WriteAllBytes(path, content);
        // The file is encrypted in place. Decrypting with the same two strings must restore the
        // exact bytes.
        FileEncryptor.EncryptFile(path, "secret", "ck-100");
        Assert.NotEqual(content, File.ReadAllBytes(path));
        FileEncryptor.DecryptFile(path, "secret", "ck-100");
        Assert.Equal(content, File.ReadAllBytes(path));

        using var stream = new MemoryStream(Encoding.ASCII.GetBytes("abc"));
        // The position is moved to 2, yet the expected hash is the SHA-256 of all of "abc". This
        // shows the helper hashes from the start of the stream.
        stream.Position = 2;
        Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", await HashHelper.ComputeSha256HashAsync(stream, default));
        // Upper-case hex is accepted, and the stream is reused after the first hash was read.
        Assert.True(await HashHelper.ValidateSha256Async(stream, "BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD", default));

        var (root, free, _) = DriveSpaceChecker.GetSymlinkDriveSpace(path);
        // A tolerance of 64 << 20 bytes (64 MiB) allows free space to change between the two
        // readings.
        Assert.Equal(new DriveInfo(root).AvailableFreeSpace, free, (double)(64 << 20));
        Assert.True(DriveHelper.getDriveFreeSpace() > 0);
        Assert.True(Directory.Exists(Path.Combine(FileSystem.Current.AppDataDirectory, "LorveRix", "StudyMaterial")));
    }

    [Fact]
    public void UrlSafeBase64AndDnsErrorBranch()
    {
        // '_' stands for '/', and "YWI/" decodes to the bytes of "ab?".
        Assert.Equal("ab?", StringExtensions.UrlSafeBase64Decode("YWI_"));
        // Missing padding is restored: "YQ" is read as "YQ==" and "YWI" as "YWI=".
        Assert.Equal("a", StringExtensions.UrlSafeBase64Decode("YQ"));
        Assert.Equal("ab", StringExtensions.UrlSafeBase64Decode("YWI"));
        // Five characters leave a remainder of 1 modulo 4, which no padding can complete, so a
        // FormatException is thrown.
        Assert.Throws<FormatException>(() => StringExtensions.UrlSafeBase64Decode("YWJjZ"));

        // On this host the DNS toggle can't reach the network settings and reports a failure with
        // this message.
        var result = DNSSettingsManager.ToggleDNS();
        Assert.False(result.Success);
        Assert.Equal("Error accessing network settings", result.Message);
    }
}
