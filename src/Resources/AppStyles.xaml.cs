namespace LantaVia.Resources;

/// <summary>
/// The colours and styles that the views name; App merges it.
/// </summary>
public partial class AppStyles : ResourceDictionary
{
    public AppStyles()
    {
        InitializeComponent();
    }
}
