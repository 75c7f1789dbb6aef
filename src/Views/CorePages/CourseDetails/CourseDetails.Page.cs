/*
 * Shows one course. Shell navigation passes in ItemId, and that starts a load through the view
 * model that is also the page's BindingContext. A failed load shows an alert and leaves the
 * earlier content in place. The stored phone number picks the study material folder.
 * FolderItemTemplateSelector picks each folder item's template from its Item_type text.
 */
using LantaVia.ApiService.NetworkModels;
using LantaVia.MiscField.Interfaces;
using LantaVia.Popups;
using LantaVia.Storage;
using LantaVia.Utils;
using LantaVia.ViewModels;
using Microsoft.Extensions.Logging;

namespace LantaVia.Views.CorePages.CourseDetails;

/// <summary>
/// The course of the ItemId query: its folder items by type, study material, MCQ tests and mains practice.
/// </summary>
public partial class CourseDetails : IQueryAttributable
{
    readonly CourseDetailsViewModel viewModel;
    readonly ISmallDataStorage storage;
    readonly ILogger<CourseDetails> logger;
    readonly UniqueIdHelper uniqueIdHelper;
    readonly IUserInfoContainer infoContiner;
    readonly ServerLogger serverLogger;
    RequestVideoAccessPopup requestVideoAccessPopup;
    SubmitMainsTestPracticeCopyPopup submitMainsTestPopup;
    string itemId;

    public CourseDetails(CourseDetailsViewModel viewModel, ISmallDataStorage storage, ILogger<CourseDetails> logger, UniqueIdHelper uniqueIdHelper, IUserInfoContainer infoContiner, ServerLogger serverLogger)
    {
        InitializeComponent();
        // The field and the BindingContext point to one view model instance, so anything
        // LoadCourse sets shows up in the bound views.
        BindingContext = this.viewModel = viewModel;
        this.storage = storage;
        this.logger = logger;
        this.uniqueIdHelper = uniqueIdHelper;
        this.infoContiner = infoContiner;
        this.serverLogger = serverLogger;
    }

    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        // The dictionary indexer throws when the query has no ItemId key. A null value becomes ""
        // through the interpolation.
        itemId = $"{query["ItemId"]}";
        // The load runs without being awaited, so ApplyQueryAttributes returns at once. Each
        // navigation starts a new load for the new itemId.
        _ = GetCourseFolderDetails();
    }

    /// <summary>Loads the course again; a failed load is shown and what was shown stays.</summary>
    async Task GetCourseFolderDetails()
    {
        // The phone number names the study material folder. With none stored, the path becomes
        // StudyMaterial/default/{itemId} under the app data folder.
        var error = await viewModel.LoadCourse(itemId, await storage.getPhoneNumber() ?? "default");
        if (error != null)
            await Shell.Current.DisplayAlert("Warning", error, "OK");
    }
}

/// <summary>Picks a folder item's template by its Item_type.</summary>
public class FolderItemTemplateSelector : DataTemplateSelector
{
    public DataTemplate Video { get; set; }
    public DataTemplate McqTest { get; set; }
    public DataTemplate LiveClass { get; set; }
    public DataTemplate Other { get; set; }

    /// <summary>
    /// Item_type is compared against the names of the FileTypes members. For example,
    /// "VIDEO_DOWNLOADED" gets Video, and an unknown or null type gets Other.
    /// </summary>
    protected override DataTemplate OnSelectTemplate(object item, BindableObject container) => ((CourseFolderItem)item).Item_type switch
    {
        nameof(FileTypes.VIDEO) or nameof(FileTypes.VIDEO_DOWNLOADING) or nameof(FileTypes.VIDEO_DOWNLOADED) => Video,
        nameof(FileTypes.MCQ_TEST) => McqTest,
        nameof(FileTypes.LIVE_CLASS) => LiveClass,
        _ => Other,
    };
}
