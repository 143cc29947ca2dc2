/*
 * Shows one match event in a list: the cell blinks when the event is new, and tapping the event
 * text or the player name opens a popup selector. Each tap stores a PopupModal in cPopupPage and
 * attaches a Disappearing handler. When the popup closes, that handler reads the result from
 * cPopupPage.rFrame, writes it into the bound RPEvent, raises property notifications, clears
 * cPopupPage and broadcasts "updateEvents" through MessagingCenter. If the player is flagged D, GD
 * or hasFight, the disqualify question must be confirmed before a change is applied. Deletion asks
 * for confirmation in a BPopup and then hands the event to EventService.
 */
using ZenneBex.Classes;
using ZenneBex.Misc;
using ZenneBex.Modals;
using ZenneBex.Services;
using ZenneBex.Views;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenneBex.Elements
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EventCell : Controlls.DraggableViewCell
    {
        /// <summary>
        /// Shared by the event and player popups and holds the popup opened by the latest tap. Each
        /// handler returns early while this is null and sets it to null once a result is applied,
        /// so a later Disappearing call does nothing.
        /// </summary>
        PopupModal cPopupPage;
        public EventCell()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            RPEvent ev = this.BindingContext as RPEvent;
            if (ev != null)
            {
                // Only events dated less than 5 seconds before now blink. For example, an event
                // created 2 s ago blinks when its cell appears, while one from 10 s ago does not.
                if (DateTime.Now.Subtract(ev.date).TotalSeconds < 5)
                {
                    blinkCell();
                }
            }
        }

        /// <summary>
        /// Runs five 1000 ms colour tweens one after another, about 5 seconds in all. The colour
        /// alternates between 007aff and white and ends on white. The method is async void, so
        /// OnAppearing does not wait for it.
        /// </summary>
        public async void blinkCell()
        {
            await cellGrid.ColorTo(Color.FromHex("007aff"), Color.White, c => cellGrid.BackgroundColor = c, 1000);
            await cellGrid.ColorTo(Color.White, Color.FromHex("007aff"), c => cellGrid.BackgroundColor = c, 1000);
            await cellGrid.ColorTo(Color.FromHex("007aff"), Color.White, c => cellGrid.BackgroundColor = c, 1000);
            await cellGrid.ColorTo(Color.White, Color.FromHex("007aff"), c => cellGrid.BackgroundColor = c, 1000);
            await cellGrid.ColorTo(Color.FromHex("007aff"), Color.White, c => cellGrid.BackgroundColor = c, 1000);
        }

        /// <summary>
        /// The tapped label is passed to the selector as oldSender. The Disappearing handler is
        /// attached before the push so that closing the popup always reaches
        /// EventSelector_Disappearing.
        /// </summary>
        private async void eventTappedPopup(RPEvent ev, Label l)
        {
            EventSelector eventSelector = new EventSelector("Select event", ev);
            eventSelector.oldSender = l;
            cPopupPage = new PopupModal(eventSelector);
            cPopupPage.Disappearing += EventSelector_Disappearing;
            await PopupNavigation.Instance.PushAsync(cPopupPage);
        }

            private async void eventTapped(object sender, EventArgs e)
        {
            Label l = sender as Label;
            if(l == null)
            {
                return;
            }
            RPEvent ev = l.BindingContext as RPEvent;
            if (ev.player.isRed)
            {
                if (ev == null)
                {
                    return;
                }
                // For red players the checks run in order: the disqualify flags first, then
                // isOverpower. Each check returns after its question, so only the first matching
                // one applies.
                if (ev.player.D || ev.player.GD || ev.player.hasFight)
                {
                    bool show = await Extras.showDisqualifyQuestion();
                    if (show)
                    {
                        this.eventTappedPopup(ev, l);
                    }
                    return;
                }
                if (ev.player.isOverpower)
                {
                    bool show = await PlayerController.showMaxFaultQuestion();
                    if (show)
                    {
                        this.eventTappedPopup(ev, l);
                    }
                    return;
                }
            }
            else
            {
                this.eventTappedPopup(ev, l);
            }
        }

        private async void playerTapped(object sender, EventArgs e)
        {
            Label l = sender as Label;
            if (l == null)
            {
                return;
            }
            RPEvent ev = l.BindingContext as RPEvent;
            if (ev == null)
            {
                return;
            }
            // The selector receives the event's game and its isHome flag. The result is read back
            // in PlayerSelector_Disappearing.
            PlayerSelection playerSelector = new PlayerSelection(ev.game, ev.isHome);
            cPopupPage = new PopupModal(playerSelector);
            cPopupPage.Disappearing += PlayerSelector_Disappearing;
            await PopupNavigation.Instance.PushAsync(cPopupPage);
        }

        private async void EventSelector_Disappearing(object sender, EventArgs e)
        {
            if (cPopupPage == null)
            {
                return;
            }

            // The edited event is the selector's own: a foul picked in the fault selector reloads
            // the event list, and clears this cell's binding context, before the popup closes.
            RPEvent eventCell = (cPopupPage.rFrame as EventSelector)?.inputEvent;
            if (eventCell == null)
            {
                return;
            }
            RPEvent ev = eventCell;

            if (cPopupPage.rFrame is EventSelector)
            {
                EventSelector eventSelector = cPopupPage.rFrame as EventSelector;
                // A foul is picked in the fault selector, which writes it into the event itself
                // and leaves selectedEvent null.
                if (eventSelector.selectedEvent != null || eventSelector.eventSelected)
                {
                    if (ev.player != null)
                    {
                        if (ev.player.D || ev.player.GD || ev.player.hasFight)
                        {
                            bool show = await Extras.showDisqualifyQuestion();
                            if (!show)
                            {
                                return;
                            }
                        }
                    }
                    // When selectedEvent is null, the event is copied onto itself. In that case
                    // only the notifications and the score recalculation take effect.
                    RPEvent selected = eventSelector.selectedEvent ?? ev;
                    ev.type_id = selected.type_id;
                    ev.subType_id = selected.subType_id;
                    ev.value = selected.value;
                    ev.subValue = selected.subValue;
                    // The notifications refresh the bound labels. The game score is then
                    // recalculated and the game's home_score, away_score and scoreString are
                    // raised, so score displays follow the edit.
                    ev.OnPropertyChanged("type");
                    ev.OnPropertyChanged("subType");
                    ev.OnPropertyChanged("value");
                    ev.OnPropertyChanged("subValue");
                    EventService.recalcGameScore();
                    ev.game.OnPropertyChanged("home_score");
                    ev.game.OnPropertyChanged("away_score");
                    ev.game.OnPropertyChanged("scoreString");
                    // Cleared before the broadcast, so a repeated Disappearing on this popup
                    // returns at the null check.
                    cPopupPage = null;
                    MessagingCenter.Send<object>(this, "updateEvents");
                }
            }
        }

        private async void PlayerSelector_Disappearing(object sender, EventArgs e)
        {
            if (cPopupPage == null)
            {
                return;
            }

            // This path reads the cell's current binding context rather than an event held by the
            // selector.
            RPEvent ev = this.BindingContext as RPEvent;
            if (ev == null)
            {
                return;
            }
            if (cPopupPage.rFrame is PlayerSelection)
            {
                PlayerSelection playerSelector = cPopupPage.rFrame as PlayerSelection;
                if (playerSelector.selectedPlayer != null)
                {
                    RPPlayer player = playerSelector.selectedPlayer;

                    if (playerSelector.selectedPlayer != null)
                    {
                        if (player.D || player.GD || player.hasFight)
                        {
                            bool show = await Extras.showDisqualifyQuestion();
                            if (!show)
                            {
                                return;
                            }
                        }
                    }
                    // Both the id and the _player field are set. The notifications then cover
                    // every property that depends on the player, including the home and away name
                    // strings and isHome.
                    ev.player_id = playerSelector.selectedPlayer.id;
                    ev._player = playerSelector.selectedPlayer;
                    ev.OnPropertyChanged("playerIdentifier");
                    ev.OnPropertyChanged("player");
                    ev.OnPropertyChanged("getHomePlayer_string");
                    ev.OnPropertyChanged("getAwayPlayer_string");
                    ev.OnPropertyChanged("isHome");
                    cPopupPage = null;
                    MessagingCenter.Send<object>(this, "updateEvents");
                }
            }
        }

        private async void Delete_Tapped(object sender, EventArgs e)
        {
            Element l = sender as Element;
            if (l == null)
            {
                return;
            }
            RPEvent ev = l.BindingContext as RPEvent;
            if (ev != null)
            {
                BPopup b = new BPopup();

                // The question text and the button label come from app resources. The message puts
                // the question on the first line and the player name and event text of the event's
                // side on the next.
                App.AppResources.TryGetValue("MatchEventDeleteQuestion", out object _command);
                App.AppResources.TryGetValue("OK", out object _command2);
                string msg = ev.isHome
                    ? $"{_command.ToString()}\n{ev.getHomePlayer_string} - {ev.eventText}"
                    : $"{_command.ToString()}\n{ev.getAwayPlayer_string} - {ev.eventText}";
                        b.show(sender as VisualElement, msg, _command2.ToString());

                // The handler is attached after show. A false response cancels the deletion.
                b.resp += (s, es) =>
                 {
                     if (!s)
                     {
                         return;
                     }

                     // A FIELD event marks its player as out of the field before the event is
                     // deleted. The deletion is then broadcast so the list reloads.
                     if (ev.type_id == RPConst.TYPES.FIELD)
                     {
                         ev.player.inField = false;
                     }
                     EventService.deleteEvent(ev);
                     MessagingCenter.Send<object>(this, "updateEvents");
                 };
            }
        }
    }
}
