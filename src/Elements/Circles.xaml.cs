/*
 * Draws a row of badge circles on a SkiaSharp canvas inside a Grid. The first filledBadges circles
 * are filled, red when isRed is set and black otherwise, and the rest are black outlines. Changes
 * to badgeCount, filledBadges and isRed all lead to reload, which resets the height requests and
 * invalidates the canvas surface so canvasPaint redraws from the current values. height and
 * circleRadius are plain properties, so changing them does not trigger a redraw.
 */
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenneBex.Elements
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Circles : Grid
    {
        /// <summary>
        /// Bindable so the count can be data-bound; the shared change callback redraws whenever the
        /// stored value changes.
        /// </summary>
        public static readonly BindableProperty filledBadgesProperty =
           BindableProperty.Create(nameof(filledBadges),
                                                       typeof(int),
                                                       typeof(Circles),
                                                       null,
                                                       propertyChanged: OnItemsSourcePropertyChanged);
        public static readonly BindableProperty isRedProperty =
           BindableProperty.Create(nameof(isRed),
                                                       typeof(bool),
                                                       typeof(Circles),
                                                       null,
                                                       propertyChanged: OnItemsSourcePropertyChanged);
        public static readonly BindableProperty badgeCountProperty =
           BindableProperty.Create(nameof(badgeCount),
                                                       typeof(int),
                                                       typeof(Circles),
                                                       null,
                                                       propertyChanged: OnItemsSourcePropertyChanged);

        /// <summary>
        /// Change callback shared by all three bindable properties; it ignores the old and new
        /// values because canvasPaint reads the current property values when it redraws.
        /// </summary>
        private static void OnItemsSourcePropertyChanged(BindableObject bindable,
                                                 object oldValue,
                                                 object newValue)
        {
            var progressBar = (Circles)bindable;
            progressBar.reload();
        }

        public int height { get; set; }
        public int badgeCount
        {
            get
            {
                return (int)GetValue(badgeCountProperty);
            }
            // When the value changes, the change callback has already called reload inside
            // SetValue, so this call repeats it; the repeat only requests one more redraw.
            set
            {
                this.SetValue(badgeCountProperty, value);
                reload();
            }
        }
        public int filledBadges
        {
            get
            {
                return (int)GetValue(filledBadgesProperty);
            }
            set
            {
                this.SetValue(filledBadgesProperty, value);
                reload();
            }
        }
        public bool isRed
        {
            get
            {
                return (bool)GetValue(isRedProperty);
            }
            set
            {
                this.SetValue(isRedProperty, value);
                reload();
            }
        }
        /// <summary>
        /// Radius in canvas units that sets the size, spacing and vertical position of every
        /// circle; it is not bindable, so a new value shows only on the next redraw.
        /// </summary>
        public int circleRadius { get; set; }

        SKPaint blackCircle = new SKPaint() { Style = SKPaintStyle.Stroke, Color = SKColors.Black };
        SKPaint blackFillCircle = new SKPaint() { Style = SKPaintStyle.Fill, Color = SKColors.Black };
        SKPaint redFillCircle = new SKPaint() { Style = SKPaintStyle.Fill, Color = SKColors.Red };
        public Circles()
        {
            height = 15;
            this.HeightRequest = this.height;
            // The named canvas exists only after the XAML is loaded, so its height is pushed in
            // init after this call rather than before.
            InitializeComponent();
            init();
        }

        public void init()
        {
            canvas.HeightRequest = this.height;
            this.HeightRequest = height;
            this.canvas.InvalidateSurface();
        }

        public void reload()
        {
            canvas.HeightRequest = this.height;
            this.HeightRequest = height;
            this.canvas.InvalidateSurface();
        }

        /// <summary>
        /// Clears to transparent, then draws badgeCount circles from left to right; a badgeCount of
        /// zero or less draws nothing.
        /// </summary>
        void canvasPaint(object sender, SKPaintSurfaceEventArgs e)
        {
            SKSurface surface = e.Surface;
            SKCanvas skCanvas = surface.Canvas;
            // Clear previous drawing results
            skCanvas.Clear(SKColors.Transparent);

            // Circle i is centred at x = circleRadius*(3i+1), y = 2*circleRadius, so centres are
            // three radii apart with a one-radius gap; for example, radius 4 gives centres at x 4,
            // 16 and 28, all at y 8.
            for (var i = 0; i < badgeCount; i++)
            {
                // Indices below filledBadges are filled; a filledBadges larger than badgeCount
                // fills every circle.
                if (isRed && filledBadges > i)
                {
                    skCanvas.DrawCircle(circleRadius * 3 * i + circleRadius, circleRadius * 2, circleRadius, redFillCircle);
                }
                else if (filledBadges > i)
                {
                    skCanvas.DrawCircle(circleRadius * 3 * i + circleRadius, circleRadius * 2, circleRadius, blackFillCircle);
                }
                else
                {
                    skCanvas.DrawCircle(circleRadius * 3 * i + circleRadius, circleRadius * 2, circleRadius, blackCircle);
                }
            }
        }
    }
}
