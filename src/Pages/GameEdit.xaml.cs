/*
 * Drives the live recording screen for one game. The constructor loads the game's events, sets up
 * the event list and the home and away player controllers, recalculates the score, queues a START
 * send, and polls the data sender pool's status message every two seconds. Taps confirmed through
 * popups move the game from section to section and save it, and broadcast "updateEvents", which
 * this page handles by redrawing its timeout and foul badges. The static cPopupPage remembers the
 * last popup pushed, so the Android back button closes that popup instead of leaving the page.
 */
using System;
using System.Linq;
using ZenneBex.Classes;
using ZenneBex.Elements;
using ZenneBex.Services;
using ZenneBex.Views;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenneBex.Pages {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GameEdit : ContentPage {

        /// <summary>
        /// The game being recorded; it is the binding context for the XAML and the object every
        /// handler below reads and changes.
        /// </summary>
        public RPGame game;
        /// <summary>
        /// Static, so it is shared by every instance of this page; it holds the popup that the back
        /// button should close.
        /// </summary>
        public static PopupPage cPopupPage;

        public GameEdit() {
            InitializeComponent();
        }

        /// <summary>
        /// The game is assigned before InitializeComponent and init because init and the
        /// controllers read it at once; the navigation bar is hidden so that leaving the page goes
        /// through ExitGame, which saves the game.
        /// </summary>
        public GameEdit(RPGame _game) {
            game = _game;
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            init();

            liveCB.OutlineColor = Color.Black;
        }


        async void ViewAppearing(object sender, EventArgs e) {
            // Subscribed on each appearing, as ViewDisappear drops both subscriptions.
            MessagingCenter.Subscribe<object>(this, "updateEvents", (se) => {
                Update();
            });
            // Closes every open popup when another view sends "closeSelector"; the Any check skips
            // PopAllAsync when the popup stack is empty.
            MessagingCenter.Subscribe<object>(this, "closeSelector", async (se) => {

                if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Any()) {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync(true);
                }

            });

            this.BindingContext = game;

            // When the section index is 0, the start confirmation appears as soon as the page
            // shows, so recording cannot begin without it.
            if ((int) game.csection_index == 0) {
                startFinish_Tapped(this, null);
            }  
        }

        //megallt a jatek logout
        public async void ExitGame(object sender, EventArgs e) {
            // Asks for confirmation with a BPopup; nothing is saved or closed until ExitBp_resp
            // receives the answer.
            BPopup bp = new BPopup();
            App.AppResources.TryGetValue("ExitGameQuestion", out var question);
            App.AppResources.TryGetValue("OK", out var ok);
            bp.show(sender as VisualElement, question.ToString(), ok.ToString());
            bp.resp += ExitBp_resp;
        }

        private async void ExitBp_resp(bool ret, EventArgs e) {
            if (ret) {
                // The game is saved before popping to the root page, so the page is left only
                // after the save has finished.
                await GameService.saveGame(game.id);
                await Navigation.PopToRootAsync(true);
            }
        }

        //init
        public async void init() {
            // When no participant is marked as coach, coaches are generated before the controllers
            // are set up, so the player lists include them.
            if (game.players.Count(a => a.isCoach) == 0) {
                GameService.generateCoaches(game);
            }

            // The order matters: events are loaded first because the controllers, recalcGameScore,
            // setLastMinute and Update all read the game's event lists.
            EventService.loadGame(game);
            this.BindingContext = game;

            eventController.init(game);
            homePlayerController.init(game, true);
            awayPlayerController.init(game, false);
            setPeriodName();
            EventService.recalcGameScore();
            setLastMinute();
            Update();

            // Queues a START notice for this game in the shared sender pool under the key count +
            // 1, so with 3 entries the new key is 4; the dictionary is locked while it is read and
            // added to because the pool is shared application-wide.
            lock (App.dataSenderPool.needToSends) App.dataSenderPool.needToSends.Add(App.dataSenderPool.needToSends.Count + 1, new NeedToSend(game,  API_ENDRPINT.START));
          
            // The timer repeats every two seconds while the page is in the navigation stack,
            // copying the sender pool's last message into the status label on the main thread;
            // once the page has been removed it stops.
            Device.StartTimer(TimeSpan.FromSeconds(2), () => {
                Device.BeginInvokeOnMainThread(() => {
                    statusMsg.Text = App.dataSenderPool.returnMessage;
                });
                return Parent != null;
            });
        }

        /// <summary>
        /// Sets the current minute from the last event of the current section, so returning to a
        /// period resumes where recording stopped; a section with no events starts at minute 1.
        /// </summary>
        public async void setLastMinute() {
            RPEvent e = game.cSectionEvents.LastOrDefault();
            if (e != null) {
                game.quarterMinute = e.minute;
            } else {
                game.quarterMinute = 1;
            }
        }

        //Lampacskak ujra rajzolasa
        public async void Update() {
            // Timeout badges show the team's total allowance, and the filled ones count the
            // timeouts taken in the current section.
            homeTimeouts.badgeCount = game.homeTimeouts;
            homeTimeouts.filledBadges = game.homeTimeoutInSectionCount;
            homeTimeouts.reload();

            // Foul badges count only events whose participant is a player, so fouls recorded
            // against coaches or others are left out. Below section index 10 only the current
            // section's fouls count; from 10 up, fouls from every section numbered 10 or higher
            // are added together.
            homeFouls.badgeCount = App.teamMAxFault;
            if ((int) game.csection_index < 10) {
                homeFouls.filledBadges = game.cSectionEvents.Count(a => a.isHome && a.player != null && a.player.isPlayer && a.type_id == RPConst.TYPES.FAULT); ;
            } else {
                homeFouls.filledBadges = game.events.Count(a => a.isHome && a.player != null && a.player.isPlayer && a.type_id == RPConst.TYPES.FAULT && (int) a.section_index >= 10);
            }
            // The badges turn red once the count reaches App.teamMAxFault; with a limit of 5, a
            // fifth foul makes them red.
            homeFouls.isRed = homeFouls.filledBadges >= App.teamMAxFault;
            homeFouls.reload();

            awayTimeouts.badgeCount = game.awayTimeouts;
            awayTimeouts.filledBadges = game.awayTimeoutInSectionCount;
            awayTimeouts.reload();

            awayFouls.badgeCount = App.teamMAxFault;
            if ((int) game.csection_index < 10) {
                awayFouls.filledBadges = game.cSectionEvents.Count(a => !a.isHome && a.player != null && a.player.isPlayer && a.type_id == RPConst.TYPES.FAULT); ;
            } else {
                awayFouls.filledBadges = game.events.Count(a => !a.isHome && a.player != null && a.player.isPlayer && a.type_id == RPConst.TYPES.FAULT && (int) a.section_index >= 10);
            }
            awayFouls.isRed = awayFouls.filledBadges >= App.teamMAxFault;
            awayFouls.reload();

            //grid sor túlnyomási hiba miat ha csak játékosok több mint 10 akkor 10-re csökkenti
            int rowHeight = (game.homePlayersInGame.Count > game.awayPlayersInGame.Count ? game.homePlayersInGame.Where(a => a.isPlayer).ToList().Count : game.awayPlayersInGame.Where(a => a.isPlayer).ToList().Count);

            if (rowHeight > 10)
                rowHeight = 10;

            playersRow.Height = rowHeight * 50; //greed miatt hardcode, itt amugy lehet a gridnak figyelmezni mert nem illett

            //shake
            UpdateChildrenLayout();
        }

        //validate
        public bool validation() {
            return true;
        }

        //modalot feljon a tábla 1-es ponthoz
        async void ShowSheet(object sender, EventArgs e) {
            // The sheet popup is stored in cPopupPage so the back button can close it.
            Modals.Sheet content = new Modals.Sheet(game, false, true);
            cPopupPage = new Modals.PopupModal(content);
            await Application.Current.MainPage.Navigation.PushPopupAsync(cPopupPage, true);
        }

        //android vissza gomb
        protected override bool OnBackButtonPressed() {
            // Popups opened elsewhere are not stored in cPopupPage, and a stored one may have been
            // closed by other means, so the top of the popup stack is used instead.
            if (cPopupPage == null || !Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Contains(cPopupPage)) {
                cPopupPage = Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.LastOrDefault();
            }

            // A popup is removed only when it is still on the popup stack; the reference is then
            // cleared so it is not removed a second time.
            if ((cPopupPage != null) && (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0) &&
                (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Contains(cPopupPage))) {
                if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Contains(cPopupPage)) {
                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(cPopupPage, true);

                }
                cPopupPage = null;
            }
            // Returning true always consumes the back press, so the hardware back button never
            // leaves this page; only a popup may be closed.
            return true;
        }

        //choose home team posession during game
        async void homePossessionClicked(object sender, System.EventArgs e) {
            // possessionTeam uses 1 for home and 2 for away; both title color notifications are
            // raised so the bindings repaint both team titles.
            this.game.possessionTeam = 1;
            this.game.OnPropertyChanged("homeTitleColor");
            this.game.OnPropertyChanged("awayTitleColor");
        }

        // choose away team posession during game
        async void awayPossessionClicked(object sender, System.EventArgs e) {
            this.game.possessionTeam = 2;
            this.game.OnPropertyChanged("homeTitleColor");
            this.game.OnPropertyChanged("awayTitleColor");
        }

        // 1 periodus visszalépe
        async void PeriodBack_Tapped(object sender, EventArgs e) {
            // Stepping back is offered only above index 1. The question depends on the parity of
            // the target index: an odd target reopens a period, so the start question is shown,
            // and an even target ends one.
            if ((int) game.csection_index > 1) {
                BPopup bp = new BPopup();
                if ((((int) game.csection_index - 1) % 2) == 1) {
                    App.AppResources.TryGetValue("StartQuarterQuestion", out var question);
                    bp.show(sender as VisualElement, question.ToString(), App.AppResources["OK"].ToString());
                } else {
                    App.AppResources.TryGetValue("EndQuarterQuestion", out var question);
                    bp.show(sender as VisualElement, question.ToString(), App.AppResources["OK"].ToString());
                }

                bp.resp += (bool s, EventArgs ez) => {
                    if (!s) { return; }

                    // For NORMAL, U20 and U14 matches, stepping back to index 7 goes to
                    // GAME_SECTION.AFTER_SECOUND instead. This mirrors the forward step from 5,
                    // which goes to THIRD instead of 6.
                    if (((int) game.csection_index - 1) == 7 &&
                        (game.matchType == RPConst.MATCH_TYPE.NORMAL || game.matchType == RPConst.MATCH_TYPE.U20 || game.matchType == RPConst.MATCH_TYPE.U14)) {
                        game.csection_index = RPConst.GAME_SECTION.AFTER_SECOUND;
                    } else {
                        game.csection_index--;
                    }

                    // The minute is reset from the new section's events, and the label is changed
                    // before "updateEvents" is sent, which makes this page redraw its badges
                    // through its subscription.
                    setLastMinute();
                    setPeriodName();
                    MessagingCenter.Send<object>(this, "updateEvents");
                    GameService.saveGame(game.id);
                };
            }
        }

        //start-finish Tab
        async void startFinish_Tapped(System.Object sender, System.EventArgs e) {
            BPopup bp = new BPopup();
            // An even current index means no period is running, so the start question is shown,
            // and an odd index means a period is running, so the finish question is shown.
            if (((int) game.csection_index + 1) % 2 == 1) {
                App.AppResources.TryGetValue("StartQuarterQuestion", out var question);
                bp.show(sender as VisualElement, question.ToString(), App.AppResources["OK"].ToString());
            } else {
                App.AppResources.TryGetValue("EndQuarterQuestion", out var question);
                bp.show(sender as VisualElement, question.ToString(), App.AppResources["OK"].ToString());
            }

            bp.resp += (bool s, EventArgs ez) => {
                if (!s) { return; }

                // For NORMAL, U20 and U14 matches, the step that would reach index 6 goes to
                // GAME_SECTION.THIRD. From BEFORE_START the index jumps by 2, and every other case
                // moves one section forward.
                if (((int) game.csection_index + 1) == 6 &&
                    (game.matchType == RPConst.MATCH_TYPE.NORMAL || game.matchType == RPConst.MATCH_TYPE.U20 || game.matchType == RPConst.MATCH_TYPE.U14)) {
                    game.csection_index = RPConst.GAME_SECTION.THIRD;
                } else if (game.csection_index == RPConst.GAME_SECTION.BEFORE_START) {
                    game.csection_index += 2;
                } else {
                    game.csection_index++;
                }
                // The minute is reset from the new section's events before Update, so the badges
                // count the section just entered; the game is then saved.
                setLastMinute();
                Update();
                setPeriodName();
                MessagingCenter.Send<object>(this, "updateEvents");
                GameService.saveGame(game.id);
            };
        }

        //Beallitja a startfinish csempe szovegeit
        public void setPeriodName() {
            // BEFORE_START is tested first and shows "Next"; otherwise an even index shows "Start"
            // and an odd index shows "Finish". A missing resource leaves the label empty.
            if (game.csection_index == RPConst.GAME_SECTION.BEFORE_START) {
                App.AppResources.TryGetValue("Next", out var next);
                startFinish_label.Text = next?.ToString() ?? "";
            } else if (((int) game.csection_index) % 2 == 0) {
                App.AppResources.TryGetValue("Start", out var start);
                startFinish_label.Text = start?.ToString() ?? "";
            } else {
                App.AppResources.TryGetValue("Finish", out var finish);
                startFinish_label.Text = finish?.ToString() ?? "";
            }
        }

        async void close_Tapped(System.Object sender, System.EventArgs e) {
            Modals.CloseResult content = new Modals.CloseResult(game);
            cPopupPage = new Modals.PopupModal(content);
            // The closing popup reports its choice through CloseResultSelected, with the choice
            // passed as the sender.
            content.CloseResultSelected += new EventHandler(CloseResult_Disappearing);
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(cPopupPage, true);
        }

        //close result disappear
        private  async void CloseResult_Disappearing(object sender, EventArgs e) {
            // A false sender means the dialog was dismissed and nothing changes.
            if (sender is bool && (bool) sender == false) {
                return;
            }

            if (sender is string result && !string.IsNullOrEmpty(result)) {

                // Each known result sets isForfeit to 1 and sets both forfeit scores. The two 0-0
                // variants with a winner also set forfeit_wteam_is_home, 1 for home and -1 for
                // away. A string that matches no case leaves the forfeit fields unchanged but
                // still saves and goes on.
                switch (result) {
                    case "0-0":
                        this.game.isForfeit = 1;
                        this.game.forfeit_homeScore = 0;
                        this.game.forfeit_awayScore = 0;
                        break;
                    case "0-0 győztes a hazai csapat":
                        this.game.isForfeit = 1;
                        this.game.forfeit_homeScore = 0;
                        this.game.forfeit_awayScore = 0;
                        this.game.forfeit_wteam_is_home = 1;
                        break;
                    case "0-0 győztes a vendég csapat":
                        this.game.isForfeit = 1;
                        this.game.forfeit_homeScore = 0;
                        this.game.forfeit_awayScore = 0;
                        this.game.forfeit_wteam_is_home = -1;
                        break;
                    case "2-0":
                        this.game.isForfeit = 1;
                        this.game.forfeit_homeScore = 2;
                        this.game.forfeit_awayScore = 0;
                        break;
                    case "0-2":
                        this.game.isForfeit = 1;
                        this.game.forfeit_homeScore = 0;
                        this.game.forfeit_awayScore = 2;
                        break;
                    case "20-0":
                        this.game.isForfeit = 1;
                        this.game.forfeit_homeScore = 20;
                        this.game.forfeit_awayScore = 0;
                        break;
                    case "0-20":
                        this.game.isForfeit = 1;
                        this.game.forfeit_homeScore = 0;
                        this.game.forfeit_awayScore = 20;
                        break;
                }
                
                // The outcome of this save is kept, and later decides whether the game end page
                // opens or an error alert is shown.
                var ret = await GameService.saveGame(game.id);

                Modals.AppearInGameSelector b = new Modals.AppearInGameSelector(game);
                cPopupPage = new Modals.PopupModal(b);
                await Application.Current.MainPage.Navigation.PushPopupAsync(cPopupPage, true);
                b.NextClicked += async (object s, EventArgs ev) => {
                    // When Next is pressed, the game is marked GAME_END. An end date that is
                    // already set is kept; otherwise the current time is stored as, for example,
                    // "2024-05-01 19:45".
                    game.csection_index = RPConst.GAME_SECTION.GAME_END;
                    game.game_end_date = String.IsNullOrEmpty(game.game_end_date) ? DateTime.Now.ToString("yyyy-MM-dd HH:mm") : game.game_end_date;
                    await GameService.saveGame(game.id);
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync(true);
                    if (ret) {
                        await this.Navigation.PushAsync(new GameEnd(game));
                    } else {
                        await this.DisplayAlert("Error", "Can't save game data", "Ok");
                    }
                };
            }
        }

        //pereckben kiinduloot avagy visszalepet
        async void MinuteBack_Tapped(System.Object sender, System.EventArgs e) {
            // The minute can be stepped back down to 0, one below the default of 1 that
            // setLastMinute uses for an empty section.
            if (game.quarterMinute > 0) {
                game.quarterMinute--;
                Update();
            }
        }

        async void MinuteNext_Tapped(System.Object sender, System.EventArgs e) {
            // Stepping forward stops at App.quarterMinute, the length of a period.
            if (game.quarterMinute < App.quarterMinute) {
                game.quarterMinute++;
                Update();
            }
        }

        //unsubscribe
        private async void ViewDisappear(object sender, EventArgs e) {
            // Both subscriptions made on appearing are dropped here so a hidden page no longer
            // handles the messages; the next appearing makes them again.
            MessagingCenter.Unsubscribe<object>(this, "updateEvents");
            MessagingCenter.Unsubscribe<object>(this, "closeSelector");

        }
    }
}
