/*
 * Shows a signature pad for one game record and keeps the path of that signature's image. The
 * constructor uses a role key to pick which of the game's stored signature paths to start from. On
 * appearing, the title is looked up in app resources. Saving renders the pad to PNG, gets a target
 * path from ISign, writes the image there, then raises SaveClicked. Closing is only signalled
 * through MessagingCenter.
 */
using ZenneBex.Pages.Signature;
using Rg.Plugins.Popup.Services;
using SignaturePad.Forms;
using System;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenneBex.Modals.Signature
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignatureModal : Grid
    {
        public ZenneBex.Classes.RPGame game;
        public event EventHandler SaveClicked;
        /// <summary>
        /// Role key matched in the constructor's switch; the empty default matches no case.
        /// </summary>
        public string property = "";
        public string title_n = "";
        /// <summary>
        /// Starts as the role's stored path and is replaced by Handle_Clicked after a successful
        /// save.
        /// </summary>
        public string imagePath = "";
        public SignatureModal()
        {
            InitializeComponent();
        }
        public SignatureModal(ZenneBex.Classes.RPGame _game, string _title_n, string _property = "")
        {
            game = _game;
            title_n = _title_n;
            property = _property;

            InitializeComponent();

            // Matching is case-sensitive, so "ref2" copies game.ref2Signature while "Ref2" or any
            // unlisted key leaves imagePath empty.
            switch (property)
            {
                case "Home":
                    imagePath = game.homeCoachSignature;
                    break;
                case "Away":
                    imagePath = game.awayCoachSignature;
                    break;
                case "ref1":
                    imagePath = game.ref1Signature;
                    break;
                case "ref2":
                    imagePath = game.ref2Signature;
                    break;
                case "ref3":
                    imagePath = game.ref3Signature;
                    break;
                case "prot":
                    imagePath = game.protSignature;
                    break;
                case "skeeper":
                    imagePath = game.skeeperSignature;
                    break;
                case "skeeperAss":
                    imagePath = game.skeeperAssSignature;
                    break;
                case "tkeeper":
                    imagePath = game.tkeeperSignature;
                    break;
                case "tkeeperAss":
                    imagePath = game.tkeeperAssSignature;
                    break;
            }
        }
        private async void ViewAppearing(object sender, EventArgs e)
        {
            // title_n is a resource key; a missing key leaves val null, so the title shows empty.
            App.AppResources.TryGetValue(title_n, out var val);
            modalTitle.Text = val != null ? val.ToString() : "";
        }

        private void Close(object sender, EventArgs e)
        {
            // The grid does not dismiss itself; it only sends "closeSelector".
            MessagingCenter.Send<object>(this, "closeSelector");
        }

        private async void Handle_Clicked(object sender, EventArgs e)
        {
            // Black strokes on white at scale 1; a null stream skips saving entirely.
            using (Stream bitmap = await imgSiganturePad.GetImageStreamAsync(SignatureImageFormat.Png, Color.Black, Color.White, 1f, true, true))
            {
                if (bitmap != null)
                {
                    // Sign supplies the target path, and Save then writes the PNG stream to it.
                    string _imgPath = await DependencyService.Get<ISign>().Sign();
                    bool res = await DependencyService.Get<ISign>().Save(bitmap, _imgPath);
                    // Only a written image replaces the path; a failed save keeps the earlier one.
                    if (res)
                    {
                        imagePath = _imgPath;
                    }
                }

            }

            // Raised even when nothing was saved, with imagePath then unchanged.
            SaveClicked.Invoke(this, e);
        }
        private async void clearView(object sender, EventArgs e)
        {
            // Clears only the pad's background image.
            imgSiganturePad.BackgroundImage = null;
        }
    }
}
