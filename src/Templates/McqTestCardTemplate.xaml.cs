/*
 * A reusable MAUI view that holds one McqTestItem through a bindable property and turns a click
 * handler into a ViewDetailsClicked event that carries that item to subscribers.
 */
using System;
using Microsoft.Maui.Controls;
using LantaVia.ApiService.NetworkModels; // For McqTestItem

namespace LantaVia.Templates
{
    public partial class McqTestCardTemplate : ContentView
    {
        /// <summary>
        /// Registered as a bindable property so a page can set the card's item through data
        /// binding; it starts null and binds one way by default.
        /// </summary>
        public static readonly BindableProperty McqTestProperty =
            BindableProperty.Create(
                propertyName: nameof(McqTest),
                returnType: typeof(McqTestItem),
                declaringType: typeof(McqTestCardTemplate),
                defaultValue: default(McqTestItem),
                defaultBindingMode: BindingMode.OneWay);

        public McqTestItem McqTest
        {
            get => (McqTestItem)GetValue(McqTestProperty);
            set => SetValue(McqTestProperty, value);
        }

        public event EventHandler<McqTestItem> ViewDetailsClicked;

        public McqTestCardTemplate()
        {
            InitializeComponent();
        }

        private void ViewDetailsButton_ViewDetailsClicked(object sender, EventArgs e)
        {
            // With no item bound, the click is dropped, so subscribers never receive a null item.
            if (McqTest != null)
            {
                ViewDetailsClicked?.Invoke(this, McqTest);
            }
        }
    }
}
