// Stands in for Syncfusion.SfTabView.XForms (Syncfusion.XForms.TabView), a namespace the app only imports.
namespace Syncfusion.XForms.TabView
{
    // The app names no type of this namespace; this one only makes the namespace exist.
    internal static class NamespaceMarker
    {
    }
}
