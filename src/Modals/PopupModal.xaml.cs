/*
 * A popup page that shows a caller-supplied view inside its XAML-defined frame and exposes both
 * the frame and its current content.
 */
using Newtonsoft.Json;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenneBex.Modals
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupModal : Rg.Plugins.Popup.Pages.PopupPage
    {
        public View rFrame { get { return this.rootFrame.Content; } }
        public Frame frame { get { return this.rootFrame; } }
        public PopupModal()
        {
            InitializeComponent();
        }

        public PopupModal(View _content)
        {
            InitializeComponent();
            // This must come after InitializeComponent, which creates rootFrame, and it replaces
            // any content the XAML gave the frame.
            this.rootFrame.Content = _content;
        }

        async void ViewAppearing(object sender, EventArgs e)
        {
        }
    }
}
