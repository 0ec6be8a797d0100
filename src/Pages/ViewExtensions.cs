using Xamarin.Forms;

namespace BralaVik.Pages
{
    /// <summary>
    /// Position helpers for the pages' code-built animations.
    /// </summary>
    public static class ViewExtensions
    {
        /// <summary>
        /// The view's position on the page: its own X/Y plus each parent's, with translations
        /// added and scroll offsets taken off.
        /// </summary>
        public static Point GetOnScreenPosition(VisualElement view)
        {
            double x = 0;
            double y = 0;
            Element element = view;
            while (element is VisualElement visualElement && !(element is Page))
            {
                x += visualElement.X + visualElement.TranslationX;
                y += visualElement.Y + visualElement.TranslationY;
                if (visualElement is ScrollView scrollView)
                {
                    x -= scrollView.ScrollX;
                    y -= scrollView.ScrollY;
                }
                element = visualElement.Parent;
            }
            return new Point(x, y);
        }
    }
}
