/*
 * Xamarin.Forms content view whose constructor builds its layout from the matching XAML markup.
 */
using BralaVik.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BralaVik.Pages
{
    [XamlFilePath("Pages/SlideOutView.xaml")]
    public partial class SlideOutView : ContentView
    {
        SlideOutViewModel _originalSlideOutModel = null;

        public SlideOutView()
        {
            // Must run first, because fields for named XAML elements stay null until this call
            // fills them.
            InitializeComponent();
        }
    }
}
