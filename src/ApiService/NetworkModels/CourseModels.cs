/*
 * Shapes of the course API's JSON answers: the course list, a course's folder items, its MCQ
 * tests, live classes and downloadable file names. BaseApiService.SendAsync reads them with
 * snake-case, case-insensitive names, which is how the underscored property names line up with the
 * server's fields.
 */
namespace LantaVia.ApiService.NetworkModels;

public enum FileTypes
{
    VIDEO,
    VIDEO_DOWNLOADING,
    VIDEO_DOWNLOADED,
    MCQ_TEST,
    LIVE_CLASS,
    STUDY_MATERIAL
}

public class CourseFolderItem
{
    public string Id { get; set; }
    public string Course_id { get; set; }
    public string Item_type { get; set; }
    /// <summary>
    /// One Data shape carries the fields of every item type; fields absent from an item's JSON keep
    /// their defaults, 0 for numbers and null for text.
    /// </summary>
    public Data Data { get; set; }
}

public class Data
{
    public string Id { get; set; }
    public string Title { get; set; }
    public string Slug { get; set; }
    public int Duration { get; set; }
    /// <summary>
    /// These are nullable, so a missing or null date stays null rather than becoming
    /// DateTime.MinValue.
    /// </summary>
    public DateTime? Publish_date_time { get; set; }
    public DateTime? Expiry_date_time { get; set; }
    public int Questions_count { get; set; }
    public double Total_marks { get; set; }
    public string Status { get; set; }
    public int Max_watch_duration_in_minutes { get; set; }
}

public class McqTestList
{
    /// <summary>
    /// The list starts empty, so an answer that lacks the field leaves an empty list rather than
    /// null.
    /// </summary>
    public List<McqTestItem> Mcq_test_list { get; set; } = new();
}

public class McqTestItem
{
    public string Course_item_id { get; set; }
    public string Title { get; set; }
    public string Slug { get; set; }
    public string Status { get; set; }
    public DateTime? Publish_date_time { get; set; }
    public DateTime? Expiry_date_time { get; set; }
    public int Questions_count { get; set; }
    public double Total_marks { get; set; }
}

public class LiveClass
{
    public string Id { get; set; }
    public string Title { get; set; }
}

public class DownloadableFile
{
    public string Id { get; set; }
    public string Name { get; set; }
}

public class CourseList
{
    public List<CourseItem> Course_list { get; set; } = new();
}

public class CourseItem
{
    public string Id { get; set; }
    public string Title { get; set; }
    public bool Is_locked { get; set; }
    public CourseButton Btn { get; set; }
}

public class CourseButton
{
    public string Link { get; set; }
}
