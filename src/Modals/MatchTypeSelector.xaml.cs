/*
 * A Grid modal lists five match types and applies the picked one to the passed-in game: its match
 * type and quarter length, plus App-wide quarter length and minimum player count. It then raises
 * property-change notifications and broadcasts "closeSelector" through MessagingCenter so a
 * subscriber can dismiss it. Close and Handle_Clicked send the same message without touching the
 * game.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ZenneBex.Classes;

namespace ZenneBex.Modals
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MatchTypeSelector : Grid
    {

        /// <summary>
        /// Set only by the two-argument constructor, and Handle_ItemSelected dereferences it, so
        /// that constructor must be used.
        /// </summary>
        RPGame game;
        bool isHome = true;
        List<string> types = new List<string>();
        public MatchTypeSelector()
        {
            InitializeComponent();

        }

        public MatchTypeSelector(RPGame _game, bool _isHome = true)
        {
            game = _game;
            isHome = _isHome;
            InitializeComponent();
            // The order of these entries must match the switch cases 0–4 in Handle_ItemSelected.
            types = new List<string> { "Normál", "U20", "Serdülő", "Gyermek", "Kenguru" };
            // Convert.ToString on the enum yields the current type's member name as the title.
            modalTitle.Text = Convert.ToString(game.matchType);
            typeList.ItemsSource = types;
        }

        async void ViewAppearing(object sender, EventArgs e)
        {

        }

        void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // An index matching no case, such as -1, leaves the settings unchanged, but the steps
            // after the switch still run.
            switch (e.SelectedItemIndex)
            {
                case 0:
                    game.matchType = RPConst.MATCH_TYPE.NORMAL;
                    game.quarterMinute = 10;
                    App.quarterMinute = 10;
                    App.minPlayerCount = 5;
                    break;

                case 1:
                    game.matchType = RPConst.MATCH_TYPE.U20;
                    game.quarterMinute = 10;
                    App.quarterMinute = 10;
                    App.minPlayerCount = 5;
                    break;

                case 2:
                    game.matchType = RPConst.MATCH_TYPE.U14;
                    game.quarterMinute = 10;
                    App.quarterMinute = 10;
                    App.minPlayerCount = 5;
                    break;
                case 3:
                    game.matchType = RPConst.MATCH_TYPE.U11;
                    // U11 is the only type here with 8-minute quarters.
                    game.quarterMinute = 8;
                    App.quarterMinute = 8;
                    App.minPlayerCount = 5;
                    break;
                case 4:
                    game.matchType = RPConst.MATCH_TYPE.KANGO;
                    game.quarterMinute = 10;
                    App.quarterMinute = 10;
                    // KANGO is the only type here that lowers the minimum player count, to 4.
                    App.minPlayerCount = 4;
                    break;
            }
            game.typeSelected = true;
            // Both names are raised so bindings on either property refresh.
            game.OnPropertyChanged("typeSelected");
            game.OnPropertyChanged("typeNotSelected");
            // The cast relies on MATCH_TYPE_NAMES sharing MATCH_TYPE's underlying values.
            game.activeMatchType = Convert.ToString(((RPConst.MATCH_TYPE_NAMES)game.matchType));
            // Sent last, so the game is fully updated before any listener closes the modal.
            MessagingCenter.Send<object>(this, "closeSelector");
        }

        void Close(object sender, EventArgs e)
        {
            MessagingCenter.Send<object>(this, "closeSelector");
        }
        void Handle_Clicked(object sender, EventArgs e)
        {
            MessagingCenter.Send<object>(this, "closeSelector");
        }

    }
}
