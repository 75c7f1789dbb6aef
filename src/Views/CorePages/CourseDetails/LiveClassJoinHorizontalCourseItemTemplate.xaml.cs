namespace LantaVia.Views.CorePages.CourseDetails;

/// <summary>
/// A live class of the course; Attend is raised with this view, whose BindingContext is the item.
/// </summary>
public partial class LiveClassJoinHorizontalCourseItemTemplate : ContentView
{
    public event EventHandler AttendClicked;

    public LiveClassJoinHorizontalCourseItemTemplate()
    {
        InitializeComponent();
    }

    private void OnAttendClicked(object sender, EventArgs e)
    {
        AttendClicked?.Invoke(this, e);
    }
}
