/*
 * A BasePage whose constructor only loads its XAML-declared layout.
 */
using BralaVik.Helpers;
using Xamarin.Forms;

namespace BralaVik.Pages
{
    public partial class EmptyPage : BasePage
    {
        public EmptyPage()
        {
            InitializeComponent();
        }
    }
}
