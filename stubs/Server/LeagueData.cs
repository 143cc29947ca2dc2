// Stands in for the league's servers: the users and leagues they hold, read from the JSON files
// of the data folder (users.json and leagues/*.json).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ZenneBex.Server
{
    public class LeagueUser
    {
        public string Username { get; set; } = "";
        public string Password { get; set; } = "";
        public string Token { get; set; } = "";
        public List<string> Leagues { get; set; } = new List<string>();
    }

    public class LeagueInfo
    {
        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
        public string Short { get; set; } = "";
        public string Year { get; set; } = "";
        public string Megyei { get; set; } = "";
        public string Leagueid { get; set; } = "";
        public string Url { get; set; } = "";
    }

    public class LeagueTeam
    {
        public int Id { get; set; }
        public string Name { get; set; } = "";
        public string Abbr { get; set; } = "";
    }

    public class LeaguePlayer
    {
        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
        public string Nationality { get; set; } = "";
        public string Position { get; set; } = "";
        public string Birthdate2 { get; set; } = "";
        public int Height { get; set; }
        public int Weight { get; set; }
        public string Jersey { get; set; } = "";
        public string Overage { get; set; } = "0";
        public List<int> TeamIds { get; set; } = new List<int>();
    }

    public class LeagueGame
    {
        public string Id { get; set; } = "";
        public int HomeTeamId { get; set; }
        public int AwayTeamId { get; set; }
        public DateTime Date { get; set; }
        public string Areid { get; set; } = "";
        public string Refid1 { get; set; } = "";
        public string Refid2 { get; set; } = "";
        public string Refid3 { get; set; } = "";
        [JsonPropertyName("matchType")]
        public int MatchType { get; set; } = 1;
    }

    public class LeagueArena
    {
        public int Areid { get; set; }
        public string Arename { get; set; } = "";
        public string Areaddress { get; set; } = "";
    }

    public class LeagueReferee
    {
        public string Refereeid { get; set; } = "";
        public string RefName { get; set; } = "";
    }

    public class League
    {
        [JsonPropertyName("league")]
        public LeagueInfo Info { get; set; } = new LeagueInfo();
        public List<LeagueTeam> Teams { get; set; } = new List<LeagueTeam>();
        public List<LeaguePlayer> Players { get; set; } = new List<LeaguePlayer>();
        public List<LeagueGame> Games { get; set; } = new List<LeagueGame>();
        public List<LeagueArena> Arenas { get; set; } = new List<LeagueArena>();
        public List<LeagueReferee> Referees { get; set; } = new List<LeagueReferee>();
    }

    public class LeagueData
    {
        public static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
            WriteIndented = false
        };

        public string Folder { get; }
        public List<LeagueUser> Users { get; }
        public Dictionary<string, League> Leagues { get; }

        private class UsersFile
        {
            public List<LeagueUser> Users { get; set; } = new List<LeagueUser>();
        }

        private LeagueData(string folder, List<LeagueUser> users, Dictionary<string, League> leagues)
        {
            Folder = folder;
            Users = users;
            Leagues = leagues;
        }

        public static LeagueData Load(string folder)
        {
            string usersPath = Path.Combine(folder, "users.json");
            if (!File.Exists(usersPath))
            {
                throw new FileNotFoundException("The data folder has no users.json", usersPath);
            }
            var users = JsonSerializer.Deserialize<UsersFile>(File.ReadAllText(usersPath), JsonOptions).Users;

            var leagues = new Dictionary<string, League>();
            string leaguesFolder = Path.Combine(folder, "leagues");
            if (Directory.Exists(leaguesFolder))
            {
                foreach (string path in Directory.GetFiles(leaguesFolder, "*.json").OrderBy(a => a, StringComparer.Ordinal))
                {
                    var league = JsonSerializer.Deserialize<League>(File.ReadAllText(path), JsonOptions);
                    Check(league, path);
                    leagues[league.Info.Id] = league;
                }
            }

            foreach (var user in users)
            {
                foreach (string id in user.Leagues)
                {
                    if (!leagues.ContainsKey(id))
                    {
                        throw new InvalidDataException("users.json: user " + user.Username + " names league " + id + ", which has no file in leagues/");
                    }
                }
            }
            return new LeagueData(folder, users, leagues);
        }

        private static void Check(League league, string path)
        {
            string name = Path.GetFileName(path);
            if (string.IsNullOrEmpty(league.Info.Id))
            {
                throw new InvalidDataException(name + ": league.id is empty");
            }
            var teamIds = new HashSet<int>(league.Teams.Select(a => a.Id));
            var arenaIds = new HashSet<string>(league.Arenas.Select(a => a.Areid.ToString()));
            var refereeIds = new HashSet<string>(league.Referees.Select(a => a.Refereeid));
            foreach (var game in league.Games)
            {
                if (!teamIds.Contains(game.HomeTeamId) || !teamIds.Contains(game.AwayTeamId))
                {
                    throw new InvalidDataException(name + ": game " + game.Id + " names a team the league does not have");
                }
                if (game.Areid != "" && !arenaIds.Contains(game.Areid))
                {
                    throw new InvalidDataException(name + ": game " + game.Id + " names an unknown arena " + game.Areid);
                }
                foreach (string referee in new[] { game.Refid1, game.Refid2, game.Refid3 })
                {
                    if (referee != "" && !refereeIds.Contains(referee))
                    {
                        throw new InvalidDataException(name + ": game " + game.Id + " names an unknown referee " + referee);
                    }
                }
            }
            foreach (var player in league.Players)
            {
                if (!player.TeamIds.Any(a => teamIds.Contains(a)))
                {
                    throw new InvalidDataException(name + ": player " + player.Id + " plays for no team of the league");
                }
            }
        }

        public LeagueUser FindUser(string username)
        {
            return Users.FirstOrDefault(a => a.Username == username);
        }

        public LeagueUser FindUserByToken(string token)
        {
            if (string.IsNullOrEmpty(token))
            {
                return null;
            }
            return Users.FirstOrDefault(a => a.Token == token);
        }
    }
}
