/*
 * Shows the end-of-game screen for one RPGame, with the page bound to that game, and lets each
 * official sign in a popup. Each signature tap wraps a SignatureModal in a PopupModal and tracks
 * it in cPopupPage. When the modal raises SaveClicked, Content_ChildRemoved copies its imagePath
 * onto the matching game field, saves the game and closes every popup. The back button removes the
 * tracked popup, export queues the game for sending and uploads it with alerts, and exit saves and
 * returns to the root page.
 */
using ZenneBex.Classes;
using ZenneBex.Modals;
using ZenneBex.Modals.Signature;
using ZenneBex.Services;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenneBex.Pages {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GameEnd : ContentPage {
        /// <summary>
        /// Set only by the RPGame constructor, and every handler below reads it, so the
        /// parameterless constructor leaves the page without a game.
        /// </summary>
        public RPGame game;

        /// <summary>
        /// The popup this page pushed most recently, or the top of the global popup stack picked up
        /// by removeModal; it is reset to null once removed.
        /// </summary>
        public PopupPage cPopupPage;

        public GameEnd() {
            InitializeComponent();
        }

        public GameEnd(RPGame _game) {
            game = _game;
            InitializeComponent();
            // BindingContext is assigned after InitializeComponent so the XAML bindings resolve
            // against this game.
            BindingContext = game;
            NavigationPage.SetHasNavigationBar(this, false);
            wTeamName.Text = game.wteam;
        }

        private async void ViewAppearing(object sender, System.EventArgs e) {
        }
        /// <summary>
        /// Returning false lets the default back navigation go ahead, and removeModal is async
        /// void, so the call does not wait for the popup removal to finish.
        /// </summary>
        protected override bool OnBackButtonPressed() {
            removeModal();
            return false;
        }
        private async void removeModal() {
            // With no tracked popup, the topmost popup on the stack is taken, so popups not opened
            // here are closed too; this stays null when the stack is empty.
            if (cPopupPage == null) {
                cPopupPage = PopupNavigation.Instance.PopupStack.LastOrDefault();

            }
            // The stack membership check skips popups already closed elsewhere, such as by
            // PopAllPopupAsync after a save, so a page is never removed twice.
            if (cPopupPage != null && PopupNavigation.Instance.PopupStack.Count > 0 && PopupNavigation.Instance.PopupStack.Contains(cPopupPage)) {
                if (PopupNavigation.Instance.PopupStack.Contains(cPopupPage)) {
                    await PopupNavigation.Instance.RemovePageAsync(cPopupPage);
                }
                cPopupPage = null;

            }
        }
        private async void ExitGame(object sender, System.EventArgs e) {


            // The save is awaited before popping to the root page so the latest signatures are
            // stored first.
            await GameService.saveGame(game.id);

            await Navigation.PopToRootAsync();

        }
        /// <summary>
        /// Every signature handler differs only in its two strings: the first goes to the modal,
        /// and the second is the key Content_ChildRemoved switches on, so "ref1" ends up in
        /// game.ref1Signature.
        /// </summary>
        private async void ref1Signature_Tapped(object sender, System.EventArgs e) {
            var content = new SignatureModal(game, "RefereeSignature", "ref1");
            content.SaveClicked += Content_ChildRemoved;


            cPopupPage = new PopupModal(content);
            await PopupNavigation.Instance.PushAsync(cPopupPage);
        }
        private async void ref2Signature_Tapped(object sender, System.EventArgs e) {
            var content = new SignatureModal(game, "SecondaryReferee", "ref2");
            content.SaveClicked += Content_ChildRemoved;


            cPopupPage = new PopupModal(content);
            await PopupNavigation.Instance.PushAsync(cPopupPage);
        }
        private async void ref3Signature_Tapped(object sender, System.EventArgs e) {
            var content = new SignatureModal(game, "Referee3Signature", "ref3");
            content.SaveClicked += Content_ChildRemoved;

            cPopupPage = new PopupModal(content);
            await PopupNavigation.Instance.PushAsync(cPopupPage);
        }
        private async void protSignature_Tapped(object sender, System.EventArgs e) {
            var content = new SignatureModal(game, "Protestation", "prot");
            content.SaveClicked += Content_ChildRemoved;


            cPopupPage = new PopupModal(content);
            await PopupNavigation.Instance.PushAsync(cPopupPage);
        }

        private async void skeeperSignature_Tapped(object sender, System.EventArgs e) {
            var content = new SignatureModal(game, "Scorekeeper", "skeeper");
            content.SaveClicked += Content_ChildRemoved;
            cPopupPage = new PopupModal(content);
            await PopupNavigation.Instance.PushAsync(cPopupPage);
        }

        private async void skeeperAssSignature_Tapped(object sender, System.EventArgs e) {
            var content = new SignatureModal(game, "ScorekeeperAssistant", "skeeperAss");
            content.SaveClicked += Content_ChildRemoved;
            cPopupPage = new PopupModal(content);
            await PopupNavigation.Instance.PushAsync(cPopupPage);
        }
        private async void tkeeperSignature_Tapped(object sender, System.EventArgs e) {
            var content = new SignatureModal(game, "Timekeeper", "tkeeper");
            content.SaveClicked += Content_ChildRemoved;

            cPopupPage = new PopupModal(content);
            await PopupNavigation.Instance.PushAsync(cPopupPage);
        }
        private async void tkeeperAssSignature_Tapped(object sender, System.EventArgs e) {
            var content = new SignatureModal(game, "Timekeeper24", "tkeeperAss");
            content.SaveClicked += Content_ChildRemoved;

            cPopupPage = new PopupModal(content);
            await PopupNavigation.Instance.PushAsync(cPopupPage);
        }
        /// <summary>
        /// The sheet popup gets no SaveClicked handler, so it closes through the back button path
        /// in removeModal.
        /// </summary>
        private async void ShowSheet(object sender, System.EventArgs e) {
            var content = new Modals.Sheet(game, false, true);

            cPopupPage = new PopupModal(content);
            await PopupNavigation.Instance.PushAsync(cPopupPage);
        }

        /// <summary>
        /// This is the SaveClicked handler for every signature modal. If the sender is not a
        /// SignatureModal or its key matches no case, no field changes, but the game is still saved
        /// and the popups are closed.
        /// </summary>
        private void Content_ChildRemoved(System.Object sender, System.EventArgs e) {
            var ssg = sender as SignatureModal;
            if (ssg != null) {
                switch (ssg.property) {
                    case "ref1":
                        game.ref1Signature = ssg.imagePath;
                        break;
                    case "ref2":
                        game.ref2Signature = ssg.imagePath;
                        break;
                    case "ref3":
                        game.ref3Signature = ssg.imagePath;
                        break;
                    case "prot":
                        game.protSignature = ssg.imagePath;
                        break;
                    case "skeeper":
                        game.skeeperSignature = ssg.imagePath;
                        break;
                    case "skeeperAss":
                        game.skeeperAssSignature = ssg.imagePath;
                        break;
                    case "tkeeper":
                        game.tkeeperSignature = ssg.imagePath;
                        break;
                    case "tkeeperAss":
                        game.tkeeperAssSignature = ssg.imagePath;
                        break;

                }
            }
            // The save is not awaited, so closing the popups starts without waiting for it.
            GameService.saveGame(game.id);
            // This closes every popup, not just cPopupPage; the stale reference it leaves is later
            // skipped by the stack check in removeModal.
            Application.Current.MainPage.Navigation.PopAllPopupAsync();
        }
        private bool validation() {
            return true;
        }
        private async void exportGame(object sender, System.EventArgs e) {
            // The spinner replaces the export button so the export cannot be started again while
            // one is running.
            uploadIndicator.IsVisible = true;
            exportButton.IsVisible = false;
            // The shared queue is locked while adding, and the key is the current count plus one,
            // so with two queued entries the new one gets key 3.
            lock (App.dataSenderPool.needToSends) App.dataSenderPool.needToSends.Add(App.dataSenderPool.needToSends.Count + 1, new NeedToSend(game, API_ENDRPINT.END));

            var result = await GameService.exportGame(game);

            // Connectivity is checked after the export call. A result containing "Exception" shows
            // as an error and any other non-empty result as info, while an empty result shows
            // nothing.
            if (Misc.Extras.getIsInternetAccessAvailable()) {
                if (!String.IsNullOrEmpty(result)) {
                    if (result.Contains("Exception")) {
                        // The "OK" app resource supplies the alert's button label.
                        App.AppResources.TryGetValue("OK", out var sdd);
                        await DisplayAlert("Error", result, sdd.ToString());

                    } else {
                        App.AppResources.TryGetValue("OK", out var sdd);
                        await DisplayAlert("Info", result, sdd.ToString());
                    }

                } else {
                    App.AppResources.TryGetValue("OK", out var sdd);
                }
            } else {
                App.AppResources.TryGetValue("OK", out var sdd);
                await DisplayAlert("Error", "No internet connection", sdd.ToString());
            }
            // This runs after any alert is dismissed, which restores the button for another
            // export.
            uploadIndicator.IsVisible = false;
            exportButton.IsVisible = true;
        }

        void Handle_Disappearing(object sender, System.EventArgs e) {
        }
    }
}
