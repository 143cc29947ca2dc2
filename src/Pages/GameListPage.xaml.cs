/*
 * Shows the games of the selected league in a filterable list, and lets the user switch league,
 * open, add or reset a game, erase stored data and log out. The constructor starts
 * downloadLeagues, which puts up a loading popup, then logs in and fetches leagues and each
 * league's games on a thread-pool thread. Back on the main thread it loads saved game states,
 * binds the page to itself and selects a league in the picker. State is shared through static App
 * members (leagues, selectedLeague, cleague, cGame, quarterMinute) that this page both reads and
 * writes. After each change the list is refreshed by raising PropertyChanged for "filter",
 * "filteredGames" or "league_names".
 */
using ZenneBex.Classes;
using ZenneBex.Misc;
using ZenneBex.Modals;
using ZenneBex.Pages;
using ZenneBex.Services;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenneBex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GameListPage : ContentPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Builds a new list of App.leagues names on every read, in the same order as App.leagues,
        /// so an index from this list lines up with App.leagues.
        /// </summary>
        public List<string> league_names
        {
            get
            {
                return (App.leagues.Select(a => a.name)).ToList();
            }
        }

        /// <summary>
        /// Reads and writes the static App.selectedLeague directly, so any other code using
        /// App.selectedLeague sees the same value.
        /// </summary>
        public string selectedLeague
        {
            get
            {
                return App.selectedLeague;
            }
            set
            {
                App.selectedLeague = value;
            }
        }

        /// <summary>
        /// Setting filter raises nothing by itself, so every caller that sets it raises "filter"
        /// and "filteredGames" afterwards.
        /// </summary>
        public string filter { get; set; }

        public IEnumerable<RPGame> filteredGames
        {
            get
            {
                // Returns an empty list rather than null when there is no current league or it has
                // no games, so the bound list just shows nothing.
                if (App.cleague == null || App.cleague.games == null) return new List<RPGame>();
                if (string.IsNullOrEmpty(filter)) return App.cleague.games.OrderBy(a => a.date).ThenBy(a => a.id);
                // The match is a case-insensitive substring test, done by lowering both sides,
                // against the date text, name, id and state; a game that matches any one of them
                // is kept. For example, filter "Cup" keeps a game named "city cup". The result is
                // sorted by date and then id, the same as the unfiltered list.
                return App.cleague.games.Where(a => a.date_string.ToLower().Contains(filter.ToLower()) || a.game_name.ToLower().Contains(filter.ToLower()) || a.id.ToLower().Contains(filter.ToLower()) || a.getGameState.ToLower().Contains(filter.ToLower())).OrderBy(a => a.date).ThenBy(a => a.id);
            }
        }

        public void Reset_Filter(object sender, EventArgs e)
        {
            filter = "";
            OnPropertyChanged("filter");
            OnPropertyChanged("filteredGames");
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        /// <summary>
        /// IsBusy is set before the download starts; downloadLeagues is not awaited, so the
        /// constructor returns while the data loads.
        /// </summary>
        public GameListPage()
        {
            InitializeComponent();
            IsBusy = true;
            NavigationPage.SetHasNavigationBar(this, false);
            _ = downloadLeagues(false);
        }

        async void Handle_Appearing(object sender, EventArgs e)
        {
            // Runs on every appearance, including a return from a game page, so the 8-minute
            // quarter set for KANGO games goes back to 10 here. The states are then reloaded so
            // progress made on a game page shows in the list.
            App.quarterMinute = 10;
            App.minPlayerCount = 5;
            if (App.cleague != null)
            {
                await loadGameStates();
            }
        }

        private async void Reload_Clicked(object sender, EventArgs e)
        {
            IsBusy = true;
            await downloadLeagues(true);
        }

        /// <summary>
        /// Returns true as soon as the work is queued, not when it finishes; it returns false only
        /// when there is no username. The spinner is shown through a queued main-thread call.
        /// </summary>
        async Task<bool> downloadLeagues(bool forceInternet)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await showLoadingSpinner();
            });
            // Without a stored username there is nothing to log in with, so the spinner is removed,
            // after the queued show has put it up, and no download starts.
            if (string.IsNullOrEmpty(App.cUser.username))
            {
                Device.BeginInvokeOnMainThread(() => hideLoadingSpinner(forceInternet));
                return false;
            }
            // The login and download run on a thread-pool thread, and every UI update that follows
            // is sent back to the main thread.
            ThreadPool.QueueUserWorkItem(async callback =>
            {
                var isSucceed = await downloadData(forceInternet);
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (App.cleague != null && isSucceed)
                    {
                        await loadGameStates();
                    }
                    // The spinner is removed and IsBusy cleared whether or not the download
                    // succeeded. IsBusy is cleared here as well because downloadData leaves it set
                    // when the league or game download fails.
                    hideLoadingSpinner(forceInternet);
                    // BindingContext is set only here, so the page's bindings first read their
                    // values after the first download attempt.
                    BindingContext = this;
                    IsBusy = false;
                    OnPropertyChanged("league_names");
                    if (string.IsNullOrEmpty(selectedLeague) && isSucceed)
                    {
                        selectedLeague = App.leagues.Count > 0 ? App.leagues.FirstOrDefault().name : "";
                    }
                    // A picker with no selected index is set to the selected league's entry, or the
                    // first one, which also raises leagueCb_SelectedIndexChanged.
                    if (league_cb.SelectedIndex < 0 && isSucceed)
                    {
                        league_cb.SelectedIndex = Math.Max(0, league_names.IndexOf(selectedLeague));
                    }
                    // The result alerts are shown only for a manual reload, not for the load
                    // started by the constructor.
                    if (forceInternet)
                    {
                        if (isSucceed)
                        {
                            DisplayAlert("Information", "Finished.", "OK");
                        }
                        else
                        {
                            DisplayAlert("Alert", "Failed.", "OK");
                        }
                    }
                });
            });
            return true;
        }

        /// <summary>
        /// Logs in, fetches the user's leagues, then fetches the games of each league in turn,
        /// stopping at the first failure. For example, with three leagues where the second fails,
        /// the third is never fetched and false is returned.
        /// </summary>
        async Task<bool> downloadData(bool forceInternet)
        {
            // This runs on the thread-pool thread, unlike the main-thread update of IsBusy further
            // down.
            IsBusy = true;
            var loginService = new LoginService();
            var lresult = await loginService.loginWithPassword(App.cUser.username, App.cUser.password);
            if (!lresult)
            {
                IsBusy = false;
                return false;
            }
            var leagueService = new LeagueService();
            var result = await leagueService.getLeagueByUser(App.cUser.username, forceInternet);
            if (!result)
            {
                return false;
            }
            // A default league, the first one or "" when there are none, is chosen before the
            // games are fetched.
            if (string.IsNullOrEmpty(selectedLeague))
            {
                selectedLeague = App.leagues.Count > 0 ? App.leagues.FirstOrDefault().name : "";
            }
            foreach (RPLeague league in App.leagues)
            {
                var grq = await GameService.getGames(league, forceInternet);
                result = grq;
                if (!result)
                {
                    return false;
                }
            }

            Device.BeginInvokeOnMainThread(async () =>
            {
                IsBusy = false;
            });

            if (string.IsNullOrEmpty(selectedLeague))
            {
                selectedLeague = App.leagues.Count > 0 ? App.leagues.FirstOrDefault().name : "";
            }
            // Every failure has already returned false, so this is the success result.
            return result;
        }

        /// <summary>
        /// Wraps the Loading view in a PopupModal with a white, borderless frame and pushes it with
        /// animation; nothing is shown while there is no MainPage.
        /// </summary>
        async Task showLoadingSpinner()
        {
            var modal = new Loading();
            if (Application.Current.MainPage != null)
            {
                var fr = new PopupModal(
                    modal
                );
                fr.frame.BackgroundColor = Color.White;
                fr.frame.BorderColor = Color.Transparent;
                await PopupNavigation.Instance.PushAsync(
                    fr, true
                );
            }
        }

        /// <summary>
        /// Pops every popup on the stack, not only the spinner, so any other open popup is closed
        /// too.
        /// </summary>
        private async void hideLoadingSpinner(bool forceInternet)
        {
            if (Application.Current.MainPage != null && PopupNavigation.Instance.PopupStack.Any())
            {
                await PopupNavigation.Instance.PopAllAsync(true);
            }
        }

        /// <summary>
        /// Waits synchronously for loadGame. When it succeeds, the game with the same id is taken
        /// again from App.cleague.games; otherwise the tapped row's object is kept.
        /// </summary>
        void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var game = gameList.SelectedItem as RPGame;
            if (game != null)
            {
                App.cGame = game;
                bool result = GameService.loadGame(game.id).Result;
                if (result)
                {
                    App.cGame = App.cleague.games.FirstOrDefault(a => a.id == game.id);
                } else
                {
                    App.cGame = game;
                }
                if (App.cleague.players != null)
                {
                    // Clears each player's per-game link once App.cGame holds the loaded game, so
                    // the links are made again to the rows that are saved.
                    App.cleague.players.ForEach(p => p._playerInGame = null);
                }
                // A quarter is 8 minutes for KANGO games and 10 for every other match type.
                App.quarterMinute = App.cGame.matchType == RPConst.MATCH_TYPE.KANGO ? 8 : 10;
                // The section index picks the page: below 1 opens GameStart, 1 to 23 opens
                // GameEdit and 24 or more opens GameEnd. For example, index 5 opens GameEdit.
                if ((int)App.cGame.csection_index < 1)
                {
                    Navigation.PushAsync(new GameStart(App.cGame));
                }
                else if ((int)App.cGame.csection_index < 24)
                {
                    Navigation.PushAsync(new GameEdit(App.cGame));
                }
                else
                {
                    Navigation.PushAsync(new GameEnd(App.cGame));
                }
            }

            // Clearing the selection lets the same row be tapped again. It also raises this
            // handler again with no item, and that call does nothing because game is null.
            gameList.SelectedItem = null;
        }

        /// <summary>
        /// Ignores indexes outside league_names, such as the -1 a picker reports when cleared.
        /// Otherwise it switches league, clears the filter and reloads the saved states before
        /// refreshing the list again.
        /// </summary>
        public async void leagueCb_SelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = sender as Picker;
            if (picker == null || picker.SelectedIndex < 0 || picker.SelectedIndex >= league_names.Count) return;
            selectedLeague = league_names[picker.SelectedIndex];
            filter = "";
            OnPropertyChanged("filter");
            OnPropertyChanged("filteredGames");
            if (App.cleague != null)
            {
                await loadGameStates();
                OnPropertyChanged("filteredGames");
            }
        }

        public void filterTextChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("filter");
            OnPropertyChanged("filteredGames");
        }

        /// <summary>
        /// The save handler is subscribed before the popup is pushed, so the AddGame view can raise
        /// SaveClicked as soon as it is shown.
        /// </summary>
        private async void AddGame_Clicked(object sender, EventArgs e)
        {
            AddGame ag = new AddGame();
            ag.SaveClicked += addGameSaveClicked;
            await PopupNavigation.Instance.PushAsync(new PopupModal(ag), true);
        }

        /// <summary>
        /// Teams are found by name; when no team matches, reading .id throws and the error alert is
        /// shown instead of adding the game. The chosen date and time are combined and converted to
        /// UTC.
        /// </summary>
        private void addGameSaveClicked(object sender, EventArgs e)
        {
            try
            {
                var ag = sender as AddGame;
                var team_home = App.cleague.teams.FirstOrDefault(a => a.name == ag.HomeTeam);
                var team_away = App.cleague.teams.FirstOrDefault(a => a.name == ag.AwayTeam);
                var game = new RPGame()
                {
                    home_team_id = team_home.id,
                    away_team_id = team_away.id,
                    date = ag.Date.Add(ag.Time).ToUniversalTime(),
                    id = ag.ID
                };
                App.cleague.games.Add(game);
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.ToString(), "OK");
            }

            // The popups are closed and the list refreshed whether or not the game was added.
            Application.Current.MainPage.Navigation.PopAllPopupAsync();
            OnPropertyChanged("filter");
            OnPropertyChanged("filteredGames");
        }

        /// <summary>
        /// Pushes the Login page, then removes every other page from this page's navigation stack
        /// so that Login is the only page left.
        /// </summary>
        private void Logout_Clicked(object sender, EventArgs e)
        {
            try
            {
                var ls = new LoginService();
                ls.logout();
                Page p = new Login();
                Application.Current.MainPage.Navigation.PushAsync(p);
                var PageArray = Navigation.NavigationStack.ToList();
                foreach (Page page in PageArray)
                {
                    if (page != p)
                    {
                        base.Navigation.RemovePage(page);
                    }
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.ToString(), "Ok");
            }
        }

        /// <summary>
        /// A missing resource leaves its value null, so ToString throws and the exception text is
        /// shown in the error alert. Once confirmed, every stored game of every league is deleted,
        /// then the JSON files listed by LeagueService, and the league list and selection are
        /// cleared.
        /// </summary>
        private async void Erase_Clicked(object sender, EventArgs e)
        {
            try
            {
                App.AppResources.TryGetValue("Question", out var title);
                App.AppResources.TryGetValue("DatabaseEraseAlertMessage", out var question);
                App.AppResources.TryGetValue("Yes", out var yes);
                App.AppResources.TryGetValue("No", out var no);
                var q = await DisplayAlert(title.ToString(), question.ToString(), yes.ToString(), no.ToString());
                if (q)
                {
                    foreach (RPLeague league in App.leagues)
                    {
                        if (league.games != null)
                        {
                            foreach (RPGame game in league.games)
                            {
                                await GameService.deleteGame(game.id, league.identifier);
                            }
                        }
                        var cls = new LeagueService();
                        var files = await cls.getJSONFiles();
                        foreach (String file in files)
                        {
                            var fileName = Path.GetFileName(file);
                            FileManager.DeleteFile(fileName, "", "");
                        }
                    }
                    App.selectedLeague = null;
                    App.leagues.Clear();
                    league_cb.SelectedItem = null;
                }
                // The filter is cleared even when the user declines the erase.
                filter = "";
                OnPropertyChanged("filter");
                OnPropertyChanged("filteredGames");
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.ToString(), "Ok");
            }
        }

        /// <summary>
        /// App.cGame is set to each game before its saved copy is loaded, so after the loop it
        /// holds the last game in date and id order. A stored section index is copied only when it
        /// is above 0, so a saved game still at its start never replaces the index held in memory.
        /// </summary>
        public async Task loadGameStates()
        {
            if (App.cleague != null && App.cleague.games != null)
            {
                foreach (RPGame game in App.cleague.games.OrderBy(a => a.date).ThenBy(a=>a.id))
                {
                    App.cGame = game;
                    var pRGame = await GameService.loadGamePerm(game.id);
                    if (pRGame != null)
                    {
                        if (pRGame.csection_index > 0)
                        {
                            game.csection_index = pRGame.csection_index;
                            game.OnPropertyChanged("getGameState");
                        }
                    }
                }
            }
            OnPropertyChanged("filteredGames");
        }

        /// <summary>
        /// The game id comes from the menu item's CommandParameter. The saved game is deleted and
        /// the league's copy reloaded through loadSpecificGame, then the states are refreshed
        /// before the spinner is removed.
        /// </summary>
        private async void Reset_Clicked(object sender, EventArgs e)
        {
            IsBusy = true;
            Device.BeginInvokeOnMainThread(async () =>
            {
                showLoadingSpinner();
            });
            var menuItem = ((MenuItem)sender);
            var id = menuItem.CommandParameter as string;
            await GameService.deleteGame(id);
            var item = App.cleague.games.FirstOrDefault(a => a.id == id);
            await GameService.loadSpecificGame(App.cleague, item);
            await loadGameStates();
            IsBusy = false;
            Device.BeginInvokeOnMainThread(async () =>
            {
                hideLoadingSpinner(false);
                OnPropertyChanged("filteredGames");
            });
        }
    }
}
