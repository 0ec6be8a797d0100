/*
 * Display data for one outage tip category: name, image or font icon, background color and id.
 */
using Xamarin.Forms;

namespace BralaVik.Models
{
    public class OutageTipCategory
    {
        public string Name { get; set; }
        public ImageSource Image { get; set; }
        public string FontIcon { get; set; }
        public Color BackgroundColor { get; set; }
        public string CategoryId { get; set; }
    }
}
