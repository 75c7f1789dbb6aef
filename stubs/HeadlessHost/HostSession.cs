// Stand-in for the Windows platform host: starts the app against the stand-in server, does the
// platform's part (window, handlers, alerts, scrolling) and shows each screen as text.
using ApiServer;
using CommunityToolkit.Maui.Views;
using LantaVia;
using LantaVia.ApiService;
using LantaVia.Storage;
using LantaVia.Utils;
using LiteHtmlMaui.Controls;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Internals;
using System.Text;

namespace HeadlessHost;

public sealed class HostSession
{
    private MauiApp mauiApp;
    private AlertArguments pendingAlert;
    private readonly HashSet<ScrollView> hookedScrollViews = new();

    public StandInServer Server { get; private set; }
    public App App { get; private set; }
    public Window Window { get; private set; }
    public IServiceProvider Services => mauiApp.Services;
    public List<string> Alerts { get; } = new();
    public string Route => Shell.Current.CurrentState.Location.OriginalString;
    /// <summary>The page shown; the platform makes a Shell content's page when it first shows it.</summary>
    public Page CurrentPage => Shell.Current.CurrentPage ?? ((IShellContentController)Shell.Current.CurrentItem.CurrentItem.CurrentItem).GetOrCreateContent();

    /// <summary>
    /// Starts the server on the data file and the app on the data folder; a new folder is signed
    /// in as the data's user (the stand-in for the sign-in flow).
    /// </summary>
    public static async Task<HostSession> StartAsync(string dataDirectory, string dataFile)
    {
        HeadlessPlatform.Install(dataDirectory);
        var session = new HostSession();
        var server = session.Server = await StandInServer.StartAsync(dataFile);
        Cert.prod_cert = server.ClientCertPfxBase64Ascii;
        Cert.prod_cert_pass = server.ClientCertPasswordBase64Ascii;
        Cert.public_pin_cert_hash = server.PublicKeyPin;
        Environment.SetEnvironmentVariable("LANTAVIA_API_URL", server.BaseUrl);

        await session.SignInAsync();

        session.mauiApp = MauiProgram.CreateMauiApp(builder =>
        {
            builder.Services.AddKeyedSingleton<Func<Page, AlertArguments, Task<bool>>>("Microsoft.Maui.Controls.DisplayAlert",
                (services, key) => (page, alert) => session.ShowAlert(alert));
            builder.Services.AddSingleton(new HttpClient(new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => cert?.Thumbprint == server.ServerCertificate.Thumbprint
            }));
        });
        var context = new MauiContext(session.mauiApp.Services);
        session.App = (App)session.mauiApp.Services.GetRequiredService<IApplication>();
        session.Window = (Window)((IApplication)session.App).CreateWindow(null);
        session.Window.Handler = new HostHandler(context);
        session.Window.Page.Handler = new HostHandler(context);
        ((IWindow)session.Window).Created();
        await session.App.Started;
        session.Hook();
        return session;
    }

    /// <summary>
    /// The stand-in for the sign-in flow: with no token stored, the data's token is stored; the
    /// device id the app will send is registered with the server.
    /// </summary>
    public async Task SignInAsync()
    {
        var storage = new SecureSmallDataStorage();
        if (await storage.GetToken() == null)
            await storage.storeToken(Server.Data["token"].ToString());
        Server.RegisterDevice(await new UniqueIdHelper().getUUIDInLast(storage));
    }

    Task<bool> ShowAlert(AlertArguments alert)
    {
        Alerts.Add($"{alert.Title}: {alert.Message}");
        pendingAlert = alert;
        return alert.Result.Task;
    }

    /// <summary>Answers the open alert: true is its accept button, false its cancel button.</summary>
    public bool AnswerAlert(bool accept)
    {
        var alert = pendingAlert;
        pendingAlert = null;
        alert?.SetResult(accept);
        return alert != null;
    }

    public async Task GoToAsync(string route)
    {
        await Shell.Current.GoToAsync(route);
        Hook();
    }

    /// <summary>What the platform does for the shown page: appearing, and scroll views that scroll.</summary>
    public void Hook()
    {
        ((IPageController)CurrentPage).SendAppearing();
        foreach (var scrollView in HostUi.Descendants(CurrentPage).OfType<ScrollView>().Where(hookedScrollViews.Add))
        {
            scrollView.ScrollToRequested += (sender, e) =>
            {
                scrollView.SetScrolledPosition(Math.Max(0, e.ScrollX), Math.Max(0, e.ScrollY));
                ((IScrollView)scrollView).ScrollFinished();
            };
        }
    }

    IEnumerable<Element> Visible(Element root) =>
        root is VisualElement { IsVisible: false } ? Enumerable.Empty<Element>()
            : new[] { root }.Concat(((IElementController)root).LogicalChildren.ToList().SelectMany(Visible));

    IEnumerable<Element> Shown() =>
        Visible(CurrentPage).Concat(Popup.Open.ToList().SelectMany(Visible)).Concat(Visible((Element)Shell.Current.FlyoutContent));

    /// <summary>Finds a shown element by its text, its name or its placeholder.</summary>
    public Element Find(string textOrName) =>
        Shown().FirstOrDefault(e => e.StyleId == textOrName || TextOf(e) == textOrName || e is Entry entry && entry.Placeholder == textOrName);

    /// <summary>Taps what shows the text (or has the name), or the nearest container it is in that takes taps.</summary>
    public bool Tap(string textOrName)
    {
        for (var element = Find(textOrName); element != null; element = element.Parent)
        {
            if (element is Button || element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
            {
                HostUi.Tap((View)element);
                return true;
            }
        }

        return false;
    }

    public bool Type(string entryName, string text)
    {
        if (Find(entryName) is not InputView input)
            return false;
        input.Text = text;
        return true;
    }

    static string TextOf(Element element) => element switch
    {
        Label label => label.Text ?? label.FormattedText?.ToString(),
        Button button => button.Text,
        LiteHtml html => html.Html,
        _ => null
    };

    /// <summary>The screen as text: route, sidebar, page, popups and the open alert.</summary>
    public string Screen()
    {
        var text = new StringBuilder($"== {Route} ==\n-- sidebar --\n");
        foreach (var entry in Visible((Element)Shell.Current.FlyoutContent).OfType<HorizontalStackLayout>())
            text.AppendLine($"  {entry.Children.OfType<Label>().FirstOrDefault()?.Text} ({(entry.Children.OfType<Image>().FirstOrDefault()?.Source as FileImageSource)?.File})");
        text.AppendLine($"-- {CurrentPage.Title} --");
        foreach (var element in Visible(CurrentPage).Concat(Popup.Open.ToList().SelectMany(Visible)))
        {
            var line = element switch
            {
                Popup => "-- popup --",
                Button button => $"[{button.Text}]",
                Entry entry => $"<{entry.StyleId ?? entry.Placeholder}: {entry.Text}>",
                _ => TextOf(element)
            };
            if (!string.IsNullOrWhiteSpace(line))
                text.AppendLine("  " + line);
        }

        if (pendingAlert != null)
            text.AppendLine($"-- alert: {pendingAlert.Title}: {pendingAlert.Message} [{pendingAlert.Accept}] [{pendingAlert.Cancel}] --");
        return text.ToString();
    }

    public static async Task<bool> WaitUntil(Func<bool> condition, int milliseconds = 10000)
    {
        for (var waited = 0; !condition(); waited += 50)
        {
            if (waited > milliseconds)
                return false;
            await Task.Delay(50);
        }

        return true;
    }
}

/// <summary>The platform side of a window or page: nothing to draw, only the MauiContext.</summary>
class HostHandler(IMauiContext context) : IViewHandler
{
    public IMauiContext MauiContext => context;
    public IElement VirtualView { get; private set; }
    public object PlatformView => null;
    public bool HasContainer { get; set; }
    public object ContainerView => null;
    IView IViewHandler.VirtualView => VirtualView as IView;
    public void SetMauiContext(IMauiContext mauiContext) { }
    public void SetVirtualView(IElement view) => VirtualView = view;
    public void UpdateValue(string property) { }
    public void Invoke(string command, object args = null) { }
    public void DisconnectHandler() { }
    public Size GetDesiredSize(double widthConstraint, double heightConstraint) => Size.Zero;
    public void PlatformArrange(Rect frame) { }
}
