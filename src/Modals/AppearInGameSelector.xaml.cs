/*
 * Shows the home and away players still open for selection and keeps a snapshot of the game's
 * player-in-game records so the game can be put back as it was. The game constructor clones each
 * record, filters both teams, then binds the lists. Closing or disappearing restores the snapshot.
 * The Next button only raises NextClicked for the host to act on.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ZenneBex.Classes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenneBex.Modals
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppearInGameSelector : Grid
    {
        public RPGame game;
        public ObservableCollection<RPPlayer> homePlayers;
        public ObservableCollection<RPPlayer> awayPlayers;
        public event EventHandler NextClicked;
        /// <summary>
        /// Filled by the game constructor; restoreGP puts these records back into the game.
        /// </summary>
        public List<RPPlayerInGame> lastGamePlayers = new List<RPPlayerInGame>();
        public AppearInGameSelector()
        {
            InitializeComponent();
        }
        public AppearInGameSelector(RPGame _game)
        {
            this.game = _game;
            foreach (RPPlayerInGame gp in game.gamePlayers)
            {
                lastGamePlayers.Add((RPPlayerInGame)gp.Clone());
            }
            // Keeps players marked in game and as players with no fouls and no score; home
            // requires isHome, away requires !isHome.
            homePlayers = new ObservableCollection<RPPlayer>(game.homePlayers.Where(a => a.isHome && a.isInGame && a.isPlayer && a.faulCount == 0 && a.playerScore == 0));
            awayPlayers = new ObservableCollection<RPPlayer>(game.awayPlayers.Where(a => !a.isHome && a.isInGame && a.isPlayer && a.faulCount == 0 && a.playerScore == 0));
            InitializeComponent();
            // Bound only after InitializeComponent, because the named lists exist from that call
            // on.
            homePlayerList.ItemsSource = homePlayers;
            awayPlayerList.ItemsSource = awayPlayers;
        }

        private async void ViewAppearing(object sender, EventArgs e)
        {
            homeTitle.Text = game.home.name;
            awayTitle.Text = game.away.name;
        }

        private void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Any selection is cleared at once, so neither list keeps a selected row.
            homePlayerList.SelectedItem = null;
            awayPlayerList.SelectedItem = null;
        }
        private void Close(object sender, EventArgs e)
        {
            restoreGP();
            // The snapshot is restored before "closeSelector" is sent, so receivers see the
            // restored records.
            MessagingCenter.Send<object>(this, "closeSelector");
        }

        private void Handle_Clicked(object sender, EventArgs e)
        {
            NextClicked(this, e);
        }

        public void ViewDisapear(object sender, EventArgs e)
        {
            restoreGP();
        }

        private void restoreGP()
        {
            if (lastGamePlayers != null)
            {
                // The existing collection is emptied and refilled rather than replaced, so
                // anything holding game.gamePlayers keeps the same object.
                game.gamePlayers.Clear();
                foreach (RPPlayerInGame gp in lastGamePlayers)
                {
                    game.gamePlayers.Add(gp);
                }
                // Every player's _playerInGame link is cleared after the records are swapped back.
                foreach (RPPlayer gp in game.players)
                {
                    gp._playerInGame = null;
                }
            }
        }
    }
}
