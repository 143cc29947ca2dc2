// Stands in for the league's servers: the live match API's store. Every start, event-send and end
// packet is kept per game in output/matches/<game id>.json, and each event gets a server id the
// first time it is seen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ZenneBex.Server
{
    public class MatchEventId
    {
        public int Id { get; set; }
        public int ClientId { get; set; }
        public bool IsNew { get; set; }
    }

    public class MatchStoreResult
    {
        public string GameId { get; set; } = "";
        public string FilePath { get; set; } = "";
        public List<MatchEventId> Events { get; set; } = new List<MatchEventId>();
    }

    public class MatchStore
    {
        private static readonly JsonSerializerOptions FileOptions = new JsonSerializerOptions
        {
            WriteIndented = true
        };

        private readonly object gate = new object();
        private readonly string folder;
        private readonly Dictionary<string, JsonObject> games = new Dictionary<string, JsonObject>();
        private int lastEventId;

        public MatchStore(string outputFolder)
        {
            folder = Path.Combine(outputFolder, "matches");
            Directory.CreateDirectory(folder);
            foreach (string path in Directory.GetFiles(folder, "*.json"))
            {
                var game = JsonNode.Parse(File.ReadAllText(path)) as JsonObject;
                if (game == null)
                {
                    continue;
                }
                games[Path.GetFileNameWithoutExtension(path)] = game;
                foreach (var stored in game["events"]?.AsArray() ?? new JsonArray())
                {
                    lastEventId = Math.Max(lastEventId, stored["id"]?.GetValue<int>() ?? 0);
                }
            }
        }

        public string Folder => folder;

        /// <summary>
        /// Stores one packet (the body of /match/start, /match/event-send or /match/end) under the
        /// game named by its id, and gives back the server id of each event it carries.
        /// </summary>
        public MatchStoreResult Store(string endpoint, string username, JsonObject packet)
        {
            string gameId = packet["id"]?.ToString() ?? "";
            if (gameId == "" || gameId.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || gameId.StartsWith("."))
            {
                throw new ArgumentException("The packet has no usable game id.");
            }
            var result = new MatchStoreResult { GameId = gameId };
            string now = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");

            lock (gate)
            {
                if (!games.TryGetValue(gameId, out var game))
                {
                    game = new JsonObject
                    {
                        ["game_id"] = gameId,
                        ["league_id"] = packet["league_id"]?.ToString() ?? "",
                        ["home_team_id"] = packet["home_team_id"]?.DeepClone(),
                        ["away_team_id"] = packet["away_team_id"]?.DeepClone(),
                        ["user"] = username,
                        ["packets"] = new JsonArray(),
                        ["events"] = new JsonArray()
                    };
                    games[gameId] = game;
                }

                var storedEvents = game["events"].AsArray();
                var packetEvents = packet["events"] as JsonArray ?? new JsonArray();
                foreach (var node in packetEvents)
                {
                    var ev = node as JsonObject;
                    if (ev == null || !TryInt(ev["client_id"], out int clientId))
                    {
                        continue;
                    }
                    TryInt(ev["id"], out int clientKnownId);
                    var stored = storedEvents.OfType<JsonObject>().FirstOrDefault(a => a["client_id"]?.GetValue<int>() == clientId)
                        ?? (clientKnownId > 0 ? storedEvents.OfType<JsonObject>().FirstOrDefault(a => a["id"]?.GetValue<int>() == clientKnownId) : null);
                    bool isNew = stored == null;
                    if (isNew)
                    {
                        lastEventId++;
                        stored = new JsonObject
                        {
                            ["id"] = lastEventId,
                            ["client_id"] = clientId,
                            ["first_seen"] = now
                        };
                        storedEvents.Add(stored);
                    }
                    TryInt(ev["action"], out int action);
                    stored["deleted"] = action == -1;
                    stored["last_seen"] = now;
                    stored["event"] = ev.DeepClone();
                    result.Events.Add(new MatchEventId { Id = stored["id"].GetValue<int>(), ClientId = clientId, IsNew = isNew });
                }

                var copy = packet.DeepClone().AsObject();
                copy.Remove("events");
                game[endpoint] = copy;
                game[endpoint + "_received"] = now;
                game["packets"].AsArray().Add(new JsonObject
                {
                    ["endpoint"] = endpoint,
                    ["received"] = now,
                    ["user"] = username,
                    ["events"] = new JsonArray(result.Events.Select(a => (JsonNode)JsonValue.Create(a.Id)).ToArray())
                });

                result.FilePath = Path.Combine(folder, gameId + ".json");
                File.WriteAllText(result.FilePath, game.ToJsonString(FileOptions));
            }
            return result;
        }

        /// <summary>
        /// The stored record of one game, or null when no packet of it came in.
        /// </summary>
        public JsonObject Find(string gameId)
        {
            lock (gate)
            {
                return games.TryGetValue(gameId, out var game) ? game.DeepClone().AsObject() : null;
            }
        }

        private static bool TryInt(JsonNode node, out int value)
        {
            value = 0;
            if (node is JsonValue jsonValue)
            {
                if (jsonValue.TryGetValue(out int number))
                {
                    value = number;
                    return true;
                }
                if (jsonValue.TryGetValue(out string text) && int.TryParse(text, out number))
                {
                    value = number;
                    return true;
                }
            }
            return false;
        }
    }
}
