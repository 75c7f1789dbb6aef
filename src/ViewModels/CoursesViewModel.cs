using CommunityToolkit.Mvvm.ComponentModel;
using LantaVia.ApiService.NetworkModels;
using LantaVia.ApiService.NetworkServices;

namespace LantaVia.ViewModels;

/// <summary>
/// The course list page: the search text, the courses and the live classes.
/// </summary>
public partial class CoursesViewModel(CourseApiService courseApiService) : ObservableObject
{
    [ObservableProperty]
    public string courseSearch = "";

    [ObservableProperty]
    public CourseList courseListItems = new();

    [ObservableProperty]
    public List<LiveClass> liveClasses = new();

    /// <summary>
    /// Loads the courses and the live classes; a failed load leaves the shown ones as they are.
    /// </summary>
    public async Task LoadAsync()
    {
        var courses = await courseApiService.GetCourses();
        if (courses.Status == Status.Success && courses.Data != null) CourseListItems = courses.Data;
        var live = await courseApiService.GetLiveClasses();
        if (live.Status == Status.Success && live.Data != null) LiveClasses = live.Data;
    }
}
