/*
 * Builds a compiled XAML page that hosts a PDF viewer and, when a platform service is registered,
 * gives the viewer that service's alternate renderer.
 */
using BralaVik.Helpers;
using BralaVik.PageModels;
using Syncfusion.SfPdfViewer.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BralaVik.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PdfSfViewerPage : BasePage
    {
        public PdfSfViewerPage()
        {
            InitializeComponent();

            // This must follow InitializeComponent, which creates PdfViewer; if no service is
            // registered, the null-conditional sets the renderer to null.
            PdfViewer.CustomPdfRenderer = DependencyService.Get<ICustomPdfRendererService>()?.AlternatePdfRenderer;
        }
    }
}
