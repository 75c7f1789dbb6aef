/*
 * Code-behind for a XAML content view that re-raises a click as its own DownloadClicked event.
 */
using System;
using CommunityToolkit.Maui.Behaviors;
using Microsoft.Maui.Controls;

namespace LantaVia.CustomViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PartialDownloadButton : ContentView
    {
        public event EventHandler DownloadClicked;
        public PartialDownloadButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Passes on the sender and arguments it received, so subscribers get the control that
        /// raised the click rather than this view.
        /// </summary>
        private void DonwloadItemClicked(object sender, EventArgs e)
        {
            DownloadClicked?.Invoke(sender, e);
        }
    }
}
