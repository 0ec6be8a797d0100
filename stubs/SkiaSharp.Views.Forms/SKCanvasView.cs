// Stands in for SkiaSharp.Views.Forms.SKCanvasView: InvalidateSurface paints onto a raster SKSurface of the view's size.
using System;
using SkiaSharp;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }

        public SKImageInfo Info { get; }
    }

    public class SKCanvasView : View
    {
        // The size painted while the view has no size of its own (not laid out, nothing requested).
        const int DefaultWidth = 360;
        const int DefaultHeight = 200;

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        /// <summary>The size in pixels of the surface last painted.</summary>
        public SKSize CanvasSize { get; private set; }

        /// <summary>
        /// Paints at once: a surface of the view's laid-out size (else its requested size, else a
        /// default) is handed to OnPaintSurface.
        /// </summary>
        public void InvalidateSurface()
        {
            var info = new SKImageInfo(PixelSize(Width, WidthRequest, DefaultWidth),
                PixelSize(Height, HeightRequest, DefaultHeight));
            using (var surface = SKSurface.Create(info))
            {
                CanvasSize = new SKSize(info.Width, info.Height);
                OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
                surface.Canvas.Flush();
            }
        }

        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            PaintSurface?.Invoke(this, e);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // A new size is a new surface, as on the phone.
            if (width > 0 && height > 0)
                InvalidateSurface();
        }

        static int PixelSize(double laidOut, double requested, int fallback)
        {
            if (laidOut > 0)
                return (int)Math.Ceiling(laidOut);
            if (requested > 0)
                return (int)Math.Ceiling(requested);
            return fallback;
        }
    }
}
