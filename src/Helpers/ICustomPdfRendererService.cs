namespace BralaVik.Helpers
{
    /// <summary>
    /// A platform PDF renderer for the PDF viewer, used instead of the viewer's own.
    /// </summary>
    public interface ICustomPdfRendererService
    {
        object AlternatePdfRenderer { get; }
    }
}
