// Stand-in for the SkiaSharp.Views.Forms package, which is not served here: a canvas view that
// paints a real SkiaSharp raster surface.
using System;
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
        private const int DefaultSize = 100;

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        /// <summary>
        /// Creates a surface of the view's size (its laid-out size, else its requested size, else
        /// 100 pixels) and lets PaintSurface draw on it.
        /// </summary>
        public void InvalidateSurface()
        {
            var info = new SKImageInfo(PixelSize(Width, WidthRequest), PixelSize(Height, HeightRequest));
            using (var surface = SKSurface.Create(info))
            {
                PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
                surface.Canvas.Flush();
            }
        }

        private static int PixelSize(double laidOut, double requested)
        {
            if (laidOut > 0)
            {
                return (int)Math.Ceiling(laidOut);
            }
            if (requested > 0)
            {
                return (int)Math.Ceiling(requested);
            }
            return DefaultSize;
        }
    }
}
