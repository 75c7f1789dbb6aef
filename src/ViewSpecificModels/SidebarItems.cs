using CommunityToolkit.Mvvm.ComponentModel;

namespace LantaVia.ViewSpecificModels;

/// <summary>
/// An entry of the sidebar; the view follows changes to its title, visibility and selection.
/// </summary>
public partial class SidebarItems : ObservableObject
{
    [ObservableProperty]
    private string route;

    [ObservableProperty]
    private string title;

    [ObservableProperty]
    private string imageName;

    [ObservableProperty]
    private string selectedImage;

    [ObservableProperty]
    private string unselectedImage;

    [ObservableProperty]
    private bool isVisible = true;

    [ObservableProperty]
    private bool isSelected;
}
