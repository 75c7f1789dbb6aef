/*
 * Hosts MCQ test cards and, when a card reports a test item, navigates to the MCQ test page with
 * that test's id, title and slug.
 */
namespace LantaVia.Views.CorePages.CourseDetails.TabbedDetails;

public partial class TabbedMcqTest : ContentView
{
    public static readonly BindableProperty CourseNameProperty = BindableProperty.Create(nameof(CourseName), typeof(string), typeof(TabbedMcqTest));
    public string CourseName { get => (string)GetValue(CourseNameProperty); set => SetValue(CourseNameProperty, value); }

    public TabbedMcqTest()
    {
        InitializeComponent();
    }

    async void McqTestCardTemplate_ViewDetailsClicked(object? sender, object? e)
    {
        // Any other argument, including null, causes no navigation.
        if (e is ApiService.NetworkModels.McqTestItem mcqTest)
        {
            // The course_name parameter receives the test title, not CourseName.
            await Shell.Current.GoToAsync(nameof(TestSeriesPages.McqTestPage), new Dictionary<string, object>
            {
                { "course_item_id", mcqTest.Course_item_id! },
                { "course_name", mcqTest.Title! },
                { "slug", mcqTest.Slug! }
            });
        }
    }
}
