/*
 * Content of one quick summary tile: visibility, key, left title and content, right value with a
 * note, alert flag, picture, an integer position and a feature set string.
 */
using Xamarin.Forms;

namespace BralaVik.Models
{
    public class QuickSummaryModel
    {
        public bool IsVisible { get; set; }
        public string TileKey { get; set; }
        public string TitleLeft { get; set; }
        public string ContentLeft { get; set; }
        public string ValueStringRight { get; set; }
        public string ValueStringNoteRight { get; set; }
        public bool IsAlert { get; set; }
        public ImageSource Picture { get; set; }
        public int Position { get; set; }
        public string FeatureSet { get; set; }
    }
}
