/*
 * Describes a team by id, name and abbreviation; players is rebuilt on each read from
 * App.cGame.players by team_id and is not serialized.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace ZenneBex.Classes
{
    public class RPTeam
    {
        public string abbr { get; set; }
        public int id { get; set; }
        public string name { get; set; }

        [JsonIgnore]
        public List<RPPlayer> players
        {
            get
            {
                // Returns an empty list when no current game is set.
                return App.cGame != null ? App.cGame.players.Where(a => a.team_id == id).ToList() : new List<RPPlayer>() ;
            }
        }
    }
}
