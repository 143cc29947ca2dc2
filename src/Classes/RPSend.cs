/*
 * Packages a batch of events with a snapshot of the current game's state so they can be sent as
 * one JSON object. The constructor copies the game's ids, minutes, section and period, and keeps
 * the caller's event list itself. The sent flag is computed from the events, and writing it marks
 * every event as sent.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ZenneBex.Classes
{
    public class RPSend : ICloneable, INotifyPropertyChanged, IRPData
    {
        public string id = "";
        public DateTime date;
        public int cperiod { get; set; }
        public string league_id { get; set; }
        public int home_team_id { get; set; }
        public int away_team_id { get; set; }
        public int currentMinute;
        public int quarterMinute;
        public RPConst.GAME_SECTION csection_index;
        public List<RPEvent> events = new List<RPEvent>();
        /// <summary>
        /// Reads 1 when the list is null or empty, or when every event has sent above 0, and reads
        /// 0 otherwise. Writing ignores the assigned value: even assigning 0 sets each event's sent
        /// to 1.
        /// </summary>
        public int sent
        {
            get
            {
                return (events != null && events.Count > 0) ? events.TrueForAll(a => a.sent > 0) ? 1 : 0 : 1;
            }
            set
            {
                if (events != null && events.Count > 0)
                {

                    for (int i = 0; i < events.Count; i++)
                    {
                        events[i].sent = 1;
                    }
                }
            }
        }

        [JsonIgnore]
        public string json
        {
            get
            {
                return JsonConvert.SerializeObject(this, new JsonSerializerSettings()
                {
                    DateFormatString = "yyyy-MM-dd HH:mm"
                });
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        public RPSend(List<RPEvent> _events, RPGame game)
        {
            id = game.id;
            date = DateTime.Now;
            currentMinute = game.currentMinute;
            quarterMinute = game.quarterMinute;
            csection_index = game.csection_index;
            cperiod = game.cperiod;
            league_id = game.league_id;
            home_team_id = game.home_team_id;
            away_team_id = game.away_team_id;
            // Keeps the caller's list rather than a copy, so setting sent changes the caller's
            // RPEvent objects.
            events = _events;
        }

        public object Clone()
        {
            return this.MemberwiseClone();
        }

        public void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
