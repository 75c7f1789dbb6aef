/*
 * A popup whose button picks a file and submits it as the course's mains practice copy through the
 * view model. It then closes and shows an alert only when the result is an Error.
 */
using CommunityToolkit.Maui.Views;
using LantaVia.ApiService.NetworkModels;
using LantaVia.ViewModels;

namespace LantaVia.Popups;

/// <summary>
/// Picks the answer copy and submits it for the course; a failure is shown.
/// </summary>
public class SubmitMainsTestPracticeCopyPopup : Popup
{
    public SubmitMainsTestPracticeCopyPopup(CourseDetailsViewModel viewModel)
    {
        var choose = new Button { Text = "Choose File" };
        choose.Clicked += async (s, e) =>
        {
            var file = await FilePicker.Default.PickAsync();
            // A cancelled pick returns null, so nothing is sent; the popup just closes, and the
            // null check below shows no alert.
            var response = file == null ? null : await viewModel.SubmitMainsPracticeCopy(file.FullPath);
            Close();
            if (response?.Status == Status.Error)
                await Shell.Current.DisplayAlert("Warning", response.Message, "OK");
        };
        Content = new VerticalStackLayout { Padding = 20, Spacing = 10, BackgroundColor = Colors.White, Children = { new Label { Text = "Submit Mains Practice Copy" }, choose } };
    }
}
