// Stand-in for the Rg.Plugins.Popup package, which is not served here: the page shown on the popup stack.
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        /// <summary>
        /// Whether the popup moves up when the on-screen keyboard opens.
        /// </summary>
        public bool HasKeyboardOffset { get; set; } = true;

        /// <summary>
        /// Whether a tap outside the popup closes it.
        /// </summary>
        public bool CloseWhenBackgroundIsClicked { get; set; } = true;

        /// <summary>
        /// The back button goes to the top popup, which the popup stack pops unless this returns
        /// true; a popup's own page overrides it to keep itself open.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return false;
        }
    }
}
