/*
 * A popup with a reason entry and a Send button. A tap sends the request through the view model
 * and closes the popup; an Error result is then logged as a warning and its message shown in an
 * alert.
 */
using CommunityToolkit.Maui.Views;
using LantaVia.ApiService.NetworkModels;
using LantaVia.ViewModels;
using Microsoft.Extensions.Logging;

namespace LantaVia.Popups;

/// <summary>
/// Asks for a reason and sends the access request of its video item; a failure is shown.
/// </summary>
public class RequestVideoAccessPopup : Popup
{
    public RequestVideoAccessPopup(CourseDetailsViewModel viewModel, string id, ILogger logger)
    {
        var reason = new Entry { Placeholder = "Reason" };
        var send = new Button { Text = "Send" };
        send.Clicked += async (s, e) =>
        {
            // An empty entry sends an empty string rather than null.
            var response = await viewModel.RequestVideoAccess(id, reason.Text ?? "");
            // The popup closes before the result is checked, so an alert appears over the page,
            // not inside the popup.
            Close();
            if (response.Status == Status.Error)
            {
                logger.LogWarning("Video access request failed: {Message}", response.Message);
                await Shell.Current.DisplayAlert("Warning", response.Message, "OK");
            }
        };
        Content = new VerticalStackLayout { Padding = 20, Spacing = 10, BackgroundColor = Colors.White, Children = { new Label { Text = "Request Video Access" }, reason, send } };
    }
}
