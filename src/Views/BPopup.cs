/*
 * Shows a bubble popup pointing at a target element, with a message and a tappable confirmation
 * label, and reports the outcome through resp. A tap on the label raises resp with true and then
 * hides and disposes the popup. The popup's Disappearing event raises resp with false.
 */
using System;
using Forms9Patch;
using Xamarin.Forms;

namespace ZenneBex.Views
{
    public class BPopup
    {
        /// <summary>
        /// Holds the popup from the last show call; it is null after a tap or after the popup
        /// disappears.
        /// </summary>
        public BubblePopup cpopup;
        public TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
        public delegate void Response2(bool ret, EventArgs e);
        public event Response2 resp;

        public void show(VisualElement target, string text, string okText)
        {
            cpopup = new BubblePopup(target);

            cpopup.Disappearing += Cpopup_Disappearing;

            cpopup.PointerCornerRadius = 10.0f;

            StackLayout stack = new StackLayout();

            stack.Padding = new Thickness(10, 5);

            stack.Children.Add(new Label()
            {

                Text = text,
                HorizontalTextAlignment = TextAlignment.Center
            });

            Label okLabel = new Label()
            {

                Text = okText,
                TextColor = Color.FromHex("#007aff"),
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 5, 0, 0)
            };

            okLabel.GestureRecognizers.Add(tapGestureRecognizer);
            // The recognizer is a field, so the handler is taken off before it is added; showing
            // twice on one instance still raises resp once per tap.
            tapGestureRecognizer.Tapped -= TapGestureRecognizer_Tapped;
            tapGestureRecognizer.Tapped += TapGestureRecognizer_Tapped;

            stack.Children.Add(okLabel);

            cpopup.Content = stack;

            cpopup.IsVisible = true;



        }

        private void Cpopup_Disappearing(object sender, EventArgs e)
        {
            // Raises resp with false whenever the popup disappears, then drops the reference.
            resp?.Invoke(false, e);
            cpopup = null;
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            resp?.Invoke(true, e);
            // The field is already null if Disappearing has run, and in that case there is nothing
            // to hide.
            if (cpopup != null)
            {
                cpopup.IsVisible = false;
                cpopup.Dispose();
                cpopup = null;
            }

        }
    }
}
