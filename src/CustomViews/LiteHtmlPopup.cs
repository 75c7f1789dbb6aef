/*
 * A toolkit popup of fixed size that shows a title bar with a "Details" label and an X button
 * above a scrollable LiteHtml rendering of the given HTML. The popup can be dismissed by tapping
 * outside it or with the X button, and only the X button also raises PopupClosed. Everything sits
 * in a white grid wrapped in a border with rounded corners.
 */
using System;
using CommunityToolkit.Maui.Views;
using LiteHtmlMaui.Controls;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace LantaVia.CustomViews
{
    public class LiteHtmlPopup : CommunityToolkit.Maui.Views.Popup
    {
        private LiteHtml _htmlView;
        private Button _closeButton;
        private Label _title;

        /// <summary>
        /// Raised only from the X button's click handler, not when the popup is dismissed by
        /// tapping outside. The toolkit's Closed event covers both paths.
        /// </summary>
        public event EventHandler PopupClosed;

        public LiteHtmlPopup(string htmlContent, double width, double height)
        {
            // The size comes straight from the caller. For example, ExpandableLiteHtmlView passes
            // 350 and 500 by default.
            Size = new Size(width, height);
            CanBeDismissedByTappingOutsideOfPopup = true;
            // Header
            _title = new Label
            {
                Text = "Details",
                FontAttributes = FontAttributes.Bold,
                FontSize = 16,
                TextColor = Colors.Black,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(15, 5) // Add padding for spacing
            };

            _closeButton = new Button
            {
                Text = "X",
                TextColor = Colors.White,
                CornerRadius = 5,
                BackgroundColor = Color.FromRgb(255,68,68),
                FontSize = 16,
                FontAttributes =  FontAttributes.Bold,
                WidthRequest = 30,  // Set width to 30
                HeightRequest = 30, 
                Padding = 0, // Remove padding
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 8, 0) // Adjust margin for positioning
            };
            // PopupClosed runs before Close, so its handlers execute while the popup is still
            // open.
            _closeButton.Clicked += (s, e) =>
            {
                PopupClosed?.Invoke(this, EventArgs.Empty);
                Close(); // Close CommunityToolkit popup
            };

            // Html view
            _htmlView = new LiteHtml
            {
                Html = htmlContent,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // The star column takes whatever width is left, and the auto column fits the 30-wide
            // close button plus its 8-unit right margin.
            var titleBarGrid = new Grid
            {
                ColumnDefinitions =
{
    new ColumnDefinition { Width = GridLength.Star }, // Title column
    new ColumnDefinition { Width = GridLength.Auto }  // Close button column
},
                Padding = new Thickness(10), // Optional padding
                BackgroundColor = Color.FromArgb("#F3F3F3")
            };

            // Add _title to the first column
            titleBarGrid.Children.Add(_title);
            Grid.SetColumn(_title, 0);

            // Add _closeButton to the second column
            titleBarGrid.Children.Add(_closeButton);
            Grid.SetColumn(_closeButton, 1);
            // The LiteHtml view is placed in a ScrollView so HTML taller than the star row can be
            // scrolled within the popup's fixed size.
            var htmlScroll = new ScrollView
            {
                Content = _htmlView,
                VerticalScrollBarVisibility = ScrollBarVisibility.Always // Enable scrollbar
            };

            // Main content grid
            var contentGrid = new Grid
            {
                RowDefinitions =
        {
            new RowDefinition { Height = GridLength.Auto }, // Title bar
            new RowDefinition { Height = GridLength.Star }  // Html row
        },
                BackgroundColor = Colors.White
            };
            contentGrid.Children.Add(titleBarGrid);
            // Grid.SetRow is an attached property, so setting it after Children.Add still places
            // the title bar in the Auto row.
            Grid.SetRow(titleBarGrid, 0);
            var border = new Border
            {

                Padding = 10,
                Content = htmlScroll
            };
            contentGrid.Children.Add(border);
            // The padded border holding the scroll view fills the star row, taking all height left
            // after the title bar.
            Grid.SetRow(border, 1);

            // Border to create rounded corners
            Content = new Border
            {
                StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle
                {
                    CornerRadius = 6 // Border radius
                },
                BackgroundColor = Colors.White,
                Stroke = null,
                StrokeThickness = 0,
                Padding = 0,
                Content = contentGrid
            };
        }
    }
}
