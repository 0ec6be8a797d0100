/*
 * Page deriving from BasePage; construction only loads its XAML markup.
 */
namespace BralaVik.Pages
{
    public partial class StoredCardPage : BasePage
    {
        public StoredCardPage()
        {
            // Builds the controls declared in the page's XAML.
            InitializeComponent();
        }
    }
}
