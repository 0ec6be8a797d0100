/*
 * Builds a reference page at runtime that shows the app's style values. It uses reflection to read
 * the public static fields of the BaseColors, FontIcons and FontSizes classes. Each group gets a
 * header followed by one row per field, all in a single scrollable stack. The named styles must
 * exist in Application.Current.Resources, or the indexer lookup throws.
 */
using System.Reflection;
using static BralaVik.Helpers.StyleSheetValues;
using Xamarin.Forms;

namespace BralaVik.Pages
{

    public partial class StyleSheetPage : BasePage
    {
        public StyleSheetPage()
        {
            InitializeComponent();

            // This runs after InitializeComponent, so the Content it assigns replaces whatever the
            // markup set.
            CreateStyleSheet();
        }

        private void CreateStyleSheet()
        {
            // general stacklayout
            var content = new StackLayout { Style = (Style)Application.Current.Resources["StackLayoutPageContent"] };

            // BaseColors
            CreateHeader(content, "Base colors");
            // Every public static field of BaseColors must hold a Color, because unboxing any
            // other type throws an InvalidCastException.
            foreach (var field in typeof(BaseColors).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                // The frame's background shows the colour as a swatch, and the white label keeps
                // the field name readable on any colour.
                content.Children.Add(
                    new Frame {
                        Style = (Style)Application.Current.Resources["FrameListItem"],
                        BackgroundColor = (Color)field.GetValue(null),
                        Content = new Label
                        {
                            Text = field.Name,
                            BackgroundColor = Color.White,
                            HorizontalOptions = LayoutOptions.Start
                        }
                    }
                );
            }

            // Icons
            CreateHeader(content, "Font icons");
            // Each field value must be a string; the FontAwesomeIcon style renders it as a glyph
            // beside the field name.
            foreach (var field in typeof(FontIcons).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                StackLayout stack = new StackLayout { Orientation = StackOrientation.Horizontal };
                stack.Children.Add(new Label
                {
                    Text = (string)field.GetValue(null),
                    Style = (Style)Application.Current.Resources["FontAwesomeIcon"],
                    Margin = new Thickness(5)
                });
                stack.Children.Add(new Label
                {
                    Text = field.Name,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    VerticalTextAlignment = TextAlignment.Center
                });
                content.Children.Add(stack);
            }

            // Fonts
            CreateHeader(content, "Font sizes");
            // Each field value must be a boxed double; an int or float would fail to unbox.
            foreach (var field in typeof(FontSizes).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                content.Children.Add(new Label()
                {
                    Text = field.Name,
                    FontSize = (double)field.GetValue(null)
                });
            }

            // Set Page Content
            Content = new ScrollView()
            {
                Content = content
            };
        }

        /// <summary>
        /// Headers appear in the order of the calls, so each one must be added before its group's
        /// rows.
        /// </summary>
        private void CreateHeader(StackLayout content, string text)
        {
            content.Children.Add(
                    new Frame
                    {
                        BorderColor = Color.Black,
                        Margin = new Thickness(3),
                        CornerRadius = 5,
                        Content = new Label
                        {
                            Text = text,
                            Style = (Style)Application.Current.Resources["LabelGroupHeader"]
                        }
                    }
                );
        }
    }
}
