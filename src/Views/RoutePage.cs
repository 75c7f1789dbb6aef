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
        Content = layout = new VerticalStackLayout { Padding = 20, Children = { new Label { Text = title, FontSize = 24 } } };
    }

    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        foreach (var (key, value) in query)
        {
            layout.Add(new Label { Text = $"{key}: {(value is ErrorData data ? data.Message : value)}" });
        }
    }
}
