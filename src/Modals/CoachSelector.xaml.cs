/*
 * A grid view that edits the coach and assistant names of either the home or the away side of a
 * game. The constructor fills both text fields from the game, the text-change handlers write edits
 * straight back to the chosen side, and both close handlers raise a coachesValid change and then
 * broadcast closeGameDetails.
 */
using ZenneBex.Classes;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenneBex.Modals
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CoachSelector : Grid
    {
        public RPGame game { get; set; }

        public bool isHome;

        public CoachSelector()
        {
            InitializeComponent();
       
        }

        /// <summary>
        /// isHome chooses which side's coach fields are shown here and later written by both
        /// handlers.
        /// </summary>
        public CoachSelector(RPGame _game, bool _isHome)
        {
            game = _game;
            isHome = _isHome;

            InitializeComponent();

            coach_cb.Text = isHome ? game.homeCoach : game.awayCoach;
            cAssistant_cb.Text = isHome ? game.homeCoachAssistant : game.awayCoachAssistant;
        }

        public void coach_SelectedIndexChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            // With isHome false, typing into the coach field overwrites awayCoach with the new
            // text.
            if (isHome)
                game.homeCoach = e.NewTextValue;
            else
                game.awayCoach = e.NewTextValue;
        }

        public void cAssistant_SelectedIndexChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            if (isHome)
                game.homeCoachAssistant = e.NewTextValue;
            else
                game.awayCoachAssistant = e.NewTextValue;
        }

        void Close(object sender, System.EventArgs e)
        {
            // Notifies coachesValid first so listeners re-read it, then sends closeGameDetails
            // with this view as sender.
            game.OnPropertyChanged("coachesValid");
            MessagingCenter.Send<Object>(this, "closeGameDetails");
        }

        void Handle_Clicked(object sender, System.EventArgs e)
        {
            game.OnPropertyChanged("coachesValid");
            MessagingCenter.Send<Object>(this, "closeGameDetails");
        }
    }
}
