// Stand-in for the Rg.Plugins.Popup package, which is not served here: a popup stack on Xamarin.Forms pages.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigation
    {
        public static PopupNavigation Instance { get; } = new PopupNavigation();

        private readonly List<PopupPage> stack = new List<PopupPage>();

        /// <summary>
        /// The open popups, the top one last.
        /// </summary>
        public IReadOnlyList<PopupPage> PopupStack { get; }

        private PopupNavigation()
        {
            PopupStack = new ReadOnlyCollection<PopupPage>(stack);
        }

        /// <summary>
        /// Puts the page on top of the stack and raises its Appearing. It takes the application
        /// as its parent, so resources and alerts reach it as on a page in the navigation.
        /// </summary>
        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (page == null || stack.Contains(page))
            {
                return Task.CompletedTask;
            }
            if (Application.Current != null)
            {
                page.Parent = Application.Current;
            }
            stack.Add(page);
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true)
        {
            PopupPage page = stack.LastOrDefault();
            if (page == null)
            {
                return Task.CompletedTask;
            }
            return RemovePageAsync(page, animate);
        }

        public async Task PopAllAsync(bool animate = true)
        {
            List<PopupPage> pages = stack.AsEnumerable().Reverse().ToList();
            stack.Clear();
            await Task.Yield();
            foreach (PopupPage page in pages)
            {
                Hidden(page);
            }
        }

        /// <summary>
        /// Takes the page off the stack at once. As on a phone, where the page leaves the screen
        /// after the call returns, its Disappearing is raised later, once the caller's current
        /// work has run.
        /// </summary>
        public async Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (page == null || !stack.Remove(page))
            {
                return;
            }
            await Task.Yield();
            Hidden(page);
        }

        private void Hidden(PopupPage page)
        {
            // A page pushed again before this ran is still shown.
            if (stack.Contains(page))
            {
                return;
            }
            page.SendDisappearing();
            if (page.Parent == Application.Current)
            {
                page.Parent = null;
            }
        }
    }
}
