// Stands in for FFImageLoading.Transformations.TintTransformation: holds the tint settings it is given.
using FFImageLoading.Work;

namespace FFImageLoading.Transformations
{
    public class TintTransformation : ITransformation
    {
        /// <summary>The tint colour as "#RRGGBB" or "#AARRGGBB".</summary>
        public string HexColor { get; set; }

        /// <summary>True paints every visible pixel in the tint colour instead of blending.</summary>
        public bool EnableSolidColor { get; set; }

        public string Key => $"TintTransformation,HexColor={HexColor},EnableSolidColor={EnableSolidColor}";

        public override string ToString() => Key;
    }
}
