using LantaVia.MiscField.Interfaces;
using LantaVia.ViewModels;
using LantaVia.Views;
using LantaVia.Views.CorePages;
using LantaVia.Views.CorePages.CourseDetails;
using LantaVia.Views.CorePages.CourseDetails.TestSeriesPages;
using LantaVia.ViewSpecificModels;

namespace LantaVia;

/// <summary>
/// The window's Shell: a page for every absolute route the app goes to, and the sidebar as its
/// flyout, whose selection follows each navigation.
/// </summary>
public partial class AppShell : Shell
{
    /// <summary>
    /// Routes whose screens this code doesn't hold; each gets a plain titled page.
    /// </summary>
    private static readonly string[] PlainRoutes =
    {
        "Home", "LiveClasses", "MainsTest", "PrelimsTest", "Store", "Chat", "Notifications", "RegisteredDevices",
        "CustomerSupport", "Mentoring", "Faq", "MyAccount", "UploadLogs", "Settings", "Logout", "MainPage",
        "GenericDeviceErrors", "DeviceRegistration", "DeviceMismatch", "DeviceSwitchDetected", "EditPersonalInfo", "VersionUpgrade"
    };

    private readonly NavigationViewModel viewModel;
    private readonly IUserInfoContainer infoContainer;

    public AppShell(NavigationViewModel viewModel, IUserInfoContainer infoContainer)
    {
        InitializeComponent();
        BindingContext = this.viewModel = viewModel;
        this.infoContainer = infoContainer;
        LogoutEntry.Content = (View)((DataTemplate)Resources["SidebarEntry"]).CreateContent();

        Items.Add(new ShellContent { Route = "Course", Title = "Home", ContentTemplate = new DataTemplate(typeof(Courses)) });
        Items.Add(new ShellContent { Route = "NoticeBoard", Title = "Notice Board", ContentTemplate = new DataTemplate(typeof(NoticeBoardPage)) });
        foreach (var route in PlainRoutes)
        {
            Items.Add(new ShellContent { Route = route, Title = route, ContentTemplate = new DataTemplate(() => new RoutePage(route)) });
        }

        Routing.RegisterRoute("CourseDetails", typeof(CourseDetails));
        Routing.RegisterRoute(nameof(McqTestPage), typeof(McqTestPage));
        Navigated += (sender, e) => viewModel.changeSelectedItemColors(e.Current.Location.OriginalString, infoContainer);
    }

    /// <summary>
    /// Shows the sidebar for the user's info, on the current route.
    /// </summary>
    public void RefreshSidebar() => viewModel.changeSelectedItemColors(CurrentState.Location.OriginalString, infoContainer);

    private async void OnSidebarItemTapped(object sender, TappedEventArgs e)
    {
        if (e.Parameter is SidebarItems item)
        {
            await GoToAsync(item.Route);
        }
    }
}
