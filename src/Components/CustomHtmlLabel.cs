/*
 * A Label subclass that adds no behaviour of its own.
 */
using Xamarin.Forms;

namespace BralaVik.Components
{
    public class CustomHtmlLabel : Label
    {
        public CustomHtmlLabel()
        {
        }
    }
}
