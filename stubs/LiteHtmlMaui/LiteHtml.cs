// Stand-in for LiteHtmlMaui (not served by the registries here): a view that holds its HTML; it
// renders nothing, and the headless host prints Html as the view's text.
namespace LiteHtmlMaui.Controls;

public class LiteHtml : View
{
    public static readonly BindableProperty HtmlProperty =
        BindableProperty.Create(nameof(Html), typeof(string), typeof(LiteHtml), string.Empty);

    public string Html
    {
        get => (string)GetValue(HtmlProperty);
        set => SetValue(HtmlProperty, value);
    }
}
