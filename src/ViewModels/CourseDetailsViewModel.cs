using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using LantaVia.ApiService.NetworkModels;
using LantaVia.ApiService.NetworkServices;

namespace LantaVia.ViewModels;

/// <summary>
/// A course's folder items, MCQ tests and downloaded study material, and its requests.
/// </summary>
public partial class CourseDetailsViewModel(CourseApiService courseApiService) : ObservableObject
{
    [ObservableProperty]
    public ObservableCollection<CourseFolderItem> courseDetailsList = new();

    [ObservableProperty]
    public McqTestList mcqTestListItems = new();

    [ObservableProperty]
    public ObservableCollection<DownloadableFile> studyMaterialList = new();

    /// <summary>Bytes of the course's downloaded study material.</summary>
    [ObservableProperty]
    public long totalCourseSize;

    string courseId, studyMaterialFolder;

    /// <summary>
    /// Loads the course's items and tests and reads its study material from the phone number's
    /// folder; answers the message of a failed load, which keeps what is shown.
    /// </summary>
    public async Task<string> LoadCourse(string id, string phoneNumber)
    {
        courseId = id;
        ComputeTotalCourseSize(id, phoneNumber);
        var items = await courseApiService.GetCourseFolderItems(id);
        if (items.Status == Status.Error) return items.Message;
        CourseDetailsList = new(items.Data);
        var tests = await courseApiService.GetMcqTests(id);
        if (tests.Status == Status.Error) return tests.Message;
        McqTestListItems = tests.Data;
        return null;
    }

    /// <summary>
    /// Lists the course's downloaded files and sums their size; may run off the UI thread, so the
    /// results are set on it.
    /// </summary>
    public void ComputeTotalCourseSize(string id, string phoneNumber)
    {
        studyMaterialFolder = Path.Combine(FileSystem.Current.AppDataDirectory, "LorveRix", "StudyMaterial", phoneNumber, id);
        var files = Directory.Exists(studyMaterialFolder) ? new DirectoryInfo(studyMaterialFolder).GetFiles() : [];
        MainThread.BeginInvokeOnMainThread(() =>
        {
            StudyMaterialList = new(files.Select(f => new DownloadableFile { Id = f.Name, Name = f.Name }));
            TotalCourseSize = files.Sum(f => f.Length);
        });
    }

    public Task DeleteDownloadedStudyMaterial(string fileId)
    {
        File.Delete(Path.Combine(studyMaterialFolder, Path.GetFileName(fileId)));
        return Task.CompletedTask;
    }

    /// <summary>True when the server says the item's course has not expired.</summary>
    public async Task<bool> GetCourseExpiry(string itemId)
    {
        var response = await courseApiService.GetCourseExpiry(itemId);
        return response.Status == Status.Success && !response.Data.Expired;
    }

    public Task<Resource<object>> RequestVideoAccess(string itemId, string reason) => courseApiService.RequestVideoAccess(itemId, reason);

    public Task<Resource<object>> SubmitMainsPracticeCopy(string filePath) => courseApiService.SubmitMainsPracticeCopy(courseId, filePath);
}
