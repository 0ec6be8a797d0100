/*
 * Reusable Xamarin.Forms view whose content is defined entirely by its XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BralaVik.Components
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class InternalWebsiteView : ContentView
    {
     
        public InternalWebsiteView()
        {
            // Builds the children declared in XAML, which the attribute compiles at build time.
            InitializeComponent();
    
        }


    }



}
