/*
 * Code-behind for a page deriving from BasePage; its only work is loading its XAML-compiled
 * layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using BralaVik.Models;
using BralaVik.PageModels;
using BralaVik.Helpers;
using System.Runtime.CompilerServices;

namespace BralaVik.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OutagesPage : BasePage
    {
        public OutagesPage()
        {
            // This builds the controls declared in XAML, so it must run before any code touches
            // them.
            InitializeComponent();
        }
    }
}
