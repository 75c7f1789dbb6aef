/*
 * Shared result and error shapes. Resource carries either the data or a message to show,
 * ErrorResponse is the body BaseApiService reads on a 412, and the last classes hold a presigned
 * upload URL and the announcements.
 */
namespace LantaVia.ApiService.NetworkModels;

public enum Status
{
    Success,
    Error
}

/// <summary>
/// What a network service answers: the data on success, else the message to show.
/// </summary>
public class Resource<T>
{
    public Status Status { get; set; }
    public T Data { get; set; }
    public string Message { get; set; }

    /// <summary>
    /// Success leaves Message null, and Error leaves Data at its default, so callers check Status
    /// before reading either.
    /// </summary>
    public static Resource<T> Success(T data) => new() { Status = Status.Success, Data = data };

    public static Resource<T> Error(string message) => new() { Status = Status.Error, Message = message };
}

public class ErrorResponse
{
    public string Code { get; set; }
    public ErrorData Data { get; set; }
}

public class ErrorData
{
    public string Message { get; set; }
}

public class PresignedUrl
{
    public string Url { get; set; }
}

public class OnlyAnnouncements
{
    /// <summary>
    /// The list starts empty, so an answer without announcements still gives a list to bind.
    /// </summary>
    public List<Announcements> Announcements { get; set; } = new();
}

public class Announcements
{
    public string Title { get; set; }
    public string Description { get; set; }
    public string Link { get; set; }
}
