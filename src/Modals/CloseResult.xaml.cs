/*
 * Shows the result types as a selectable list and asks for confirmation before reporting a choice.
 * A pick opens a BPopup built from localized resource strings, and a confirmed answer raises
 * CloseResultSelected. The button closes every open popup.
 */
using System;
using System.Collections.Generic;
using ZenneBex.Classes;
using ZenneBex.Views;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenneBex.Modals
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CloseResult : Grid
    {
        public RPGame game;

        public CloseResult()
        {
            InitializeComponent();
        }

        public CloseResult(RPGame _game)
        {
            InitializeComponent();

            game = _game;
            // Binding to itself lets the XAML reach resultTypes; game must be set for the
            // accept-end case below.
            BindingContext = this;
        }

        public List<string> resultTypes { get { return RPConst.resultTypes;} }

        public event EventHandler CloseResultSelected;

        private void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection at the end raises this handler again with a null item, which
            // returns here.
            if (e.SelectedItem == null)
            {
                return;
            }

            string s = e.SelectedItem.ToString();
            App.AppResources.TryGetValue("AcceptEndResult", out object acceptend);
            // When the pick matches the localized accept-end text, the confirmation shows the
            // game's score string instead.
            if(s == acceptend.ToString())
            {
                s = game.scoreString;
            }

            BPopup bPopup = new BPopup();
            App.AppResources.TryGetValue("areyousureResult", out object areyousure);
            App.AppResources.TryGetValue("OK", out object OKstr);
            string msg = areyousure.ToString() + "\n" + s;
            bPopup.show(sender as VisualElement, msg, OKstr.ToString());
            // The event fires only on a true answer, with the original item text as sender, not
            // the score shown.
            bPopup.resp += (bool b, EventArgs args) =>
            {
                if (b)
                {
                    CloseResultSelected.Invoke(e.SelectedItem.ToString(), args);
                }
            };
            // Deselecting lets the same row be picked again.
            playrList.SelectedItem = null;
        }

        private async void Handle_Clicked(object sender, System.EventArgs e)
        {
            // Pops all popups from the main page's navigation.
            await Rg.Plugins.Popup.Extensions.NavigationExtension.PopAllPopupAsync(Xamarin.Forms.Application.Current.MainPage.Navigation);
        }
    }
}
