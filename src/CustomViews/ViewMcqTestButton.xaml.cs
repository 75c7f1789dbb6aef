/*
 * A reusable view that turns a tap into its own ViewContnet event, passing the current bindable
 * Paramerters value inside the event's TappedEventArgs.
 */
using CommunityToolkit.Maui.Behaviors;

using Microsoft.Maui.Graphics;

namespace LantaVia.CustomViews;

public partial class ViewMcqTestButton : ContentView
{

    
    public event EventHandler ViewContnet;
   

    #region COMMAND TO REGISTER TAP EVENT

    public static readonly BindableProperty ParamertersProperty = BindableProperty.Create(
     "Paramerters",
     typeof(object),
     typeof(ViewMcqTestButton), Colors.LightGray, BindingMode.TwoWay,
     propertyChanged: OnObjectChanged);

    public object Paramerters
    {
        get => GetValue(ParamertersProperty);
        set => SetValue(ParamertersProperty, value);
    }

    /// <summary>
    /// Empty, so setting Paramerters has no side effect; the value is only read when a tap is
    /// raised.
    /// </summary>
    static void OnObjectChanged(BindableObject bindable, object oldValue, object newValue)
    {
    }

    #endregion
    public ViewMcqTestButton()
	{
		
        InitializeComponent();
       
    }

    void OnViewContentClicked(object sender, TappedEventArgs e)
    {
        

        // The ?. skips raising when no handler is attached, and Paramerters is read at tap time,
        // so the latest bound value is sent.
        ViewContnet?.Invoke(this, new TappedEventArgs(Paramerters));
    }
}
