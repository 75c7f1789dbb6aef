/*
 * Course endpoints as thin wrappers over BaseApiService.SendAsync. GETs fetch the course list,
 * live classes, a course's items and MCQ tests, and an item's expiry. POSTs send a video access
 * request and a mains practice copy. Each method returns the Resource that SendAsync builds.
 */
using System.Net.Http.Json;
using LantaVia.ApiService.NetworkModels;
using LantaVia.Config;
using LantaVia.Factory;
using LantaVia.Storage;

namespace LantaVia.ApiService.NetworkServices;

/// <summary>
/// The course loads and requests of the course list and course details pages.
/// </summary>
public class CourseApiService(Configs configs, ISmallDataStorage smallDataStorage, DatabaseFactory factory) : BaseApiService(configs, smallDataStorage, factory)
{
    /// <summary>
    /// Read from an answer such as {"expired": true} through the case-insensitive options.
    /// </summary>
    public record CourseExpiry(bool Expired);

    public Task<Resource<CourseList>> GetCourses() => SendAsync<CourseList>(HttpMethod.Get, "api/v1/courses/");

    public Task<Resource<List<LiveClass>>> GetLiveClasses() => SendAsync<List<LiveClass>>(HttpMethod.Get, "api/v1/live-classes/");

    public Task<Resource<List<CourseFolderItem>>> GetCourseFolderItems(string courseId) => SendAsync<List<CourseFolderItem>>(HttpMethod.Get, $"api/v1/courses/{courseId}/items/");

    public Task<Resource<McqTestList>> GetMcqTests(string courseId) => SendAsync<McqTestList>(HttpMethod.Get, $"api/v1/courses/{courseId}/mcq-tests/");

    public Task<Resource<CourseExpiry>> GetCourseExpiry(string itemId) => SendAsync<CourseExpiry>(HttpMethod.Get, $"api/v1/course-items/{itemId}/expiry/");

    /// <summary>
    /// The body is a JSON object with a single reason field.
    /// </summary>
    public Task<Resource<object>> RequestVideoAccess(string itemId, string reason) => SendAsync<object>(HttpMethod.Post, $"api/v1/course-items/{itemId}/video-access/", JsonContent.Create(new { reason }));

    public async Task<Resource<object>> SubmitMainsPracticeCopy(string courseId, string filePath)
    {
        // Opening the file here lies outside SendAsync's try, so a missing file throws to the
        // caller instead of returning an Error. The stream stays open until the awaited send
        // finishes.
        await using var file = File.OpenRead(filePath);
        // The file goes as the multipart part "copy", under its own file name.
        var content = new MultipartFormDataContent { { new StreamContent(file), "copy", Path.GetFileName(filePath) } };
        return await SendAsync<object>(HttpMethod.Post, $"api/v1/courses/{courseId}/mains-practice/", content);
    }
}
