/*
 * Stores one participant's per-game row: ids, and captain, starter, appearance and in-game flags
 * as 0/1 ints, serialized with the game. The player property resolves the roster entry from
 * App.cleague.players by player_id and caches it. onField repeats RPPlayer's on-field rules
 * through that player, so the row can report field status from the current game's events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace ZenneBex.Classes
{
    public class RPPlayerInGame : ICloneable
    {
        /// <summary>
        /// Holds RPPlayer.playerId, which for coach roles is the derived game-based key rather than
        /// a roster id.
        /// </summary>
        public string player_id = "";
        public int team_id;

        public int captain = 0;
        public int starter = 0;
        public string jersey = "0";
        /// <summary>
        /// Defaults to 1, so a new row counts as appeared until it is cleared.
        /// </summary>
        public int appeared = 1;

        /// <summary>
        /// Defaults to 0; RPPlayer reports coach roles as in the game regardless of this value.
        /// </summary>
        public int ingame = 0;
        public string type = "";
        public int wasFighting = 0;
        public int sent { get; set; }
        [JsonIgnore]
        private RPPlayer _player = null;
        [JsonIgnore]
        public RPPlayer player
        {
            get
            {
                // Only a found player is cached. When none matches, a new empty RPPlayer is
                // returned on every read, so playerName then gives "" from its empty name.
                if (_player == null)
                    _player = App.cleague.players.FirstOrDefault(a => a.playerId == player_id);
                return _player == null? new RPPlayer() : _player;
            }
        }
        [JsonIgnore]
        public string playerName
        {
            get
            {
                return player == null ? "" : player.name;
            }
        }
        [JsonIgnore]
        public string playerId
        {
            get
            {
                return player_id;
            }

        }


        public int onField
        {
            get
            {
                // Applies the same rules as RPPlayer.onField to the resolved player's events; any
                // change to those rules has to be made in both places to keep them in agreement.
                if (player == null)
                    return 0;
                if (player.isCoachType)
                    return 1;
                if (player.game != null)
                {
                    if (player.game.matchType == RPConst.MATCH_TYPE.NORMAL || player.game.matchType == RPConst.MATCH_TYPE.U20)
                    {
                        var df = player.playerOthers.FirstOrDefault(a => a.type_id == RPConst.TYPES.FIELD);
                        if (df == null)
                        {
                            return 0;
                        }
                        return 1;
                    }
                    else if (player.game.matchType == RPConst.MATCH_TYPE.U14)
                    {
                        if ((int)App.cGame.csection_index <= 3)
                        {
                            var df = player.playerOthers.FirstOrDefault(a => a.type_id == RPConst.TYPES.FIELD && (int)a.section_index <= 3);
                            if (df == null)
                            {
                                return 0;
                            }
                            return 1;
                        }
                        else
                        {
                            if ((int)App.cGame.csection_index > 5)
                            {
                                var df = player.playerOthers.FirstOrDefault(a => a.type_id == RPConst.TYPES.FIELD);

                                if (df == null)
                                {
                                    return 0;
                                }
                                return 1;
                            }
                            else
                            {
                                var df = player.playerOthers.FirstOrDefault(a => a.type_id == RPConst.TYPES.FIELD && a.section_index == App.cGame.csection_index);
                                if (df == null)
                                {
                                    return 0;
                                }
                                return 1;
                            }
                        }
                    }
                    else
                    {
                        if ((int)App.cGame.csection_index <= 3)
                        {
                            var df = player.playerOthers.FirstOrDefault(a => a.type_id == RPConst.TYPES.FIELD && (int)a.section_index <= 3);
                            if (df == null)
                            {
                                return 0;
                            }
                            return 1;
                        }
                        else
                        {
                            var df = player.playerOthers.FirstOrDefault(a => a.type_id == RPConst.TYPES.FIELD && a.section_index == App.cGame.csection_index);
                            if (df == null)
                            {
                                return 0;
                            }
                            return 1;
                        }
                    }
                }
                return 0;
            }
        }

        /// <summary>
        /// Not serialized; the field-status logic here reads the player's events from App.cGame
        /// rather than this list.
        /// </summary>
        [JsonIgnore]
        public List<RPEvent> events = new List<RPEvent>();
        public object Clone()
        {
            // Shallow copy: the clone shares the events list and the cached player.
            return this.MemberwiseClone();
        }
    }
}
