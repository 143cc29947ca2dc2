/*
 * Lets the user choose which players of one side of an RPGame take part, mark starters and a
 * single captain, and set jersey numbers. The constructor backs up game.gamePlayers, builds the
 * candidate list and binds it to the list view. The tap and checkbox handlers change the bound
 * RPPlayer objects directly and refresh the count label. Jersey choices are written to
 * App.knowedJersey and saved. Confirming checks the counts and jersey uniqueness and then drops
 * the backup; closing or disappearing while a backup exists puts it back into the game.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IntelliAbb.Xamarin.Controls;
using ZenneBex.Classes;
using ZenneBex.Services;
using ZenneBex.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenneBex.Modals
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlayerSelector : Grid
    {
        /// <summary>
        /// Game whose gamePlayers list is backed up here and restored by restoreGP.
        /// </summary>
        private RPGame game;

        /// <summary>
        /// Candidate players for the chosen side, used as the list's ItemsSource; every count and
        /// validation property reads from it.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<RPPlayer> players;
        /// <summary>
        /// True selects the home side, false the away side; it decides the candidates, the title
        /// and which jerseys are checked.
        /// </summary>
        private bool isHome = true;

        /// <summary>
        /// Set by JerseyTapped and read by JerseySelected when the popup answers.
        /// </summary>
        private RPPlayer selectedPlayer;

        /// <summary>
        /// Backup of game.gamePlayers. While it is non-null, restoreGP puts it back; Handle_Clicked
        /// sets it to null so confirmed edits are kept.
        /// </summary>
        public List<RPPlayerInGame> lastGamePlayers = new List<RPPlayerInGame>();

        public PlayerSelector()
        {
            InitializeComponent();
        }

        public PlayerSelector(RPGame _game, bool _isHome = true)
        {
            game = _game;
            // Keep a backup
            foreach (var gamePlayer in game.gamePlayers)
            {
                // The backup is taken before any handler can change the entries.
                lastGamePlayers.Add((RPPlayerInGame) gamePlayer.Clone());
            }

            isHome = _isHome;
            // Removes candidates whose identifier is in the game on the other side. For example,
            // if an away player with identifier 17 has isInGame set, the home player with
            // identifier 17 is left out.
            if (isHome)
            {
                // calc players auto
                var away_ids = game.awayPlayers.Where(a => a.isInGame).Select(a => a.identifier).ToList();
                players =
                    new System.Collections.ObjectModel.ObservableCollection<RPPlayer>(game.homePlayers.Where(a =>
                        !away_ids.Contains(a.identifier)));
            }
            else
            {
                // calc players auto
                var home_ids = game.homePlayers.Where(a => a.isInGame).Select(a => a.identifier).ToList();
                players =
                    new System.Collections.ObjectModel.ObservableCollection<RPPlayer>(game.awayPlayers.Where(a =>
                        !home_ids.Contains(a.identifier)));
            }


            // ItemsSource is set only after InitializeComponent, because playrList exists only
            // from then on.
            InitializeComponent();

            playrList.ItemsSource = players;
        }

        private async void ViewAppearing(object sender, EventArgs e)
        {
            // The resource key must exist, since value is used without a check.
            if (isHome)
            {
                App.AppResources.TryGetValue("HomePlayers", out var value);
                modalTitle.Text = value.ToString();
            }
            else
            {
                App.AppResources.TryGetValue("AwayPlayers", out var value);
                modalTitle.Text = value.ToString();
            }

            selectedCountText.Text = getPlayerSelectCount;
        }

        public int captain_count
        {
            get { return players.Count(a => a.isCaptain); }
        }

        public int onGame_count
        {
            get { return players.Count(a => a.isInGame); }
        }

        public int starter_count
        {
            get { return players.Count(a => a.isStarter); }
        }

        public bool uniqueJerseyValidate
        {
            get
            {
                // Reads the game's in-game players rather than the candidate list. Jerseys 4, 7, 4
                // give 2 distinct values against 3 entries, so the result is false.
                var jerseys = isHome
                    ? game.homePlayersInGame.Select(a => a._jersey).ToList()
                    : game.awayPlayersInGame.Select(a => a._jersey).ToList();
                return jerseys.Distinct().Count() == jerseys.Count;
            }
        }

        private async void PlayerCheckedChanged(object sender, EventArgs e)
        {
            // A known jersey for the player's id overrides the current one when the checkbox
            // changes.
            selectedCountText.Text = getPlayerSelectCount;
            if (sender is Checkbox cb && cb.BindingContext is RPPlayer p)
            {
                if (p != null && App.knowedJersey.ContainsKey(p.id))
                {
                    p._jersey = App.knowedJersey[p.id];
                    p.OnPropertyChanged("selectedPlayer");
                }
            }
        }


        public string getPlayerSelectCount
        {
            get
            {
                // With 9 players in the game and 5 starters this gives "9 (kezdők száma: 5)".
                return players.Count(a => a.isInGame).ToString() + " (kezdők száma: " + starter_count.ToString() + ")";
            }
        }

        public bool captainValidate
        {
            // Exactly one captain is allowed.
            get { return captain_count == 1; }
        }

        public bool onGameValidate
        {
            get { return onGame_count >= App.minPlayerCount; }
        }

        public bool toLotGameValidate
        {
            get { return onGame_count <= 12; }
        }

        public bool starterValidate
        {
            // The number of starters must equal the minimum player count exactly.
            get { return starter_count == App.minPlayerCount; }
        }

        void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clears the selection at once, because taps are handled by the row's own gesture
            // handlers.
            playrList.SelectedItem = null;
        }

        void Close(System.Object sender, System.EventArgs e)
        {
            // Cancel path: the backup is restored before the close message is sent.
            restoreGP();
            MessagingCenter.Send<object>(this, "closeSelector");
        }
        void Handle_Clicked(System.Object sender, System.EventArgs e)
        {
            // The checks run in this order: the upper limit of 12, then the minimum, then jersey
            // uniqueness. The first one that fails shows an alert and leaves the selector open.
            if (!toLotGameValidate)
            {
                App.AppResources.TryGetValue("PlayerCountExceededErrorMessage", out var value);
                Application.Current.MainPage.DisplayAlert("Alert", value.ToString(), "Ok");
                return;
            }

            if (!onGameValidate)
            {
                App.AppResources.TryGetValue("NoPlayersAlert", out var value);
                Application.Current.MainPage.DisplayAlert("Alert", value.ToString(), "Ok");
                return;
            }

            if (!uniqueJerseyValidate)
            {
                App.AppResources.TryGetValue("NotUniqueJerseyAlert", out var value);
                Application.Current.MainPage.DisplayAlert("Alert", value.ToString(), "Ok");
                return;
            }

            // Dropping the backup makes the later restoreGP calls, from ViewDisapear, do nothing.
            lastGamePlayers = null;
            MessagingCenter.Send<object>(this, "closeSelector");
        }

        /// <summary>
        /// Remembers the tapped player and subscribes JerseySelected to the popup's resp event.
        /// </summary>
        public void JerseyTapped(System.Object sender, System.EventArgs e)
        {
            if (sender != null && sender is StackLayout)
            {
                var jersey_img = sender as StackLayout;
                selectedPlayer = jersey_img.BindingContext as RPPlayer;
                var jersey_popup = new JerseyBPopup();
                jersey_popup.show(sender as VisualElement);
                jersey_popup.resp += JerseySelected;
            }
        }

        async void JerseySelected(string ret, EventArgs e)
        {
            // An empty answer is ignored. Otherwise the jersey is stored by player id, either
            // inserted or overwritten, and then saved.
            if (!string.IsNullOrEmpty(ret) && selectedPlayer != null)
            {
                selectedPlayer._jersey = ret;
                selectedPlayer.OnPropertyChanged("selectedPlayer");
                if (App.knowedJersey.ContainsKey(selectedPlayer.id))
                {
                    App.knowedJersey[selectedPlayer.id] = ret;
                }
                else
                {
                    App.knowedJersey.Add(selectedPlayer.id, ret);
                }

                await JersayService.saveKnowedJersay();
            }
        }

        public void StarterTapped(System.Object sender, System.EventArgs e)
        {
            if (sender != null && sender is Image)
            {
                var star_img = sender as Image;
                var p = star_img.BindingContext as RPPlayer;
                // Both flags are flipped together, so they stay paired as long as they started
                // equal.
                p.isStarter = !p.isStarter;
                p.inField = !p.inField;
            }

            selectedCountText.Text = getPlayerSelectCount;
        }

        public void CaptainTapped(System.Object sender, System.EventArgs e)
        {
            if (sender != null && sender is Image)
            {
                var star_img = sender as Image;
                var p = star_img.BindingContext as RPPlayer;
                // Unmarks any other captain before toggling this one. Tapping the current captain
                // therefore clears it, which leaves none.
                var currentCaptain = players.FirstOrDefault(a => a.isCaptain);
                if (currentCaptain != null && currentCaptain.playerId != p.playerId)
                    currentCaptain.isCaptain = false;

                p.isCaptain = !p.isCaptain;
            }
        }

        public void ViewDisapear(object sender, EventArgs e)
        {
            // Also undoes unconfirmed edits when the view disappears without Close.
            restoreGP();
        }

        private void restoreGP()
        {
            // Replaces the list's contents with the backup entries, then clears _playerInGame on
            // every game player. Each of those players is cast to RPPlayer.
            if (lastGamePlayers != null)
            {
                game.gamePlayers.Clear();
                foreach (var gp in lastGamePlayers)
                {
                    game.gamePlayers.Add(gp);
                }

                foreach (var p in game.players)
                {
                    ((RPPlayer) p)._playerInGame = null;
                }
            }
        }
    }
}
