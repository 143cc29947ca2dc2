/*
 * Shows one team's players of a game in a list and turns taps on each row's labels into game
 * events: points, misses, fouls, timeouts, HCC, going on the field and fights. Each tap handler
 * reads the RPPlayer from the tapped label's BindingContext and may ask a confirmation question.
 * On a yes it records the event through EventService and broadcasts "updateEvents". While the view
 * is shown, this control receives that message too and rebuilds its list through updatePlayer and
 * init, so init must have run with a game before any handler is used. Fouls go through the static
 * showFaultSelector, which can either add the picked event or rewrite an existing event in place.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Threading.Tasks;
using ZenneBex.Classes;
using ZenneBex.Misc;
using ZenneBex.Services;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenneBex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlayerController : Grid
    {
        private Rg.Plugins.Popup.Pages.PopupPage cPopupPage;
        /// <summary>
        /// Copy of the team's in-game player list, bound to PlayerList. init replaces it with a new
        /// instance on every run, so any reference to an older collection stops reflecting the
        /// list.
        /// </summary>
        ObservableCollection<RPPlayer> players = new ObservableCollection<RPPlayer>();
        /// <summary>
        /// Shared by the handlers: Foul_Tapped reads its team fault counts and period, and
        /// JerseySelected saves and queues it. It is null until init runs.
        /// </summary>
        public RPGame game {get; set;}

        /// <summary>
        /// Chooses between homePlayersInGame and awayPlayersInGame in init, and is reused by every
        /// reload.
        /// </summary>
        public bool isHome { get; set; }
        /// <summary>
        /// Player whose jersey label was tapped last. JerseyTapped sets it and JerseySelected reads
        /// it when the picker answers, so a second jersey tap before that answer changes which
        /// player gets the jersey.
        /// </summary>
        public RPPlayer jerseySelectedPlayer;
        /// <summary>
        /// Leaves game null, so init must be called before any tap handler runs; Foul_Tapped
        /// dereferences game.
        /// </summary>
        public  PlayerController()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds the view and fills the list straight away from the given game and side.
        /// </summary>
        public PlayerController(RPGame _game, bool _isHome)
        {
            InitializeComponent();
            init(_game, _isHome);
        }

       
        /// <summary>
        /// Subscribes to "updateEvents" from any sender typed as object. That includes this
        /// control's own handlers and showFaultSelector, so every recorded event reloads the list.
        /// It is paired with the unsubscribe in ViewDisappear.
        /// </summary>
        async void ViewAppearing(object sender, EventArgs e)
        {
            MessagingCenter.Subscribe<object>(this, "updateEvents", (se) => {
                updatePlayer();
            });
        }
        /// <summary>
        /// Runs on construction and on every updatePlayer. Each run builds a new collection from
        /// the game's current player list, so the view shows whatever the game holds at that
        /// moment.
        /// </summary>
        public async void init(RPGame _game, bool _isHome)
        {
            game = _game;
            isHome = _isHome;

            // Items handed to the constructor raise no CollectionChanged, so OnCollectionChanged
            // attaches its handler only to players added to this collection afterwards.
            players = new ObservableCollection<RPPlayer>(isHome ? game.homePlayersInGame : game.awayPlayersInGame);
            players.CollectionChanged += OnCollectionChanged;

            // Reassigning ItemsSource swaps the whole list at once; the previous collection keeps
            // its CollectionChanged handler.
            PlayerList.ItemsSource = players;

        }
        /// <summary>
        /// Keeps item PropertyChanged subscriptions in step with the collection, attaching for
        /// added items and detaching for removed ones. A Reset from Clear carries no OldItems, so
        /// clearing leaves the handlers attached.
        /// </summary>
        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (RPPlayer item in e.NewItems)
                {
                    item.PropertyChanged += OnItemPropertyChanged;
                }
            }

            if (e.OldItems != null)
            {
                foreach (RPPlayer item in e.OldItems)
                {
                    item.PropertyChanged -= OnItemPropertyChanged;
                }
            }
        }

        /// <summary>
        /// Clears the selection as soon as it happens, so rows never stay selected; all actions
        /// come from the label taps instead.
        /// </summary>
        private void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            PlayerList.SelectedItem = null;
        }

        void OnItemPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Only a Label sender is handled. Its BindingContext is the row's player, or null if it is
        /// not an RPPlayer, in which case JerseySelected later changes nothing.
        /// </summary>
        public void JerseyTapped(object sender, EventArgs e)
        {
            if (sender != null && sender is Label)
            {
                Label v = sender as Label;
                jerseySelectedPlayer = v.BindingContext as RPPlayer;

                JerseyBPopup bp = new JerseyBPopup();
                // The answer handler is attached after show, and the picked jersey arrives later
                // through resp as a string.
                bp.show(sender as VisualElement);
                bp.resp += JerseySelected;
            }
        }
        /// <summary>
        /// Applies a picked jersey to the remembered player and then persists it. A null or empty
        /// answer, or no remembered player, changes nothing and sends nothing.
        /// </summary>
        private async void JerseySelected(string ret, EventArgs e)
        {

            if (!string.IsNullOrEmpty(ret) && jerseySelectedPlayer !=null)
            {
                // Writes the backing field directly and then raises a change notification named
                // "selectedPlayer" by hand.
                jerseySelectedPlayer._jersey = ret;
                jerseySelectedPlayer.OnPropertyChanged("selectedPlayer");

               
                // Update-or-add into the app-wide map keyed by player id, so a second pick for the
                // same id replaces the first rather than throwing on a duplicate key.
                if (App.knowedJersey.ContainsKey(jerseySelectedPlayer.id))
                {
                    App.knowedJersey[jerseySelectedPlayer.id] = ret;
                }
                else
                {
                    App.knowedJersey.Add(jerseySelectedPlayer.id, ret);
                }

                // Both saves are awaited, in this order, before the game is queued for sending.
                await JersayService.saveKnowedJersay();
                await GameService.saveGame(game.id);
                // Queues the game under API_ENDRPINT.START with a key one past the current count;
                // with three queued entries, the new key is 4. The count is read and the Add runs
                // under one lock on needToSends.
                lock (App.dataSenderPool.needToSends) App.dataSenderPool.needToSends.Add(App.dataSenderPool.needToSends.Count + 1, new NeedToSend(game, API_ENDRPINT.START));

                // This also triggers this control's own reload through the subscription made in
                // ViewAppearing.
                MessagingCenter.Send<object>(this, "updateEvents");
            }
        }

        /// <summary>
        /// Confirmation ladder shared by the scoring handlers. A player with D, GD or hasFight set
        /// gets the disqualify question, an isOverpower player gets showMaxFaultQuestion, and
        /// anyone else gets a popup anchored to the tapped label. Only a yes records the score. The
        /// checks run in that order, so a player with both D and isOverpower set sees only the
        /// disqualify question.
        /// </summary>
        async void ThreePt_Tapped(object sender, EventArgs e)
        {
            Label v = sender as Label;
            if (v == null)
            {
                return;
            }

            // A sender that is not a Label, or a label whose BindingContext is not an RPPlayer,
            // ends the handler without any prompt.
            RPPlayer player = v.BindingContext as RPPlayer;
            if (player == null)
            {
                return;
            }

            if (player.D || player.GD || player.hasFight)
            {
                bool sure = await Extras.showDisqualifyQuestion();
                if (sure)
                {
                    addThreePoint(player);
                }
            }
            else if (player.isOverpower)
            {
                bool sure = await showMaxFaultQuestion();
                if (sure)
                {
                    addThreePoint(player);
                }
            }
            else
            {
                BPopup bp = new BPopup();
                object question;
                // If a resource key is missing, TryGetValue leaves null and the ToString call
                // below throws.
                App.AppResources.TryGetValue("ScoreQuestion", out question);
                object OK;
                App.AppResources.TryGetValue("OK", out OK);
                bp.show(sender as VisualElement, question.ToString(), OK.ToString());
                // Runs when the popup answers. false means declined and nothing is recorded.
                bp.resp += (s, ez) =>
                {
                    if (s == false)
                        return;
                    addThreePoint(player);
                };
            }
        }

        /// <summary>
        /// A score is one SCORE event with subtype THREE_SCORE and value 3. The broadcast then
        /// reloads the list and lets other subscribers refresh.
        /// </summary>
        private void addThreePoint(RPPlayer player)
        {
            EventService.addEvent(player, RPConst.TYPES.SCORE, RPConst.SUBTYPES.THREE_SCORE, value: 3);
            MessagingCenter.Send<object>(this, "updateEvents");
        }

        /// <summary>
        /// Same ladder as ThreePt_Tapped; only the add method at the end differs.
        /// </summary>
        async void TwoPt_Tapped(object sender, EventArgs e)
        {

            Label v = sender as Label;
            if (v == null)
            {
                return;
            }

            RPPlayer player = v.BindingContext as RPPlayer;
            if (player == null)
            {
                return;
            }

            if (player.D || player.GD || player.hasFight)
            {
                bool sure = await Extras.showDisqualifyQuestion();
                if (sure)
                {
                    addTwoPoint(player);
                }
            }
            else if (player.isOverpower)
            {
                bool sure = await showMaxFaultQuestion();
                if (sure)
                {
                    addTwoPoint(player);
                }
            }
            else
            {
                BPopup bp = new BPopup();
                object question;
                App.AppResources.TryGetValue("ScoreQuestion", out question);
                object OK;
                App.AppResources.TryGetValue("OK", out OK);
                bp.show(sender as VisualElement, question.ToString(), OK.ToString());
                bp.resp += (s, ez) =>
                {
                    if (s == false)
                        return;
                    addTwoPoint(player);
                };
            }

        }

        private void addTwoPoint(RPPlayer player)
        {
            // Recorded with subtype TWO_SCORE and value 2.
            EventService.addEvent(player, RPConst.TYPES.SCORE, RPConst.SUBTYPES.TWO_SCORE, value: 2);
            MessagingCenter.Send<object>(this, "updateEvents");
        }

        /// <summary>
        /// Same ladder as ThreePt_Tapped, ending in addOnePoint.
        /// </summary>
        async void OnePt_Tapped(object sender, EventArgs e)
        {

            Label v = sender as Label;
            if (v == null)
            {
                return;
            }

            RPPlayer player = v.BindingContext as RPPlayer;
            if (player == null)
            {
                return;
            }

            if (player.D || player.GD || player.hasFight)
            {
                bool sure = await Extras.showDisqualifyQuestion();
                if (sure)
                {
                    addOnePoint(player);
                }
            }
            else if (player.isOverpower)
            {
                bool sure = await showMaxFaultQuestion();
                if (sure)
                {
                    addOnePoint(player);
                }
            }
            else
            {
                BPopup bp = new BPopup();
                object question;
                App.AppResources.TryGetValue("ScoreQuestion", out question);
                object OK;
                App.AppResources.TryGetValue("OK", out OK);
                bp.show(sender as VisualElement, question.ToString(), OK.ToString());
                bp.resp += (s, ez) =>
                {
                    if (s == false)
                        return;
                    addOnePoint(player);
                };
            }
        }

        private void addOnePoint(RPPlayer player)
        {
            // Recorded with subtype ONE_SCORE and value 1.
            EventService.addEvent(player, RPConst.TYPES.SCORE, RPConst.SUBTYPES.ONE_SCORE, value: 1);
            MessagingCenter.Send<object>(this, "updateEvents");
        }

        /// <summary>
        /// Missed attempt. It runs through the same checks as the scoring handlers and ends in
        /// addOnePointMiss.
        /// </summary>
        async void OneMissPt_Tapped(object sender, EventArgs e)
        {

            Label v = sender as Label;
            if (v == null)
            {
                return;
            }

            RPPlayer player = v.BindingContext as RPPlayer;
            if (player == null)
            {
                return;
            }

            if (player.D || player.GD || player.hasFight)
            {
                bool sure = await Extras.showDisqualifyQuestion();
                if (sure)
                {
                    addOnePointMiss(player);
                }
            }
            else if (player.isOverpower)
            {
                bool sure = await showMaxFaultQuestion();
                if (sure)
                {
                    addOnePointMiss(player);
                }
            }
            else
            {

                BPopup bp = new BPopup();
                object question;
                App.AppResources.TryGetValue("ScoreQuestion", out question);
                object OK;
                App.AppResources.TryGetValue("OK", out OK);
                bp.show(sender as VisualElement, question.ToString(), OK.ToString());
                bp.resp += (s, ez) =>
                {
                    if (s == false)
                        return;
                    addOnePointMiss(player);
                };
            }
        }

        private void addOnePointMiss(RPPlayer player)
        {
            // Recorded as a SCORE event with subtype ONEPLUS_SCORE. Here 0 is passed positionally,
            // instead of by the value: name that the other add methods use.
            EventService.addEvent(player, RPConst.TYPES.SCORE, RPConst.SUBTYPES.ONEPLUS_SCORE, 0);
            MessagingCenter.Send<object>(this, "updateEvents");
        }

        /// <summary>
        /// Opens the foul picker after checks that differ from scoring. The disqualify question
        /// comes first; then, outside KANGO matches, the team-foul warning; then the overpower
        /// question. A player who passes all three gets the picker directly.
        /// </summary>
        async void Foul_Tapped(object sender, EventArgs e)
        {

            Label v = sender as Label;
            if (v == null)
            {
                return;
            }

            RPPlayer player = v.BindingContext as RPPlayer;
            if (player == null)
            {
                return;
            }

            // Because the disqualify check comes first, such a player never reaches the team-foul
            // warning below.
            if (player.D || player.GD || player.hasFight)
            {
                bool sure = await Extras.showDisqualifyQuestion();
                if (sure)
                {
                    showFaultSelector(sender, player);
                }
            }
            else
            {
                // Warns once the tapped player's team has 4 or more section fouls and the current
                // period has no warning flag yet. For example, a home count of 4 with
                // cperiodHasHomeFaultWarning false asks the question, while a count of 3 falls
                // through to the isOverpower check.
                if (game.matchType != RPConst.MATCH_TYPE.KANGO && 
                    (player.isHome && game.homeSectionTeamFaultCount >= 4 && !game.cperiodHasHomeFaultWarning ||
                    !player.isHome && game.awaySectionTeamFaultCount >= 4 && !game.cperiodHasAwayFaultWarning))
                {
                    bool sure = await Extras.showMaxFoulQuestion();
                    if (sure)
                        showFaultSelector(sender, player);
                    // showFaultSelector is not awaited, so this runs right after the picker opens.
                    // The current period is added to the team's warning list whether or not the
                    // question was confirmed.
                    if (player.isHome) {
                        game.homePeriodFaultWarnings.Add(game.cperiod);
                    } else if (!player.isHome) {
                        game.awayPeriodFaultWarnings.Add(game.cperiod);
                    }

                }
                else if (player.isOverpower)
                {
                    bool sure = await showMaxFaultQuestion();
                    if (sure)
                    {
                        showFaultSelector(sender, player);
                    }
                }
                else
                {
                    showFaultSelector(sender, player);
                }
            }
        }

        /// <summary>
        /// No disqualify or overpower checks here. It asks with the "ScoreQuestion" text and, on
        /// yes, records a TIMEOUT event for the player.
        /// </summary>
        async void Timeout_Tapped(object sender, EventArgs e)
        {


            Label v = sender as Label;
            if (v == null)
            {
                return;
            }

            RPPlayer player = v.BindingContext as RPPlayer;
            if (player == null)
            {
                return;
            }

            BPopup bp = new BPopup();
            object question;
            App.AppResources.TryGetValue("ScoreQuestion", out question);
            object OK;
            App.AppResources.TryGetValue("OK", out OK);
            bp.show(sender as VisualElement, question.ToString(), OK.ToString());
            bp.resp += (s, ez) =>
            {
                if (s == false)
                    return;

                EventService.addEvent(player, RPConst.TYPES.TIMEOUT);
                MessagingCenter.Send<object>(this, "updateEvents");
            };
        }

        /// <summary>
        /// Same flow as Timeout_Tapped, but it records an HCC event.
        /// </summary>
        async void HCC_Tapped(object sender, EventArgs e)
        {


            Label v = sender as Label;
            if (v == null)
            {
                return;
            }

            RPPlayer player = v.BindingContext as RPPlayer;
            if (player == null)
            {
                return;
            }

            BPopup bp = new BPopup();
            object question;
            App.AppResources.TryGetValue("ScoreQuestion", out question);
            object OK;
            App.AppResources.TryGetValue("OK", out OK);
            bp.show(sender as VisualElement, question.ToString(), OK.ToString());
            bp.resp += (s, ez) =>
            {
                if (s == false)
                    return;

                EventService.addEvent(player, RPConst.TYPES.HCC);
                MessagingCenter.Send<object>(this, "updateEvents");
            };
        }

        /// <summary>
        /// Adds a fourth case to the ladder. A player with playerExistLastPeriod set gets the
        /// generic showSureQuestion, and only the remaining players see the "OnFieldQuestion"
        /// popup.
        /// </summary>
        async void GoOnField_Tapped(object sender, EventArgs e)
        {


            Label v = sender as Label;
            if (v == null)
            {
                return;
            }

            RPPlayer player = v.BindingContext as RPPlayer;
            if (player == null)
            {
                return;
            }
            if (player.D || player.GD || player.hasFight)
            {
                bool sure = await Extras.showDisqualifyQuestion();
                if (sure)
                {
                    goOnField(player);
                }
            }
            else if (player.isOverpower)
            {
                bool sure = await showMaxFaultQuestion();
                if (sure)
                {
                    goOnField(player);
                }
            }
            else if(player.playerExistLastPeriod)
            {
                
                bool sure = await Extras.showSureQuestion();
                if (sure)
                {
                    goOnField(player);
                }            
            }
            else { 
            BPopup bp = new BPopup();
            object question;
            App.AppResources.TryGetValue("OnFieldQuestion", out question);
            object OK;
            App.AppResources.TryGetValue("OK", out OK);
            bp.show(sender as VisualElement, question.ToString(), OK.ToString());
            bp.resp += (s, ez) =>
            {
                if (s == false)
                    return;

                goOnField(player);
            };
            }
        }

        private void goOnField(RPPlayer player)
        {
            // Recorded as a FIELD event with no subtype or value, followed by the usual reload
            // broadcast.
            EventService.addEvent(player, RPConst.TYPES.FIELD);
            MessagingCenter.Send<object>(this, "updateEvents");
        }

        /// <summary>
        /// Not async, since nothing is awaited; only the "areyousure" popup guards the FIGHT event.
        /// There are no D, GD or overpower checks, so a fight can be recorded for any player.
        /// </summary>
        void Fighting_Tapped(object sender, EventArgs e)
        {

            Label v = sender as Label;
            if (v == null)
            {
                return;
            }

            RPPlayer player = v.BindingContext as RPPlayer;
            if (player == null)
            {
                return;
            }

            BPopup bp = new BPopup();
            object question;
            App.AppResources.TryGetValue("areyousure", out question);
            object OK;
            App.AppResources.TryGetValue("OK", out OK);
            bp.show(sender as VisualElement, question.ToString(), OK.ToString());
            bp.resp += (s, ez) =>
            {
                if (s == false)
                    return;

                EventService.addEvent(player, RPConst.TYPES.FIGHT);
                MessagingCenter.Send<object>(this, "updateEvents");
            };
        }

        /// <summary>
        /// Reloads from the current game and side. It is driven by the "updateEvents" subscription.
        /// </summary>
        public  void updatePlayer()
        {
            init(game, isHome);
        }



        /// <summary>
        /// Removes the subscription made in ViewAppearing, so events recorded elsewhere no longer
        /// rebuild this list while it is hidden.
        /// </summary>
        async void ViewDisappear(object sender, EventArgs e)
        {
            MessagingCenter.Unsubscribe<object>(this, "updateEvents");
        }



     

        /// <summary>
        /// Opens the foul picker for a player or a coach. With withAddEvent true it adds the picked
        /// event; with withAddEvent false it copies type, subtype, value and subValue onto
        /// modEvent. If modEvent is null in that mode, nothing changes but "updateEvents" is still
        /// sent. isPlayer and isCoachType are checked separately, so a person with both set gets
        /// both pickers. It uses no instance state, so it can be called without a PlayerController.
        /// </summary>
        public static async void showFaultSelector(object sr, RPPlayer player, bool withAddEvent = true, RPEvent modEvent = null)
        {
            // sr is cast once and then reused both as the popup anchor and as the sender of the
            // messages below.
            VisualElement sender = sr as VisualElement;
            if (player.isPlayer)
            {
                FaultSelector bp = new FaultSelector();
                bp.show(sender, player);
                bp.resp += async (s, ez) =>
                {
                    // null means the picker closed without a choice, so nothing is recorded or
                    // broadcast.
                    if (s == null)
                        return;


                    // A double fault needs a second pick. The first popup is popped and a second
                    // picker opens preset to DOUBLE_FAULT. Only the second pick's subValue is
                    // merged into a clone of the first pick, so type, subtype and value come from
                    // the first pick.
                    if (s.subType_id == RPConst.SUBTYPES.DOUBLE_FAULT)
                    {

                        FaultSelector bp2 = new FaultSelector();
                        await bp.cpopup.PopAsync();
                        MessagingCenter.Send<object>(sender, "closeSelector");

                        bp2.show(sender, player, RPConst.SUBTYPES.DOUBLE_FAULT);
                        bp2.resp += (s2, ez2) =>
                        {
                            if (s2 == null)
                                return;


                            // Works on the object Clone returns rather than on s, so the first
                            // pick's event is left as it was.
                            RPEvent ss = s.Clone() as RPEvent;
                            ss.subValue = s2.subValue;

                            if (withAddEvent)
                            {
                                EventService.addEvent(player, ss);
                            }
                            else
                            {
                                if (modEvent != null)
                                {
                                    modEvent.type_id = ss.type_id;
                                    modEvent.subType_id = ss.subType_id;
                                    modEvent.value = ss.value;
                                    modEvent.subValue = ss.subValue;
                                }
                            }

                            MessagingCenter.Send<object>(sender, "updateEvents");
                            MessagingCenter.Send<object>(bp, "closeSelector");
                        };
                    }
                    else if (s.subType_id == RPConst.SUBTYPES.DISQUALIFYING_FAULT)
                    {

                        // When adding, the second pick s2 is stored exactly as returned. When
                        // editing, type, subtype and value come from the first pick and only
                        // subValue comes from the second.
                        FaultSelector bp2 = new FaultSelector();
                        MessagingCenter.Send<object>(bp, "closeSelector");

                        await bp.cpopup.PopAsync();

                        bp2.show(sender, player, RPConst.SUBTYPES.DISQUALIFYING_FAULT);
                        bp2.resp += (s2, ez2) =>
                        {
                            if (s2 == null)
                                return;

                            if (withAddEvent)
                            {
                                EventService.addEvent(player, s2);
                            }
                            else
                            {
                                if (modEvent != null)
                                {
                                    modEvent.type_id = s.type_id;
                                    modEvent.subType_id = s.subType_id;
                                    modEvent.value = s.value;
                                    modEvent.subValue = s2.subValue;
                                }
                            }

                            MessagingCenter.Send<object>(sender, "updateEvents");
                            MessagingCenter.Send<object>(bp, "closeSelector");
                        };
                    }
                    else if (s.subType_id == RPConst.SUBTYPES.UNSPORTSMANLIKE_FAULT)
                    {
                        // Handled like the disqualifying fault, except that the first popup is
                        // popped before closeSelector is sent rather than after.
                        FaultSelector bp2 = new FaultSelector();

                        await bp.cpopup.PopAsync();
                        MessagingCenter.Send<object>(bp, "closeSelector");

                        bp2.show(sender, player, RPConst.SUBTYPES.UNSPORTSMANLIKE_FAULT);
                        bp2.resp += (s2, ez2) =>
                        {
                            if (s2 == null)
                                return;

                            if (withAddEvent)
                            {
                                EventService.addEvent(player, s2);
                            }
                            else
                            {
                                if (modEvent != null)
                                {
                                    modEvent.type_id = s.type_id;
                                    modEvent.subType_id = s.subType_id;
                                    modEvent.value = s.value;
                                    modEvent.subValue = s2.subValue;
                                }
                            }

                            MessagingCenter.Send<object>(sender, "updateEvents");
                            MessagingCenter.Send<object>(bp, "closeSelector");
                        };
                    }
                    else
                    {
                        // Any other foul is final on the first pick. After the messages, the first
                        // popup is cancelled, guarded against a null cpopup.
                        if (withAddEvent)
                        {
                            EventService.addEvent(player, s);
                        }
                        else
                        {
                            if (modEvent != null)
                            {
                                modEvent.type_id = s.type_id;
                                modEvent.subType_id = s.subType_id;
                                modEvent.value = s.value;
                                modEvent.subValue = s.subValue;
                            }
                        }
                        MessagingCenter.Send<object>(sender, "updateEvents");
                        MessagingCenter.Send<object>(bp, "closeSelector");
                        if (bp != null && bp.cpopup != null)
                        {
                            await bp.cpopup.CancelAsync();
                        }
                    }
                };
            }
            // Evaluated even when the isPlayer branch above already ran.
            if (player.isCoachType)
            {
                FaultSelector bp = new FaultSelector();
                bp.show(sender, player);
                bp.resp += async (s, ez) =>
                {
                    if (s == null)
                        return;

                    // A fight, or a GD_FAULT or V_FAULT subtype, is recorded from the first pick
                    // alone. This branch neither closes the picker nor sends closeSelector.
                    if (s.type_id == RPConst.TYPES.FIGHT || s.subType_id == RPConst.SUBTYPES.GD_FAULT || s.subType_id == RPConst.SUBTYPES.V_FAULT)
                    {
                        if (withAddEvent)
                        {
                            EventService.addEvent(player, s);
                        }
                        else
                        {
                            if (modEvent != null)
                            {
                                modEvent.type_id = s.type_id;
                                modEvent.subType_id = s.subType_id;
                                modEvent.value = s.value;
                                modEvent.subValue = s.subValue;
                            }
                        }
                        MessagingCenter.Send<object>(sender, "updateEvents");
                    }
                    else if (s.subType_id == RPConst.SUBTYPES.DISQUALIFYING_FAULT)
                    {

                        // A second picker opens preset to the same subtype, and its subValue is
                        // merged into a clone of the first pick, as for the player double fault.
                        // Unlike the player branches, no closeSelector follows the second answer.
                        FaultSelector bp2 = new FaultSelector();
                        await bp.cpopup.PopAsync();
                        MessagingCenter.Send<object>(bp, "closeSelector");

                        bp2.show(sender, player, s.subType_id);
                        bp2.resp += (s2, ez2) =>
                        {
                            if (s2 == null)
                                return;

                            RPEvent ss = s.Clone() as RPEvent;
                            ss.subValue = s2.subValue;
                            if (withAddEvent)
                            {
                                EventService.addEvent(player, ss);
                            }
                            else
                            {
                                if (modEvent != null)
                                {
                                    modEvent.type_id = ss.type_id;
                                    modEvent.subType_id = ss.subType_id;
                                    modEvent.value = ss.value;
                                    modEvent.subValue = ss.subValue;
                                }
                            }

                            MessagingCenter.Send<object>(sender, "updateEvents");
                        };


                    }
                    else
                    {
                        FaultSelector bp2 = new FaultSelector();
                        await bp.cpopup.PopAsync();
                        MessagingCenter.Send<object>(bp, "closeSelector");
                        // Any other coach fault opens a second picker with no subtype (0) and the
                        // extra argument 1. Only its subValue is copied onto a clone of the first
                        // pick.
                        bp2.show(sender, player, 0, 1);

                        bp2.resp += (s2, ez2) =>
                        {
                            if (s2 == null)
                                return;

                            RPEvent ss = s.Clone() as RPEvent;
                            ss.subValue = s2.subValue;
                            if (withAddEvent)
                            {
                                EventService.addEvent(player, ss);
                            }
                            else
                            {
                                if (modEvent != null)
                                {
                                    modEvent.type_id = ss.type_id;
                                    modEvent.subType_id = ss.subType_id;
                                    modEvent.value = ss.value;
                                    modEvent.subValue = ss.subValue;
                                }
                            }

                            MessagingCenter.Send<object>(sender, "updateEvents");
                        };
                    }
                };
            }
        }
        /// <summary>
        /// Shows a yes/no alert on the main page, with the "Question" resource as title and
        /// "OutFaultQuestion" as message. It returns true only for Yes. The tap handlers use it for
        /// isOverpower players, and a missing resource key throws at ToString.
        /// </summary>
        public static async Task<bool> showMaxFaultQuestion()
        {
            object title;
            App.AppResources.TryGetValue("Question", out title);

            object cancel;
            App.AppResources.TryGetValue("OutFaultQuestion", out cancel);

            object yes;
            App.AppResources.TryGetValue("Yes", out yes);

            object no;
            App.AppResources.TryGetValue("No", out no);
            return await App.Current.MainPage.DisplayAlert(title.ToString(), cancel.ToString(), yes.ToString(), no.ToString());
        }
    }


}
