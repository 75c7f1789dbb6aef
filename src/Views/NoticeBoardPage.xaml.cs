/*
 * Shows the notice board bound to its view model, and asks it to fetch announcements again each
 * time the page appears.
 */
using LantaVia.ViewModels;

namespace LantaVia.Views;

public partial class NoticeBoardPage : ContentPage
{
    private readonly NoticeBoardViewModel viewModel;

    public NoticeBoardPage(NoticeBoardViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = this.viewModel = viewModel;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        viewModel.FetchAnnouncements();
    }
}
