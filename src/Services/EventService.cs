/*
 * Records match events for the current game in App.cGame and hands them to the data sender. Each
 * add path copies the game's clock and section into a new RPEvent and appends it. It then
 * recomputes both scores from the event list, notifies the cSectionEvents binding, saves the game
 * synchronously unless the event is of type FIELD, and finally queues the event for upload.
 * deleteEvent queues the removed event with action -1, while the bulk deletes only remove and
 * save. loadGame rebuilds the upload queue from a game's unsent events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZenneBex.Classes;
using ZenneBex.Misc;
using Xamarin.Forms;

namespace ZenneBex.Services
{
    public class EventService
    {
        /// <summary>
        /// The other overloads repeat these steps and differ only in which fields the caller
        /// supplies. player and App.cGame are read without checks, so neither may be null.
        /// </summary>
        public static void addEvent(RPPlayer player, RPConst.TYPES type, RPConst.SUBTYPES subType, int value, int subValue = 0)
        {
            RPEvent cEvent = new RPEvent();
            cEvent.date = DateTime.Now;
            cEvent.game_id = App.cGame.id;
            cEvent.globalMinute = App.cGame.currentMinute;
            cEvent.minute = App.cGame.quarterMinute;
            cEvent.player_id = player.playerId;
            cEvent.team_id = player.team_id;
            cEvent.section_index = App.cGame.csection_index;
            // sort is one more than the largest existing sort, or 1 on an empty list. With sorts
            // 1, 2 and 5 present, the new event gets 6.
            cEvent.sort = ((App.cGame.events != null && App.cGame.events.Count > 0) ? App.cGame.events.Max(a => a.sort) + 1 : 1);
            cEvent.creationGlobalMinute = App.cGame.currentMinute;
            cEvent.type_id = type;
            cEvent.subType_id = subType;
            cEvent.value = value;
            cEvent.subValue = subValue;
            cEvent.outsideFromGame = 0;
            // Drawn from 1 to 999999 with a new Random created on each call.
            cEvent.local_index = new Random().Next(1, 1000000);

            App.cGame.events.Add(cEvent);
            // The score is recomputed before the save so the stored game holds the updated totals.
            recalcGameScore();
            App.cGame.OnPropertyChanged("cSectionEvents");

            if (type != RPConst.TYPES.FIELD)
            {
                // .Result blocks the calling thread until the save finishes, so the event is
                // queued only after it has been stored.
                var tt = GameService.saveGame(App.cGame.id).Result;
            }

            sendEvent(cEvent);
        }

        public static void addEvent(RPPlayer player, RPConst.TYPES type)
        {
            RPEvent cEvent = new RPEvent();
            cEvent.date = DateTime.Now;
            cEvent.game_id = App.cGame.id;
            cEvent.globalMinute = App.cGame.currentMinute;
            cEvent.minute = App.cGame.quarterMinute;
            cEvent.player_id = player.playerId;
            cEvent.team_id = player.team_id;
            cEvent.section_index = App.cGame.csection_index;
            cEvent.sort = ((App.cGame.events != null && App.cGame.events.Count > 0) ? App.cGame.events.Max(a => a.sort) + 1 : 1);
            cEvent.creationGlobalMinute = App.cGame.currentMinute;
            cEvent.type_id = type;
            cEvent.subType_id = 0;
            cEvent.value = 0;
            cEvent.subValue = 0;
            cEvent.outsideFromGame = 0;
            cEvent.local_index = new Random().Next(1, 1000000);

            App.cGame.events.Add(cEvent);
            recalcGameScore();
            App.cGame.OnPropertyChanged("cSectionEvents");

            if (type != RPConst.TYPES.FIELD)
            {
                var tt = GameService.saveGame(App.cGame.id).Result;
            }

            sendEvent(cEvent);
        }

        /// <summary>
        /// Same as the basic overload, except that the event is filed under the given section
        /// instead of the current one.
        /// </summary>
        public static void addEvent(RPPlayer player, RPConst.TYPES type, RPConst.GAME_SECTION section)
        {

            RPEvent cEvent = new RPEvent();
            cEvent.date = DateTime.Now;
            cEvent.game_id = App.cGame.id;
            cEvent.globalMinute = App.cGame.currentMinute;
            cEvent.minute = App.cGame.quarterMinute;
            cEvent.player_id = player.playerId;
            cEvent.team_id = player.team_id;
            cEvent.section_index = section;
            cEvent.sort = ((App.cGame.events != null && App.cGame.events.Count > 0) ? App.cGame.events.Max(a => a.sort) + 1 : 1);
            cEvent.creationGlobalMinute = App.cGame.currentMinute;
            cEvent.type_id = type;
            cEvent.subType_id = 0;
            cEvent.value = 0;
            cEvent.subValue = 0;
            cEvent.outsideFromGame = 0;
            cEvent.local_index = new Random().Next(1, 1000000);
            App.cGame.events.Add(cEvent);
            recalcGameScore();
            App.cGame.OnPropertyChanged("cSectionEvents");

            if (type != RPConst.TYPES.FIELD)
            {
                var tt = GameService.saveGame(App.cGame.id).Result;
            }

            sendEvent(cEvent);
        }

        /// <summary>
        /// Copies type, subtype and values from a template event, while time, section and player
        /// come from the current game and the given player.
        /// </summary>
        public static void addEvent(RPPlayer player, RPEvent ev)
        {
            if (ev == null)
            {
                return;
            }

            RPEvent cEvent = new RPEvent();
            cEvent.date = DateTime.Now;
            cEvent.game_id = App.cGame.id;
            cEvent.globalMinute = App.cGame.currentMinute;
            cEvent.minute = App.cGame.quarterMinute;
            cEvent.player_id = player.playerId;
            cEvent.team_id = player.team_id;
            cEvent.section_index = App.cGame.csection_index;
            cEvent.sort = ((App.cGame.events != null && App.cGame.events.Count > 0) ? App.cGame.events.Max(a => a.sort) + 1 : 1);
            cEvent.creationGlobalMinute = App.cGame.currentMinute;
            cEvent.type_id = ev.type_id;
            cEvent.subType_id = ev.subType_id;
            cEvent.value = ev.value;
            cEvent.subValue = ev.subValue;
            cEvent.outsideFromGame = 0;
            cEvent.local_index = new Random().Next(1, 1000000);

            App.cGame.events.Add(cEvent);
            recalcGameScore();
            App.cGame.OnPropertyChanged("cSectionEvents");

            if (ev.type_id != RPConst.TYPES.FIELD)
            {
                var tt = GameService.saveGame(App.cGame.id).Result;
            }

            sendEvent(cEvent);

        }

        /// <summary>
        /// Removes the event locally, then queues the same object with action -1 for upload;
        /// sendEvent does not queue FIELD events. The save below is started but not awaited.
        /// </summary>
        public static void deleteEvent(RPEvent ev)
        {
            if (ev == null)
            {
                return;
            }

            App.cGame.events.Remove(ev);
            recalcGameScore();
            ev.action = -1;
            sendEvent(ev);

            if (ev.type_id != RPConst.TYPES.FIELD)
            {
                var tt = GameService.saveGame(App.cGame.id);
            }
        }

        public static void deleteAllEvent(RPPlayer player, RPConst.GAME_SECTION sectionIndex, RPConst.TYPES eventType)
        {
            // Unlike deleteEvent, these removals are not queued for upload, so only the local list
            // and the saved game change.
            var evs = App.cGame.events.Where(a => a.player == player && a.section_index == sectionIndex && a.type_id == eventType).ToList();
            foreach (var ev in evs)
            {
                App.cGame.events.Remove(ev);
            }

            recalcGameScore();


            if (eventType != RPConst.TYPES.FIELD)
            {
                var tt = GameService.saveGame(App.cGame.id);
            }

        }

        public static void deleteAllEvent(RPPlayer player, RPConst.TYPES eventType)
        {
            var evs = App.cGame.events.Where(a => a.player == player && a.type_id == eventType).ToList();
            foreach (var ev in evs)
            {
                App.cGame.events.Remove(ev);

            }

            recalcGameScore();


            if (eventType != RPConst.TYPES.FIELD)
            {
                var tt = GameService.saveGame(App.cGame.id);
            }

        }

        /// <summary>
        /// Scores come only from SCORE events, with value summed per side. Home SCORE events with
        /// values 2 and 3 give a home_score of 5.
        /// </summary>
        public static void recalcGameScore()
        {
            App.cGame.home_score = App.cGame.events.Where(a => a.isHome && a.type_id == RPConst.TYPES.SCORE).Sum(a => a.value);
            App.cGame.away_score = App.cGame.events.Where(a => !a.isHome && a.type_id == RPConst.TYPES.SCORE).Sum(a => a.value);
        }

        /// <summary>
        /// Wraps a single event in an RPSend for the event endpoint. The key is Count + 1, read
        /// under the dictionary lock, so the first entry gets key 1.
        /// </summary>
        static void sendEvent(RPEvent ev)
        {
            if (ev.type_id != RPConst.TYPES.FIELD)
            {
                RPSend send = new RPSend(new List<RPEvent>() { ev }, ev.game);
                lock (App.dataSenderPool.needToSends) App.dataSenderPool.needToSends.Add(App.dataSenderPool.needToSends.Count + 1, new NeedToSend(send, API_ENDRPINT.EVENT));
            }
        }

        public static void loadGame(RPGame game)
        {
            // Replacing the queue drops anything still pending for a previous game before the
            // loaded game's unsent non-FIELD events are queued again.
            App.dataSenderPool.needToSends = new System.Collections.Generic.Dictionary<int, NeedToSend>();

            foreach (var ev in game.events)
            {
                if (ev.type_id != RPConst.TYPES.FIELD && ev.sent == 0)
                {
                    // An event with a negative id and action 0 is given action 2 before it is
                    // queued.
                    if (ev.id < 0 && ev.action == 0)
                    {
                        ev.action = 2;
                    }

                    RPSend _send = new RPSend(new List<RPEvent>() { ev }, ev.game);
                    lock (App.dataSenderPool.needToSends) App.dataSenderPool.needToSends.Add(App.dataSenderPool.needToSends.Count + 1, new NeedToSend(_send, API_ENDRPINT.EVENT));
                }
            }
        }

        /// <summary>
        /// Shows a localized yes/no prompt and returns true for yes. All four resource keys must
        /// exist, since ToString is called on each looked-up value.
        /// </summary>
        public static async Task<bool> ShowQuestionBox()
        {
            App.AppResources.TryGetValue("Question", out var _question);
            App.AppResources.TryGetValue("areyousure", out var _areyousure);
            App.AppResources.TryGetValue("Yes", out var _yes);
            App.AppResources.TryGetValue("No", out var _no);
            var answer = await Application.Current.MainPage.DisplayAlert(_question.ToString(), _areyousure.ToString(), _yes.ToString(), _no.ToString());
            return answer;
        }

    }
}
