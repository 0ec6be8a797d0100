namespace BralaVik.Extensions
{
    public static class RectangleExtensions
    {
        /// <summary>
        /// Converts a Forms rectangle to the System.Drawing one that Xamarin.Essentials takes;
        /// each value is rounded to whole device-independent units.
        /// </summary>
        public static System.Drawing.Rectangle ToSystemRectangle(this Xamarin.Forms.Rectangle rectangle)
        {
            return new System.Drawing.Rectangle((int)System.Math.Round(rectangle.X), (int)System.Math.Round(rectangle.Y),
                (int)System.Math.Round(rectangle.Width), (int)System.Math.Round(rectangle.Height));
        }
    }
}
