namespace LantaVia.Views.CorePages.CourseDetails.TabbedDetails;

/// <summary>
/// Mains practice of the course: Submit Copy is raised for the page to open its popup.
/// </summary>
public partial class TabbedMainsTestPractice : ContentView
{
    public event EventHandler OnSubmitCopyClicked;

    public TabbedMainsTestPractice()
    {
        InitializeComponent();
    }

    private void OnSubmitCopyButtonClicked(object sender, EventArgs e) => OnSubmitCopyClicked?.Invoke(this, e);
}
