/*
 * Reusable view that raises ViewDetailsClicked with its bound CourseFolderItem whenever
 * ViewContentButton_ViewContnet runs.
 */
using LantaVia.ApiService.NetworkModels;

namespace LantaVia.Templates;

public partial class McqTestItemTemplate : ContentView
{
    public event EventHandler<CourseFolderItem> ViewDetailsClicked;
    public McqTestItemTemplate()
    {
        InitializeComponent();
    }

    private void ViewContentButton_ViewContnet(object sender, EventArgs e)
    {
        // The event fires only when the binding context is a CourseFolderItem and something is
        // subscribed; otherwise nothing happens.
        if (BindingContext is CourseFolderItem item)
        {
            ViewDetailsClicked?.Invoke(this, item);
        }
    }
}
