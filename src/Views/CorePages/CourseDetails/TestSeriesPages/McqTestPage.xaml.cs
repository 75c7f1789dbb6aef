namespace LantaVia.Views.CorePages.CourseDetails.TestSeriesPages;

/// <summary>
/// The MCQ test it was opened for, from the query's course_item_id, course_name and slug.
/// </summary>
public partial class McqTestPage : ContentPage, IQueryAttributable
{
    public McqTestPage()
    {
        InitializeComponent();
    }

    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        string Read(string key) => query.TryGetValue(key, out var value) ? $"{value}" : "";
        CourseNameLabel.Text = Read("course_name");
        CourseItemIdLabel.Text = $"Item: {Read("course_item_id")}";
        SlugLabel.Text = $"Slug: {Read("slug")}";
    }
}
