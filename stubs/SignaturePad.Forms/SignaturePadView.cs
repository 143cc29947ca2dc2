// Stand-in for the SignaturePad.Forms package, which is not served here: a signature pad that
// keeps its strokes and renders them to an image with SkiaSharp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SkiaSharp;
using Xamarin.Forms;

namespace SignaturePad.Forms
{
    public enum SignatureImageFormat
    {
        Png,
        Jpeg
    }

    public class SignaturePadView : ContentView
    {
        private const int DefaultWidth = 350;
        private const int DefaultHeight = 200;

        /// <summary>
        /// BackgroundImage is only stored in this stub and never shown, unlike SignaturePad.Forms,
        /// which draws it behind the pad.
        /// </summary>
        public static readonly BindableProperty StrokeWidthProperty =
            BindableProperty.Create(nameof(StrokeWidth), typeof(float), typeof(SignaturePadView), 2f);

        public static readonly BindableProperty StrokeColorProperty =
            BindableProperty.Create(nameof(StrokeColor), typeof(Color), typeof(SignaturePadView), Color.Black);

        public static readonly BindableProperty BackgroundImageProperty =
            BindableProperty.Create(nameof(BackgroundImage), typeof(ImageSource), typeof(SignaturePadView), null);

        private readonly List<List<Point>> strokes = new List<List<Point>>();

        public event EventHandler Cleared;

        /// <summary>
        /// The pad carries its own clear label: a tap on it clears the strokes and raises Cleared.
        /// </summary>
        public SignaturePadView()
        {
            var clear = new Label { Text = "Clear", HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.End };
            clear.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(Clear) });
            Content = clear;
        }

        public bool IsBlank => strokes.Count == 0;

        public float StrokeWidth
        {
            get { return (float)GetValue(StrokeWidthProperty); }
            set { SetValue(StrokeWidthProperty, value); }
        }

        public Color StrokeColor
        {
            get { return (Color)GetValue(StrokeColorProperty); }
            set { SetValue(StrokeColorProperty, value); }
        }

        public ImageSource BackgroundImage
        {
            get { return (ImageSource)GetValue(BackgroundImageProperty); }
            set { SetValue(BackgroundImageProperty, value); }
        }

        /// <summary>
        /// Adds one stroke, the points a finger passed through in the pad's coordinates; this is
        /// what touch input produces.
        /// </summary>
        public void AddStroke(IEnumerable<Point> points)
        {
            var stroke = points.ToList();
            if (stroke.Count > 0)
            {
                strokes.Add(stroke);
            }
        }

        public void Clear()
        {
            strokes.Clear();
            Cleared?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Draws the strokes on fillColor and encodes them; null when nothing was drawn. With
        /// shouldCrop the image is cut to the strokes' bounds, else it has the pad's size. The
        /// scale applies to both axes, so the aspect ratio is always kept.
        /// </summary>
        public Task<Stream> GetImageStreamAsync(SignatureImageFormat format, Color strokeColor, Color fillColor,
                                                float scale, bool shouldCrop, bool keepAspectRatio)
        {
            if (strokes.Count == 0)
            {
                return Task.FromResult<Stream>(null);
            }

            float width = StrokeWidth > 0 ? StrokeWidth : 1f;
            SKRect bounds;
            if (shouldCrop)
            {
                var points = strokes.SelectMany(s => s).ToList();
                float pad = width / 2 + 1;
                bounds = new SKRect((float)points.Min(p => p.X) - pad, (float)points.Min(p => p.Y) - pad,
                                    (float)points.Max(p => p.X) + pad, (float)points.Max(p => p.Y) + pad);
            }
            else
            {
                bounds = new SKRect(0, 0, PadSize(Width, WidthRequest, DefaultWidth), PadSize(Height, HeightRequest, DefaultHeight));
            }

            if (scale <= 0)
            {
                scale = 1f;
            }
            var info = new SKImageInfo(Math.Max(1, (int)Math.Ceiling(bounds.Width * scale)),
                                       Math.Max(1, (int)Math.Ceiling(bounds.Height * scale)));

            var stream = new MemoryStream();
            using (var surface = SKSurface.Create(info))
            using (var paint = new SKPaint())
            {
                paint.Color = ToSKColor(strokeColor);
                paint.Style = SKPaintStyle.Stroke;
                paint.StrokeWidth = width;
                paint.StrokeCap = SKStrokeCap.Round;
                paint.StrokeJoin = SKStrokeJoin.Round;
                paint.IsAntialias = true;

                var canvas = surface.Canvas;
                canvas.Clear(ToSKColor(fillColor));
                canvas.Scale(scale);
                canvas.Translate(-bounds.Left, -bounds.Top);
                foreach (var stroke in strokes)
                {
                    if (stroke.Count == 1)
                    {
                        canvas.DrawPoint((float)stroke[0].X, (float)stroke[0].Y, paint);
                        continue;
                    }
                    using (var path = new SKPath())
                    {
                        path.MoveTo((float)stroke[0].X, (float)stroke[0].Y);
                        for (int i = 1; i < stroke.Count; i++)
                        {
                            path.LineTo((float)stroke[i].X, (float)stroke[i].Y);
                        }
                        canvas.DrawPath(path, paint);
                    }
                }
                canvas.Flush();

                var encoding = format == SignatureImageFormat.Jpeg ? SKEncodedImageFormat.Jpeg : SKEncodedImageFormat.Png;
                using (var image = surface.Snapshot())
                using (var data = image.Encode(encoding, 100))
                {
                    data.SaveTo(stream);
                }
            }
            stream.Position = 0;
            return Task.FromResult<Stream>(stream);
        }

        private static float PadSize(double laidOut, double requested, int fallback)
        {
            if (laidOut > 0)
            {
                return (float)laidOut;
            }
            if (requested > 0)
            {
                return (float)requested;
            }
            return fallback;
        }

        private static SKColor ToSKColor(Color color)
        {
            if (color.IsDefault)
            {
                return SKColors.Transparent;
            }
            return new SKColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));
        }
    }
}
