// Stand-in for the Windows platform host: what a user's click does to a view, without a screen.
using System.Reflection;

namespace HeadlessHost;

public static class HostUi
{
    /// <summary>Clicks a button, or fires the tap recognizers of the view as the platform would.</summary>
    public static void Tap(View view)
    {
        if (view is Button button)
        {
            ((IButtonController)button).SendClicked();
            return;
        }

        var sendTapped = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic);
        foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>())
            sendTapped.Invoke(tap, new object[] { view, null });
    }

    /// <summary>The element and everything under it, depth first.</summary>
    public static IEnumerable<Element> Descendants(Element element)
    {
        yield return element;
        foreach (var child in ((IElementController)element).LogicalChildren.ToList())
            foreach (var inner in Descendants(child))
                yield return inner;
    }
}
