// Stands in for the Syncfusion.XForms.EditControls namespace, which the app only imports.
namespace Syncfusion.XForms.EditControls
{
    // The app names no type of this namespace; this one only makes the namespace exist.
    internal static class NamespaceMarker
    {
    }
}
