using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZenneBex.Elements
{
    public static class ViewExtensions
    {
        /// <summary>
        /// Animates a colour from one value to another over length milliseconds, handing each step
        /// to callback. Completes when the animation ends.
        /// </summary>
        public static Task<bool> ColorTo(this VisualElement self, Color fromColor, Color toColor, Action<Color> callback, uint length = 250)
        {
            Func<double, Color> transform = t => Color.FromRgba(
                fromColor.R + t * (toColor.R - fromColor.R),
                fromColor.G + t * (toColor.G - fromColor.G),
                fromColor.B + t * (toColor.B - fromColor.B),
                fromColor.A + t * (toColor.A - fromColor.A));
            var done = new TaskCompletionSource<bool>();
            self.Animate("ColorTo", transform, callback, 16, length, null, (v, cancelled) => done.SetResult(cancelled));
            return done.Task;
        }
    }
}
