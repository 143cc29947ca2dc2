/*
 * Holds one league's data as a container for Newtonsoft.Json: identifying strings plus lists of
 * teams, games, referees, areas and players. teamNames is derived from teams on each read and is
 * marked JsonIgnore, so it is never written out.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using ZenneBex.Services;

namespace ZenneBex.Classes
{
    public class RPLeague
    {
        public string identifier = "";
        public string name = "";
        public string short_name = "";
        public string headerPath = "";
        public string year = "";
        public string megyei = "";
        public string leagueid { get; set; } = "";
        [JsonIgnore]
        public List<string> teamNames
        {
            get
            {
                // Sorts by name before projecting, so the list is alphabetical and keeps duplicate
                // names, one entry per team.
                return teams.OrderBy(a => a.name).Select(a => a.name).ToList();
            }
        }
        public List<RPTeam> teams = new List<RPTeam>();
        public List<RPGame> games = new List<RPGame>();
        public List<RPReferee> referees = new List<RPReferee>();
        public List<RPArea> areas = new List<RPArea>();
        public List<RPPlayer> players = new List<RPPlayer>();

        public int sent { get; set; }
    }
}
