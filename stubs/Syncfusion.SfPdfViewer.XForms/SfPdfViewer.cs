// Stands in for Syncfusion.SfPdfViewer.XForms (SfPdfViewer, Toolbar): a PDF document view.
using System.IO;
using Xamarin.Forms;

namespace Syncfusion.SfPdfViewer.XForms
{
    /// <summary>Settings of the viewer's built-in toolbar.</summary>
    public class Toolbar : BindableObject
    {
        public static readonly BindableProperty EnabledProperty = BindableProperty.Create(
            nameof(Enabled), typeof(bool), typeof(Toolbar), true);

        public bool Enabled { get => (bool)GetValue(EnabledProperty); set => SetValue(EnabledProperty, value); }
    }

    /// <summary>Shows the PDF document read from InputFileStream.</summary>
    public class SfPdfViewer : View
    {
        /// <summary>
        /// This stub never reads InputFileStream, so no document is loaded and no pages are drawn.
        /// The real viewer loads and displays the PDF when this stream is set.
        /// </summary>
        public static readonly BindableProperty InputFileStreamProperty = BindableProperty.Create(
            nameof(InputFileStream), typeof(Stream), typeof(SfPdfViewer), null);

        public static readonly BindableProperty EnableScrollHeadProperty = BindableProperty.Create(
            nameof(EnableScrollHead), typeof(bool), typeof(SfPdfViewer), true);

        public static readonly BindableProperty ToolbarProperty = BindableProperty.Create(
            nameof(Toolbar), typeof(Toolbar), typeof(SfPdfViewer), null,
            defaultValueCreator: b => new Toolbar());

        public static readonly BindableProperty CustomPdfRendererProperty = BindableProperty.Create(
            nameof(CustomPdfRenderer), typeof(object), typeof(SfPdfViewer), null);

        public Stream InputFileStream { get => (Stream)GetValue(InputFileStreamProperty); set => SetValue(InputFileStreamProperty, value); }
        public bool EnableScrollHead { get => (bool)GetValue(EnableScrollHeadProperty); set => SetValue(EnableScrollHeadProperty, value); }
        public Toolbar Toolbar { get => (Toolbar)GetValue(ToolbarProperty); set => SetValue(ToolbarProperty, value); }

        /// <summary>A platform renderer to draw the pages with; null keeps the viewer's own.</summary>
        public object CustomPdfRenderer { get => GetValue(CustomPdfRendererProperty); set => SetValue(CustomPdfRendererProperty, value); }
    }
}
