// Stand-in for CommunityToolkit.Maui (not served by the registries here): only the members the app
// calls. A popup is "shown" by being listed in Popup.Open, where the headless host finds it.
[assembly: Microsoft.Maui.Controls.XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]
[assembly: Microsoft.Maui.Controls.XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Behaviors")]

namespace CommunityToolkit.Maui.Views;

public class Popup : ContentView
{
    /// <summary>The popups shown and not yet closed, the newest last.</summary>
    public static List<Popup> Open { get; } = new();

    readonly TaskCompletionSource<object> closed = new();

    public Size Size { get; set; }

    public bool CanBeDismissedByTappingOutsideOfPopup { get; set; } = true;

    public event EventHandler Closed;

    public Task<object> Result => closed.Task;

    public void Close(object result = null)
    {
        Open.Remove(this);
        if (closed.TrySetResult(result))
            Closed?.Invoke(this, EventArgs.Empty);
    }
}

public static class PopupExtensions
{
    public static void ShowPopup(this Page page, Popup popup)
    {
        popup.Parent = page;
        Popup.Open.Add(popup);
    }

    public static Task<object> ShowPopupAsync(this Page page, Popup popup)
    {
        page.ShowPopup(popup);
        return popup.Result;
    }
}
