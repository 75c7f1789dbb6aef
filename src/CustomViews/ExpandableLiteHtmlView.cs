/*
 * Shows HTML in a LiteHtml preview of fixed height with a "read more" button beneath it, and opens
 * a LiteHtmlPopup with the full HTML when the button is clicked. The constructor builds the child
 * controls once from the current property values. The property-changed callbacks then push later
 * changes straight into those same child fields. PopupOpened is raised just before the popup is
 * shown, and PopupClosed when the popup's Closed event fires.
 */
using System;
using CommunityToolkit.Maui.Views;
using LiteHtmlMaui.Controls;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Graphics.Text;

namespace LantaVia.CustomViews
{
    public class ExpandableLiteHtmlView : ContentView
    {
        /// <summary>
        /// These are created in InitializeControl, and the property-changed callbacks write to them
        /// directly, so the callbacks depend on the constructor having built them first.
        /// </summary>
        private LiteHtml _previewHtmlView;
        private Button _readMoreButton;
        private StackLayout _mainContainer;

        /// <summary>
        /// PopupWidth and PopupHeight have no callback because they are read only when the button
        /// is clicked. A change therefore applies to the next popup opened, not to one already
        /// showing.
        /// </summary>
        public static readonly BindableProperty PopupWidthProperty = BindableProperty.Create(
            nameof(PopupWidth), typeof(double), typeof(ExpandableLiteHtmlView), 350.0);

        public static readonly BindableProperty PopupHeightProperty = BindableProperty.Create(
            nameof(PopupHeight), typeof(double), typeof(ExpandableLiteHtmlView), 500.0);

        public double PopupWidth
        {
            get => (double)GetValue(PopupWidthProperty);
            set => SetValue(PopupWidthProperty, value);
        }

        public double PopupHeight
        {
            get => (double)GetValue(PopupHeightProperty);
            set => SetValue(PopupHeightProperty, value);
        }
        /// <summary>
        /// A change reloads the preview through LoadPreviewContent. The popup receives the value as
        /// it stands at click time.
        /// </summary>
        public static readonly BindableProperty HtmlTextProperty = BindableProperty.Create(
            nameof(HtmlText), typeof(string), typeof(ExpandableLiteHtmlView), string.Empty,
            propertyChanged: OnHtmlTextChanged);

        public string HtmlText
        {
            get => (string)GetValue(HtmlTextProperty);
            set => SetValue(HtmlTextProperty, value);
        }

        /// <summary>
        /// Defaults to 100, and the callback copies every later change to the preview's
        /// HeightRequest.
        /// </summary>
        public static readonly BindableProperty PreviewHeightProperty = BindableProperty.Create(
            nameof(PreviewHeight), typeof(double), typeof(ExpandableLiteHtmlView), 100.0,
            propertyChanged: OnPreviewHeightChanged);

        public double PreviewHeight
        {
            get => (double)GetValue(PreviewHeightProperty);
            set => SetValue(PreviewHeightProperty, value);
        }

        /// <summary>
        /// Set on the button in InitializeControl, and again through its callback whenever it
        /// changes.
        /// </summary>
        public static readonly BindableProperty ReadMoreTextProperty = BindableProperty.Create(
            nameof(ReadMoreText), typeof(string), typeof(ExpandableLiteHtmlView), "Read More",
            propertyChanged: OnReadMoreTextChanged);

        public string ReadMoreText
        {
            get => (string)GetValue(ReadMoreTextProperty);
            set => SetValue(ReadMoreTextProperty, value);
        }

        /// <summary>
        /// Also reapplied by LoadPreviewContent each time non-blank HTML is loaded.
        /// </summary>
        public static readonly BindableProperty ShowReadMoreButtonProperty = BindableProperty.Create(
            nameof(ShowReadMoreButton), typeof(bool), typeof(ExpandableLiteHtmlView), true,
            propertyChanged: OnShowReadMoreButtonChanged);

        /// <summary>
        /// Both events are raised with this view as sender and EventArgs.Empty, never with the
        /// popup.
        /// </summary>
        public event EventHandler PopupOpened;
        public event EventHandler PopupClosed;

        public bool ShowReadMoreButton
        {
            get => (bool)GetValue(ShowReadMoreButtonProperty);
            set => SetValue(ShowReadMoreButtonProperty, value);
        }

        public ExpandableLiteHtmlView()
        {
            InitializeControl();
        }

        /// <summary>
        /// Runs from the constructor, before any value is set, so the controls start from the
        /// defaults (height 100, "Read More"). Values set later arrive through the callbacks.
        /// </summary>
        private void InitializeControl()
        {
            // Preview LiteHtml
            _previewHtmlView = new LiteHtml
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Fill,
                HeightRequest = PreviewHeight,
                BackgroundColor = Color.FromArgb("#EFEFEF")
            };

            // Read More Button using VisualStateManager for text/background changes
            _readMoreButton = new Button
            {
                Text = ReadMoreText,
                BackgroundColor = Colors.Transparent,
                TextColor = Color.FromArgb("#044FC0"),
                FontSize = 14,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 5, 0, 0),
                HeightRequest = 30,
                BorderWidth = 0,
                CornerRadius = 0
            };


            // Normal uses the same blue as the initial TextColor (#044FC0 is 4,79,192), so
            // returning to Normal restores the starting look. Pressed uses darker text and
            // PointerOver dark red text, both over a light gray background at 30% opacity.
            VisualStateManager.SetVisualStateGroups(_readMoreButton, new VisualStateGroupList
            {
                new VisualStateGroup
                {
                    Name = "CommonStates",
                    States =
            {
                new VisualState
                {
                    Name = "Normal",
                    Setters =
                    {
                        new Setter { Property = Button.TextColorProperty, Value = Color.FromRgb(4,79,192) },
                        new Setter { Property = Button.BackgroundColorProperty, Value = Colors.Transparent }
                    }
                },
                new VisualState
                {
                    Name = "Pressed",
                    Setters =
                    {
                        new Setter { Property = Button.TextColorProperty, Value = Color.FromRgb(2,53,133) },
                        new Setter { Property = Button.BackgroundColorProperty, Value = new Color(0.8784314f, 0.8784314f, 0.8784314f, 0.3f) }
                    }
                },
                new VisualState
                {
                    Name = "PointerOver",
                    Setters =
                    {
                        new Setter { Property = Button.TextColorProperty, Value = Colors.DarkRed },
                        new Setter { Property = Button.BackgroundColorProperty, Value = new Color(0.8784314f, 0.8784314f, 0.8784314f, 0.3f) }
                    }
                }
            }
                }
            });
            _readMoreButton.Clicked += OnReadMoreButtonClicked;
            // Stack them vertically
            _mainContainer = new StackLayout
            {
                Spacing = 0,
                Children = { _previewHtmlView, _readMoreButton }
            };

            // Set the ContentView's content
            Content = _mainContainer;

            // Initialize preview
            LoadPreviewContent();
        }

        // Called when HtmlText changes
        private static void OnHtmlTextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // The callbacks are static, so the instance is recovered from the bindable argument
            // before touching its child controls.
            if (bindable is ExpandableLiteHtmlView view)
                view.LoadPreviewContent();
        }

        // If PreviewHeight changes, update LiteHtml's height
        private static void OnPreviewHeightChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ExpandableLiteHtmlView view)
                view._previewHtmlView.HeightRequest = view.PreviewHeight;
        }

        // If ReadMoreText changes, update the button's text
        private static void OnReadMoreTextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ExpandableLiteHtmlView view)
                view._readMoreButton.Text = view.ReadMoreText;
        }

        // If ShowReadMoreButton changes, update the button's visibility
        private static void OnShowReadMoreButtonChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ExpandableLiteHtmlView view)
                view._readMoreButton.IsVisible = view.ShowReadMoreButton;
        }

        /// <summary>
        /// Blank or whitespace-only text clears the preview and leaves the button as it is.
        /// </summary>
        private void LoadPreviewContent()
        {
            // Null is mapped to an empty string, so the LiteHtml control never receives null and a
            // cleared HtmlText blanks the preview.
            _previewHtmlView.Html = HtmlText ?? string.Empty;
            if (string.IsNullOrWhiteSpace(HtmlText)) return;

            // Reapplied on every non-blank load, so visibility changed directly on the button is
            // overwritten by the next HtmlText change.
            _readMoreButton.IsVisible = ShowReadMoreButton;
        }

        // Show popup
        private async void OnReadMoreButtonClicked(object sender, EventArgs e)
        {
            // A new popup is built on each click from the current HtmlText, PopupWidth and
            // PopupHeight; with the defaults it is 350 by 500.
            var popup = new LiteHtmlPopup(HtmlText, PopupWidth, PopupHeight);
            // Closed is raised however the popup is dismissed: by its X button or by a tap outside.
            popup.Closed += (s, args) =>
            {
                // Subscribers see this view as sender, so they need no reference to the popup.
                PopupClosed?.Invoke(this, EventArgs.Empty);
            };

            // Raised before the popup is shown. The await below resumes only after the popup is
            // dismissed, and Application.Current.MainPage must be set to host it.
            PopupOpened?.Invoke(this, EventArgs.Empty);
            await Application.Current.MainPage.ShowPopupAsync(popup);
        }
    }
}
