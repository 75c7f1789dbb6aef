// Stand-in for CommunityToolkit.Maui's TouchBehavior: holds the values the XAML sets; no animation.
namespace CommunityToolkit.Maui.Behaviors;

public class TouchBehavior : Behavior<VisualElement>
{
    public int DefaultAnimationDuration { get; set; }

    public Easing DefaultAnimationEasing { get; set; }

    public Color PressedBackgroundColor { get; set; }
}
