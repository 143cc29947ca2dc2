/*
 * Shows and checks one team's players in an RPGame, picking the home or away list by the flag
 * given to the constructor. The count properties filter that list, and the validation properties
 * compare those counts with limits from App. The view binds to itself when it appears, and
 * updatePlayersVisual loads the current list into playrList.
 */
using ZenneBex.Classes;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenneBex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Players : Grid
    {
        RPGame game;
        
        /// <summary>
        /// This constructor leaves game null, so players and every count or validation property
        /// fail until a game is set.
        /// </summary>
        public Players()
        {
            InitializeComponent();
        }

        public Players(RPGame _game, bool _isHome=true)
        {
            game = _game;
            isHome = _isHome;
            InitializeComponent();
        }

        bool isHome = true;

        public System.Collections.Generic.List<RPPlayer> players { get { return isHome ? game.homePlayersInGame : game.awayPlayersInGame; } }
        public int captain_count { get { return players.Count(a => { return a.isCaptain; }); }}
        public int onField_count { get { return players.Count(a => { return a.inField; }); }}
        public int starter_count { get { return players.Count(a => { return a.isStarter; }); }}
        
        public bool uniqueJerseyValidate
        {
            get
            {
                // For example, jerseys 4, 7 and 4 give three entries but two distinct values, so
                // this returns false.
                var dc = (isHome ? game.homePlayersInGame.Select(a=>a._jersey) : game.awayPlayersInGame.Select(a => a._jersey)).ToList();
                return dc.Distinct().Count() == dc.Count();
            }
        }
        public bool captainValidate
        {
            get
            {
                return captain_count == 1;
            }
        }
        public bool onFieldValidate
        {
            get
            {
                return onField_count >= App.minPlayerCount;
            }
        }
        public bool starterValidate
        {
            get
            {
                return starter_count == App.minPlayerCount;
            }
        }
        public bool starterKenguruValidate
        {
            get
            {
                return starter_count == App.kenguruMinPlayerCount;
            }
        }
        public bool toLotGameValidate
        {
            get
            {
                // Only the list size is checked, not any player flags; a team of 13 fails.
                return players.Count <= 12;
            }
        }


        async void ViewAppearing(object sender, EventArgs e)
        {
            BindingContext = this;
        }

        private void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection right after each pick keeps rows from staying highlighted.
            playrList.SelectedItem = null;
        }

        public async void updatePlayersVisual()
        {
            playrList.ItemsSource = players;
        }

        void Grid_ChildRemoved(object sender, ElementEventArgs e)
        {
        }
    }
}
