/*
 * Runs the pre-game setup page for an RPGame. It shows the home and away player lists side by side
 * and opens popups for game details, match type, players, coaches and coach signatures. Most
 * popups are remembered in cPopupPage. When a "closeSelector" or "closeGameDetails" message
 * arrives, the page refreshes both lists and removes that popup. The page subscribes to these
 * messages on appearing and unsubscribes on disappearing. ShowSheet and then NextPage each run
 * validation() before the game is saved and GameEdit is pushed, while a forfeit skips validation,
 * saves and pushes GameEnd.
 */
using ZenneBex.Classes;
using ZenneBex.Modals;
using ZenneBex.Modals.Signature;
using ZenneBex.Services;
using ZenneBex.Views;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenneBex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GameStart : ContentPage
    {
        /// <summary>
        /// Game shared with the player lists and every popup opened here; all edits land on this
        /// object, and its id is what GameService.saveGame receives.
        /// </summary>
        public RPGame game;

        /// <summary>
        /// Null until ViewAppearing runs and replaced on every appearing; validation() and
        /// removePlayerModal read these two lists.
        /// </summary>
        public Players homePlayersElement;
        public Players awayPlayersElement;
        public GameDetails gameDetails;

        /// <summary>
        /// Popup most recently pushed by this page; removePlayerModal removes it and then resets it
        /// to null.
        /// </summary>
        public Rg.Plugins.Popup.Pages.PopupPage cPopupPage;


        /// <summary>
        /// Set by each EditGameDetials call to a fresh GameDetails, so coachValid reads the latest
        /// instance and is false before the first one is opened.
        /// </summary>
        public GameDetails gameDetialsPage;

        /// <summary>
        /// Delegates to the game; validation() raises a change notice for it first so bound
        /// controls update.
        /// </summary>
        public bool gameDetailsValid
        {
            get
            {
                return game.gameDetailsValid;
            }
        }

        public bool coachValid
        {
            get
            {
                if (gameDetialsPage == null)
                    return false;
                return gameDetialsPage.isValid;
            }
        }
        public GameStart()
        {
            InitializeComponent();

        }
        /// <summary>
        /// Resets typeSelected each time the page is built and makes the game the binding source
        /// for the XAML.
        /// </summary>
        public GameStart(RPGame _game)
        {
            game = _game;
            InitializeComponent();
            game.typeSelected = false;
            BindingContext = game;
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
        }

        /// <summary>
        /// Leaves the page without subscriptions or player lists when App.cleague is null.
        /// </summary>
        async void ViewAppearing(object sender, EventArgs e)
        {
            if (App.cleague == null)
                return;

            // Both messages go to OnBackButtonPressed, which refreshes the lists and closes the
            // current popup.
            MessagingCenter.Subscribe<object>(this, "closeSelector", (se) =>
            {
                OnBackButtonPressed();
            });

            MessagingCenter.Subscribe<object>(this, "closeGameDetails", (se) =>
            {
                OnBackButtonPressed();
            });

            // Player lists are created on appearing, not in the constructor; until then
            // validation() and removePlayerModal work on null lists. The lists of an earlier
            // appearing are replaced.
            playersStack.Children.Clear();
            homePlayersElement = new Players(game, true);
            Grid.SetColumn(homePlayersElement, 0);


            awayPlayersElement = new Players(game, false);
            Grid.SetColumn(awayPlayersElement, 1);

            playersStack.Children.Add(homePlayersElement);
            playersStack.Children.Add(awayPlayersElement);


        }



        /// <summary>
        /// Each call builds a new GameDetails, so no state from an earlier edit is reused.
        /// </summary>
        async void EditGameDetials(object sender, EventArgs e)
        {
            if (gameDetialsPage != null)
                gameDetialsPage = null;

            System.GC.Collect();
            gameDetialsPage = new GameDetails(game);

            cPopupPage = new PopupModal(gameDetialsPage);
            await PopupNavigation.Instance.PushAsync(cPopupPage, true);
        }

        async void EditMatchType(object sender, EventArgs e)
        {

            cPopupPage = new PopupModal(new MatchTypeSelector(game, true));
            await PopupNavigation.Instance.PushAsync(cPopupPage, true);
        }

        /// <summary>
        /// Returning false lets the platform handle a hardware back press as usual; when called
        /// from a message handler the result is ignored.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            removePlayerModal();
            return false;
        }

        /// <summary>
        /// Refreshes both lists first so choices made in the closing popup show up. It then removes
        /// the tracked popup only if it is still on the popup stack, and clears the reference in
        /// every case.
        /// </summary>
        async void removePlayerModal()
        {
            homePlayersElement.updatePlayersVisual();
            awayPlayersElement.updatePlayersVisual();

            // With no tracked popup, the top of the popup stack is taken instead; an empty stack
            // gives null and nothing is removed.
            if (cPopupPage == null)
                cPopupPage = PopupNavigation.Instance.PopupStack.LastOrDefault();

            if (cPopupPage != null && PopupNavigation.Instance.PopupStack.Count > 0 && PopupNavigation.Instance.PopupStack.Contains(cPopupPage))
            {

                if (PopupNavigation.Instance.PopupStack.Contains(cPopupPage))
                {

                    await PopupNavigation.Instance.RemovePageAsync(cPopupPage, true);
                }

                cPopupPage = null;

            }
            cPopupPage = null;
        }





        void Handle_Disappearing(object sender, System.EventArgs e)
        {
            MessagingCenter.Unsubscribe<object>(this, "closeSelector");
            MessagingCenter.Unsubscribe<object>(this, "closeGameDetails");
        }
        /// <summary>
        /// Returns to the root page without saving.
        /// </summary>
        async void ExitGame(object sender, System.EventArgs e)
        {
            await Navigation.PopToRootAsync(true);
        }

        /// <summary>
        /// Saving the signature triggers Content_ChildRemoved, which stores the image path on the
        /// game and closes this popup.
        /// </summary>
        async void homeCoachSignature_Tapped(object sender, System.EventArgs e)
        {
            SignatureModal coachSelector = new SignatureModal(game, "CoachSignature", "Home");
            coachSelector.SaveClicked += Content_ChildRemoved;
            cPopupPage = new PopupModal(coachSelector);
            await PopupNavigation.Instance.PushAsync(cPopupPage, true);
        }
        async void homePlayers_Tapped(object sender, System.EventArgs e)
        {

            PlayerSelector playerSelector = new PlayerSelector(game, true);

            // Records on the shared game which side is being edited; awayPlayers_Tapped sets it to
            // false.
            game._gameStartSelectedTeamHome = true;
            cPopupPage = new PopupModal(playerSelector);
            await PopupNavigation.Instance.PushAsync(cPopupPage, true);
        }
        async void homeCoaches_Tapped(object sender, System.EventArgs e)
        {


            CoachSelector coachSelector = new CoachSelector(game, true);

            cPopupPage = new PopupModal(coachSelector);
            // Pushed through the MainPage navigation extension rather than
            // PopupNavigation.Instance, but still tracked in cPopupPage.
            await Application.Current.MainPage.Navigation.PushPopupAsync(cPopupPage, true);
        }

        /// <summary>
        /// After confirmation, marks the home team as the dna team and records a forfeit of 0 to 20
        /// against it. It moves the game to GAME_END and saves.
        /// </summary>
        async void homeDNA_Tapped(object sender, System.EventArgs e)
        {

            // Localized texts for the confirmation dialog are looked up in the app resources.
            App.AppResources.TryGetValue("Question", out object Question);
            App.AppResources.TryGetValue("areyousure", out object areyousure);
            App.AppResources.TryGetValue("Yes", out object Yes);
            App.AppResources.TryGetValue("No", out object No);

            if (!await DisplayAlert(Question.ToString(), areyousure.ToString(), Yes.ToString(), No.ToString()))
            {
                return;
            }


            // DNA hazai csapat


            game.dna_team_id = game.home_team_id;
            game.isForfeit = 1;
            game.forfeit_homeScore = 0;
            game.forfeit_awayScore = 20;
            game.csection_index = RPConst.GAME_SECTION.GAME_END;
            // An end date already set is kept; otherwise the current time is stored as "yyyy-MM-dd
            // HH:mm".
            game.game_end_date = string.IsNullOrEmpty(game.game_end_date) ? DateTime.Now.ToString("yyyy-MM-dd HH:mm") : game.game_end_date;

            // GameEnd is shown only if the save succeeds; on failure the forfeit fields stay set
            // on the in-memory game.
            if (await GameService.saveGame(game.id))
            {
                await Navigation.PushAsync(new GameEnd(game));
            }
            else
            {
                await this.DisplayAlert("Error", "Can't save game data", "Ok");
            }

        }
        async void awayCoachSignature_Tapped(object sender, System.EventArgs e)
        {
            SignatureModal coachSelector = new SignatureModal(game, "CoachSignature", "Away");


            coachSelector.SaveClicked += Content_ChildRemoved;
            cPopupPage = new PopupModal(coachSelector);
            await PopupNavigation.Instance.PushAsync(cPopupPage, true);
        }
        async void awayPlayers_Tapped(object sender, System.EventArgs e)
        {
            PlayerSelector playerSelector = new PlayerSelector(game, false);

            game._gameStartSelectedTeamHome = false;
            cPopupPage = new PopupModal(playerSelector);

            await PopupNavigation.Instance.PushAsync(cPopupPage, true);
        }
        async void awayCoaches_Tapped(object sender, System.EventArgs e)
        {
            CoachSelector coachSelector = new CoachSelector(game, false);

            cPopupPage = new PopupModal(coachSelector);
            await PopupNavigation.Instance.PushAsync(cPopupPage, true);
        }
        /// <summary>
        /// Mirror of homeDNA_Tapped for the away team, with the forfeit score reversed to 20 to 0.
        /// </summary>
        async void awayDNA_Tapped(object sender, System.EventArgs e)
        {

            App.AppResources.TryGetValue("Question", out object Question);
            App.AppResources.TryGetValue("areyousure", out object areyousure);
            App.AppResources.TryGetValue("Yes", out object Yes);
            App.AppResources.TryGetValue("No", out object No);

            if (!await DisplayAlert(Question.ToString(), areyousure.ToString(), Yes.ToString(), No.ToString()))
            {
                return;
            }

            game.dna_team_id = game.away_team_id;
            game.isForfeit = 1;
            game.forfeit_homeScore = 20;
            game.forfeit_awayScore = 0;
            game.csection_index = RPConst.GAME_SECTION.GAME_END;
            game.game_end_date = string.IsNullOrEmpty(game.game_end_date) ? DateTime.Now.ToString("yyyy-MM-dd HH:mm") : game.game_end_date;

            if (await GameService.saveGame(game.id))
            {

                await Navigation.PushAsync(new GameEnd(game));
            }
            else
            {
                await this.DisplayAlert("Error", "Can't save game data", "Ok");
            }
        }

        /// <summary>
        /// Opens a Sheet without running validation(), using different constructor flags from
        /// ShowSheet.
        /// </summary>
        async void ShowSingleSheet(object sender, System.EventArgs e)
        {
            Sheet page = new Sheet(game, false, true);
            cPopupPage = new PopupModal(page);
            await PopupNavigation.Instance.PushAsync(cPopupPage, true);
        }

        /// <summary>
        /// Handles SaveClicked from a SignatureModal. Its property value, "Home" or "Away", selects
        /// which coach signature field receives the image path. Any other value stores nothing, but
        /// the popup is still closed.
        /// </summary>
        void Content_ChildRemoved(object sender, EventArgs e)
        {

            var view = sender as SignatureModal;
            if (view != null)
            {
                switch (view.property)
                {
                    case "Home":
                        game.homeCoachSignature = view.imagePath;
                        break;
                    case "Away":
                        game.awayCoachSignature = view.imagePath;
                        break;
                }
            }
            // Goes to this page's own subscription, so the popup closes only while the page has
            // appeared and is subscribed.
            MessagingCenter.Send<object>(this, "closeSelector");
        }
        /// <summary>
        /// Runs the checks in a fixed order and stops at the first failure, showing one alert with
        /// a localized message. It returns false without an alert when the player lists are not
        /// built yet.
        /// </summary>
        bool validation()
        {

            if (homePlayersElement == null || awayPlayersElement == null)
                return false;

            App.AppResources.TryGetValue("Attention", out object Attention);
            if (!homePlayersElement.toLotGameValidate || !awayPlayersElement.toLotGameValidate)
            {
                App.AppResources.TryGetValue("PlayerCountExceededErrorMessage", out object PlayerCountExceededErrorMessage);
                DisplayAlert(Attention.ToString(), PlayerCountExceededErrorMessage.ToString(), "Ok");
                return false;
            }
            // The match type is read from App.cGame, not from this page's game.
            RPConst.MATCH_TYPE type = App.cGame.matchType;
            // KANGO games use the starterKenguruValidate check and its alert, and all other types
            // use starterValidate.
            if (type == RPConst.MATCH_TYPE.KANGO)
            {
                if (!homePlayersElement.starterKenguruValidate || !awayPlayersElement.starterKenguruValidate)
                {
                    App.AppResources.TryGetValue("FourStarterPlayersRequiredAlert", out object erroreallert);
                    DisplayAlert(Attention.ToString(), erroreallert.ToString(), "Ok");
                    return false;
                }
            }
            else
            {
                if (!homePlayersElement.starterValidate || !awayPlayersElement.starterValidate)
                {
                    App.AppResources.TryGetValue("FiveStarterPlayersRequiredAlert", out object erroreallert);
                    DisplayAlert(Attention.ToString(), erroreallert.ToString(), "Ok");
                    return false;
                }
            }


            if (!homePlayersElement.uniqueJerseyValidate || !awayPlayersElement.uniqueJerseyValidate)
            {
                App.AppResources.TryGetValue("NotUniqueJerseyAlert", out object erroreallert);
                DisplayAlert(Attention.ToString(), erroreallert.ToString(), "Ok");
                return false;
            }
            if (!homePlayersElement.captainValidate || !awayPlayersElement.captainValidate)
            {
                App.AppResources.TryGetValue("NoCaptainAlert", out object erroreallert);
                DisplayAlert(Attention.ToString(), erroreallert.ToString(), "Ok");
                return false;
            }
            // A change notice is raised first so bound controls reflect the current state before
            // it is read.
            game.OnPropertyChanged("gameDetailsValid");
            if (!gameDetailsValid)
            {

                App.AppResources.TryGetValue("GameDescriptionAllert", out object erroreallert);
                // This alert is shown through the MainPage rather than through this page.
                Application.Current.MainPage.DisplayAlert(Attention.ToString(), erroreallert.ToString(), "Ok");

                return false;
            }
            if (!game.coachesValid)
            {
                App.AppResources.TryGetValue("CoachesMissing", out object erroreallert);
                DisplayAlert(Attention.ToString(), erroreallert.ToString(), "Ok");
                return false;
            }

            if (!game.offlineMode)
            {
                // Missing coaches signature only for regular mode
                if (string.IsNullOrEmpty(game.homeCoachSignature) || string.IsNullOrEmpty(game.awayCoachSignature))
                {
                    App.AppResources.TryGetValue("CoachSignaturesMissing", out object erroreallert);
                    DisplayAlert(Attention.ToString(), erroreallert.ToString(), "Ok");
                    return false;
                }
            }



            return true;

        }

        /// <summary>
        /// Raises change notices for both offlineMode and notOfflineMode so controls bound to
        /// either one refresh.
        /// </summary>
        async void offlineCheckedChanged(object sender, EventArgs e)
        {
            game.OnPropertyChanged("offlineMode");
            game.OnPropertyChanged("notOfflineMode");
        }

        /// <summary>
        /// Validates, then shows the sheet. The Next handler is attached after the push. It pops
        /// every popup and then calls NextPage, which validates again.
        /// </summary>
        async void ShowSheet(object sender, EventArgs e)
        {

            if (validation())
            {
                Modals.Sheet content = new Modals.Sheet(game, true, false);
                cPopupPage = new PopupModal(content);
                await Application.Current.MainPage.Navigation.PushPopupAsync(cPopupPage, true);
                content.NextClicked += async (s, ev) =>
                {
                    await PopupNavigation.Instance.PopAllAsync(true);
                    NextPage(s, ev);
                };
            }
        }
        /// <summary>
        /// On valid input, moves the game to BEFORE_START with quarterMinute 1. Coaches are
        /// generated before saving so the saved record includes them, and GameEdit is pushed only
        /// after a successful save.
        /// </summary>
        async void NextPage(System.Object sender, System.EventArgs e)
        {

            if (validation())
            {

                game.csection_index = RPConst.GAME_SECTION.BEFORE_START;
                game.quarterMinute = 1;
                GameService.generateCoaches(game);
                if (await GameService.saveGame(game.id))
                {
                    await Navigation.PushAsync(new GameEdit(game));

                }
                else
                {
                    await this.DisplayAlert("Error", "Can't save game data", "Ok");
                }
            }




        }
    }

}
