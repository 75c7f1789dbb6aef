/*
 * Code-behind for a MAUI page that shows courses and a horizontally scrolling list of live
 * classes. The constructor binds the injected view model, and each appearance reloads its data.
 * Tapping a course opens either the store or a details page. The scroll buttons and size changes
 * move the live-class scroll view sideways in 200-unit steps on the dispatcher. Tapping a live
 * class gathers a device id, token and user details and passes them to a new LiveClassLauncher.
 */
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using System;
using LantaVia.ApiService.NetworkModels;
using LantaVia.MiscField.Interfaces;
using LantaVia.Storage;
using LantaVia.Utils;
using LantaVia.ViewModels;
namespace LantaVia.Views.CorePages;

public partial class Courses : ContentPage
{
    /// <summary>
    /// Injected services; storage, uniqueIdHelper, infoContainer and serverLogger are used only by
    /// the live-class launch path.
    /// </summary>
    readonly ILogger<Courses> logger;
    readonly CoursesViewModel viewModel;
    readonly ISmallDataStorage storage;
    readonly UniqueIdHelper uniqueIdHelper;
    readonly IUserInfoContainer infoContainer;
    readonly ServerLogger serverLogger;

    public Courses(ILogger<Courses> logger, CoursesViewModel viewModel, ISmallDataStorage storage, UniqueIdHelper uniqueIdHelper, IUserInfoContainer infoContainer, ServerLogger serverLogger)
    {
        InitializeComponent();
        // The same instance serves as the XAML binding source and as the data source for course
        // lookups and loading.
        BindingContext = this.viewModel = viewModel;
        this.logger = logger;
        this.storage = storage;
        this.uniqueIdHelper = uniqueIdHelper;
        this.infoContainer = infoContainer;
        this.serverLogger = serverLogger;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Runs on every appearance, so returning to this page reloads the view model's data.
        await viewModel.LoadAsync();
    }

    private async Task ScrollIndicatorGoLeft() {
        try {
        } catch (Exception e) {
            logger.LogError(e, "error while clicking scroll indicator course");

        }
    }

    private async Task ScrollIndicatorGoRight() {
        try {
            // Animated horizontal move 200 units right of the current offset, with the vertical
            // offset kept at 0; for example, ScrollX 350 targets 550.
            await LiveClassListScrollView.ScrollToAsync(LiveClassListScrollView.ScrollX + 200, 0, true);
        } catch (Exception e) {
            logger.LogError(e, "error while clicking scroll indicator course");
        }
    }
    private async Task OnBtnScrollerPressed()
    {
        try
        {

        }
        catch (Exception e)
        {
            logger.LogError(e, "error while clicking scroll indicator course");
        }
    }

    private async Task OnBtnScrollerLeftPressed()
    {
        try
        { 
            
            // Mirror of the right scroll: ScrollX 350 targets 150.
            await LiveClassListScrollView.ScrollToAsync(
                LiveClassListScrollView.ScrollX - 200,
                0,
                true);
        }
        catch (Exception e)
        {
            logger.LogError(e, "error while clicking scroll indicator course");
        }
    }
    private async void OnCourseTapped(object sender, TappedEventArgs e)
    {
        try
        {
            // The tap parameter must be a string id; any other parameter does nothing.
            if (e.Parameter is string id)
            {
                viewModel.CourseSearch = "";
                // Takes the first course with a matching Id; with no match item is null, and the
                // code goes on to the details page with the same id.
                var item = viewModel.CourseListItems.Course_list.FirstOrDefault(x => x.Id == id);

                // Only a locked course that has a button link goes to the Store route with that
                // link as "load_url"; the return keeps it from also opening details.
                if (item != null && (item.Is_locked == true) && item.Btn != null && item.Btn.Link != null) {
                    searchBarEntry.Unfocus();
                    await Shell.Current.GoToAsync("//Store", new Dictionary<string, object>
                    {
                        {"load_url", item.Btn.Link }
                    });
                    return;
                }

                searchBarEntry.Unfocus();
                // Relative navigation without animation, passing the id as the ItemId query
                // parameter.
                await Shell.Current.GoToAsync("CourseDetails", false, new Dictionary<string, object>
                {
                    { "ItemId", id }
                });
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "error while clicking scroll indicator course");
        }
    }

    private async void OnBtnScrollerBackPressed(object? sender, EventArgs e)
    {
        // The scroll work runs through the page's dispatcher, so the ScrollView is touched on the
        // UI thread.
        await Dispatcher.DispatchAsync(async () =>
        {
            try
            {
            }
            catch (Exception e)
            {
                logger.LogError(e, "error while clicking scroll indicator course");
            }
        });
    }

    private async void OnBtnScrollerRightPressed(object? sender, EventArgs e)
    {
        await Dispatcher.DispatchAsync(async () =>
        {
            try
            {
                await ScrollIndicatorGoRight();
            }
            catch (Exception e)
            {
                logger.LogError(e, "error while clicking scroll indicator course");
            }
        });
    }

    private async void OnBtnScrollerLeftPressed(object? sender, EventArgs e)
    {
        await Dispatcher.DispatchAsync(async () =>
        {
            try
            {
                await LiveClassListScrollView.ScrollToAsync(
               LiveClassListScrollView.ScrollX - 200,
               0,
               true);
            }
            catch (Exception e)
            {
                logger.LogError(e, "error while clicking scroll indicator course");
            }
        });
    }

    private async void OnLiveClassItemTapped(object? sender, TappedEventArgs e)
    {
        // Taps whose parameter is not a LiveClass return before any storage or id lookup.
        var item = e.Parameter as LiveClass;
        if (item == null) return;

        try
        {
            // The storage flag picks the device id source: the motherboard serial if it reports
            // true, otherwise the processor id.
            var doesMBWork = await storage.doesMoterboardIdWork();

            string uniqueDevcieId;
            if (doesMBWork)
            {
                uniqueDevcieId = uniqueIdHelper.GetMotherboardSerialNumber();
            }
            else
            {
                uniqueDevcieId = uniqueIdHelper.GetProcessorId();
            }

            string token = await storage.GetToken();
            // With no token or no user info the tap ends silently and no launch happens.
            if(token == null) return;
            var userInfo = infoContainer.getUserInfo();
            if(userInfo == null) {
                return;
            }

            // Launching needs personal_info; each missing field then falls back to an empty
            // string, and the name falls back to the sid text before that.
            if (userInfo.personal_info != null)
            {
                // A new launcher is built per tap from the page's shared services.
                var launcher = new LiveClassLauncher(serverLogger,logger, storage, uniqueIdHelper);
                await launcher.LaunchLiveClass(
                    item.Id,
                    token,
                    "YOUR_ORGANIZATION_ID",
                    userInfo?.personal_info?.id ?? "",
                    userInfo?.personal_info?.mobile ?? "",
                    userInfo?.personal_info?.name ?? userInfo?.personal_info?.sid.ToString() ?? ""
                );
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error while launching live classes: Courses.cs");
        }
    }

    private async void ScrollView_SizeChanged(object? sender, EventArgs e)
    {
        await Dispatcher.DispatchAsync(async () =>
        {
            try
            {
                // Each size change moves the list another 200 units right of its current offset.
                await LiveClassListScrollView.ScrollToAsync(
                LiveClassListScrollView.ScrollX + 200,
                0,
                true);
            }
            catch (Exception e)
            {
                logger.LogError(e, "error while clicking scroll indicator course");
            }
        });
    }
}
