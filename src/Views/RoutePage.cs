using LantaVia.ApiService.NetworkModels;

namespace LantaVia.Views;

/// <summary>
/// The plain page of a route whose screen this code doesn't hold: its title and the parameters it
/// was opened with.
/// </summary>
public class RoutePage : ContentPage, IQueryAttributable
{
    private readonly VerticalStackLayout layout;

    public RoutePage(string title)
    {
        Title = title;
        Content = layout = new VerticalStackLayout { Padding = 20 };
        ApplyQueryAttributes(new Dictionary<string, object>());
    }

    /// <summary>Shows the title and the parameters of the latest visit only.</summary>
    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        layout.Clear();
        layout.Add(new Label { Text = Title, FontSize = 24 });
        foreach (var (key, value) in query)
        {
            layout.Add(new Label { Text = $"{key}: {(value is ErrorData data ? data.Message : value)}" });
        }
    }
}
