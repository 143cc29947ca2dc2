// Stand-in for the Forms9Patch package's BubblePopup, which is not served here: a popup pointing at a view, shown on the popup stack.
using System;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Forms9Patch
{
    public enum PointerDirection
    {
        Any,
        Left
    }

    public class BubblePopup : PopupPage, IDisposable
    {
        /// <summary>
        /// The view the bubble's pointer points at.
        /// </summary>
        public VisualElement Target { get; set; }

        public float PointerCornerRadius { get; set; } = 4.0f;

        public PointerDirection PreferredPointerDirection { get; set; } = PointerDirection.Any;

        public bool IsAnimationEnabled { get; set; } = true;

        public BubblePopup(VisualElement target)
        {
            Target = target;
        }

        /// <summary>
        /// True while the bubble is on the popup stack. Setting it true shows the bubble, setting
        /// it false takes it off; Disappearing is raised when it has gone.
        /// </summary>
        public new bool IsVisible
        {
            get
            {
                return PopupNavigation.Instance.PopupStack.Contains(this);
            }
            set
            {
                if (value)
                {
                    _ = PopupNavigation.Instance.PushAsync(this, IsAnimationEnabled);
                }
                else
                {
                    _ = Hide();
                }
            }
        }

        /// <summary>
        /// Hides the bubble; the task ends once it has gone.
        /// </summary>
        public Task PopAsync()
        {
            return Hide();
        }

        /// <summary>
        /// Hides the bubble as dismissed without a choice; the task ends once it has gone.
        /// </summary>
        public Task CancelAsync()
        {
            return Hide();
        }

        /// <summary>
        /// Hides the bubble if it is still shown and lets go of its content.
        /// </summary>
        public void Dispose()
        {
            _ = Hide();
            Content = null;
        }

        private Task Hide()
        {
            return PopupNavigation.Instance.RemovePageAsync(this, IsAnimationEnabled);
        }
    }
}
