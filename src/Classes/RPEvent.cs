/*
 * Holds one recorded match event, such as a score, a fault or a timeout, with its player, team,
 * minute and game section. Most properties are read-only views computed from the stored fields.
 * section_index is folded into a period number, subType_id and subValue become short codes or
 * localized text, and team_id is compared with the current game to split output into home and away
 * columns. Player and game data come from App.cGame and text comes from application resources, so
 * both must be loaded before these views are read. json uses Newtonsoft.Json, which includes
 * public fields and every property not marked JsonIgnore.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;

namespace ZenneBex.Classes
{
    public class RPEvent : ICloneable, INotifyPropertyChanged, IRPData
    {
        public int client_id { get { return this.local_index; } }
        public int id = -1;
        public string player_id = "";

        public string game_id = "";

        public int creationGlobalMinute;
        public DateTime date;
        public int globalMinute;
        public int sort;
        public int minute;

        public RPConst.TYPES type_id;
        public int value;
        public RPConst.SUBTYPES subType_id;
        public int subValue;
        public int outsideFromGame;
        public int team_id;
        public int sent { get; set; }
        public int action { get; set; }
        /// <summary>
        /// jatekrész sorszáma 
        /// jatekrészek 
        /// 0 - gamestart
        /// 1 - initial before start
        /// first - 2
        /// 3 - after first
        /// second - 4
        /// 5- after second
        /// 6 - halftime
        /// 7 - after half time
        /// third - 8
        /// 9 - after third
        /// fourth - 10
        /// 11 - after fourth
        /// OT 12
        /// 13 - after 
        /// OT 14
        /// 15 - after 
        /// OT 16
        /// 17 - after 
        /// OT 18
        /// 19 - after 
        /// OT 20
        /// 21 - after OT
        /// OT 22
        /// 23 - after OT 
        /// </summary>
        public RPConst.GAME_SECTION section_index;

        /// <summary>
        /// Sections up to AFTER_SECOUND stay as they are, HALF_EXTRA and AFTER_HALF_EXTRA count as
        /// AFTER_SECOUND, and later sections drop by two so the halftime pair is skipped. The
        /// result is then halved with integer division. For example, THIRD (8) becomes 6 and gives
        /// 3, HALF_EXTRA (6) becomes 5 and gives 2, OT1 (12) gives 5, and GAME_START and
        /// BEFORE_START give 0.
        /// </summary>
        public int sectionIndex
        {
            get
            {
                RPConst.GAME_SECTION section = RPConst.GAME_SECTION.BEFORE_START;
                if (this.section_index <= RPConst.GAME_SECTION.AFTER_SECOUND)
                {
                    section = this.section_index;
                }
                else if (this.section_index >= RPConst.GAME_SECTION.AFTER_SECOUND && this.section_index <= RPConst.GAME_SECTION.AFTER_HALF_EXTRA)
                {
                    section = RPConst.GAME_SECTION.AFTER_SECOUND;
                }
                else if (this.section_index > RPConst.GAME_SECTION.AFTER_HALF_EXTRA)
                {
                    section = (RPConst.GAME_SECTION)(this.section_index - 2);
                }
                int sectionIndex2 = System.Convert.ToInt16(section) / 2;
                return sectionIndex2;
            }
        }

        /// <summary>
        /// Computes exactly the same value as sectionIndex. Neither is marked JsonIgnore, so both
        /// appear in json.
        /// </summary>
        public int period
        {
            get
            {
                RPConst.GAME_SECTION section = RPConst.GAME_SECTION.BEFORE_START;
                if (this.section_index <= RPConst.GAME_SECTION.AFTER_SECOUND)
                {
                    section = this.section_index;
                }
                else if (this.section_index >= RPConst.GAME_SECTION.AFTER_SECOUND && this.section_index <= RPConst.GAME_SECTION.AFTER_HALF_EXTRA)
                {
                    section = RPConst.GAME_SECTION.AFTER_SECOUND;
                }
                else if (this.section_index > RPConst.GAME_SECTION.AFTER_HALF_EXTRA)
                {
                    section = (RPConst.GAME_SECTION)(this.section_index - 2);
                }
                int sectionIndex2 = System.Convert.ToInt16(section) / 2;
                return sectionIndex2;
            }
        }

        /// <summary>
        /// Folds the section the same way as sectionIndex, but caps the result at 5 so every
        /// overtime shares one value. For example, OT2 (14) becomes 12, halves to 6 and is cut to
        /// 5.
        /// </summary>
        [JsonIgnore]
        public int sectionIndex2
        {
            get
            {
                RPConst.GAME_SECTION section = RPConst.GAME_SECTION.BEFORE_START;
                if (this.section_index <= RPConst.GAME_SECTION.AFTER_SECOUND)
                {
                    section = this.section_index;
                }
                else if (this.section_index >= RPConst.GAME_SECTION.AFTER_SECOUND && this.section_index <= RPConst.GAME_SECTION.AFTER_HALF_EXTRA)
                {
                    section = RPConst.GAME_SECTION.AFTER_SECOUND;
                }
                else if (this.section_index > RPConst.GAME_SECTION.AFTER_HALF_EXTRA)
                {
                    section = (RPConst.GAME_SECTION)(this.section_index - 2);
                }
                int sectionIndex2 = System.Convert.ToInt16(section) / 2;
                if (sectionIndex2 > 5)
                {
                    sectionIndex2 = 5;
                }
                return sectionIndex2;
            }
        }

        public int local_index;

        /// <summary>
        /// Set only on the fault templates in RPConst, to give their order. JsonIgnore keeps it out
        /// of json.
        /// </summary>
        [JsonIgnore]
        public int applicationOrder;

        public string playerIdentifier
        {
            get
            {
                return this.player_id;
            }
        }

        public string type
        {
            get
            {
                return this.type_id.ToString();
            }
        }

        public string subType
        {
            get
            {
                return this.subType_id.ToString();
            }
        }

        /// <summary>
        /// Reads App.cGame on every access, so it reflects whichever game is current at read time.
        /// </summary>
        [JsonIgnore]
        public RPGame game
        {
            get { return App.cGame; }
        }

        [JsonIgnore]
        public RPPlayer _player;
        /// <summary>
        /// Returns the first player in App.cGame.players whose playerId and team_id both match, and
        /// caches it in _player. When nothing matches, a new empty RPPlayer is returned without
        /// caching, so the lookup runs again on the next read. Once a player is cached, it is kept
        /// even if player_id or team_id later change.
        /// </summary>
        [JsonIgnore]
        public RPPlayer player
        {
            get
            {
                if (_player == null)
                {
                    _player = App.cGame.players.FirstOrDefault(a => a.playerId == player_id && a.team_id == this.team_id);
                }
                if (_player == null)
                {
                    return new RPPlayer();
                } else
                {
                    return _player;
                }
            }
        }

        /// <summary>
        /// Any team_id other than the current game's home_team_id counts as away.
        /// </summary>
        [JsonIgnore]
        public bool isHome
        {
            get
            {
                return this.team_id == game.home_team_id;
            }
        }

        /// <summary>
        /// For a home event, gives the jersey and the name separated by a space, with the jersey
        /// left out for coach types, so a coach shows as a leading space before the name. For an
        /// away event, gives an empty string.
        /// </summary>
        [JsonIgnore]
        public string getHomePlayer_string
        {
            get
            {
                return isHome ? ((player.isCoachType ? "" : player._jersey) + " " + player.playerName) : "";
            }
        }

        /// <summary>
        /// Dates are written to the minute, so seconds are dropped. eventText is not JsonIgnore'd,
        /// so it is computed during serialization and the loaded resources affect the output.
        /// </summary>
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

        /// <summary>
        /// Produces a short fault code. A positive subValue usually shows as its number, and
        /// otherwise a letter is used. Double fault maps subValue 1, 2 and 3 to T, U and D, shows
        /// larger values as numbers, and gives C at 0 or below. Offensive, technical and V faults
        /// ignore subValue. Any other subtype, scores included, yields -.
        /// </summary>
        [JsonIgnore]
        public string getShort
        {

            get
            {
                if (subType_id == RPConst.SUBTYPES.PERSONAL_FAULT)
                {
                    return subValue > 0 ? subValue.ToString() : "P";
                }
                if (subType_id == RPConst.SUBTYPES.DOUBLE_FAULT)
                {
                    if (subValue > 0)
                    {
                        if (subValue == 1)
                        {
                            return "T";
                        }
                        if (subValue == 2)
                        {
                            return "U";
                        }
                        if (subValue == 3)
                        {
                            return "D";
                        }
                        return subValue.ToString();
                    }
                    else
                    {
                        return "C";
                    }
                }
                if (subType_id == RPConst.SUBTYPES.DISQUALIFYING_FAULT)
                {
                    // Checks run left to right: 2 gives "2", -1 gives C, and 0 or any other
                    // non-positive value gives D.
                    return subValue > 0 ? subValue.ToString() : subValue == -1 ? "C" : "D";
                }
                if (subType_id == RPConst.SUBTYPES.OFFENSIVE_FAULT)
                {
                    return "O";
                }
                if (subType_id == RPConst.SUBTYPES.TECHNICAL_FAULT)
                {
                    return "T";
                }
                if (subType_id == RPConst.SUBTYPES.UNSPORTSMANLIKE_FAULT)
                {
                    return subValue > 0 ? subValue.ToString() : "U";
                }
                if (subType_id == RPConst.SUBTYPES.COACH_FAULT)
                {
                    if (subValue > 0)
                    {
                        return subValue.ToString();
                    }
                    else
                    {
                        return "C";
                    }
                }
                if (subType_id == RPConst.SUBTYPES.BENCH_FAULT)
                {
                    return subValue > 0 ? subValue.ToString() : subValue == -1 ? "C" : "B";
                }
                if (subType_id == RPConst.SUBTYPES.GD_FAULT)
                {
                    if (subValue > 0)
                    {
                        return subValue.ToString();
                    }
                    else
                    {
                        return "GD";
                    }
                }
                if (subType_id == RPConst.SUBTYPES.DM_FAULT)
                {
                    if (subValue > 0)
                    {
                        return subValue.ToString();
                    }
                    else
                    {
                        return "DM";
                    }
                }
                if (subType_id == RPConst.SUBTYPES.V_FAULT)
                {
                    return "V";
                }
                return "-";
            }
        }

        /// <summary>
        /// Picks the code by subtype alone and ignores subValue, except for subtype -1, which no
        /// SUBTYPES member uses. For that subtype the result is subValue with a dash appended only
        /// when it is 1, so 1 gives "1-" and 3 gives "3". V_FAULT and the score subtypes fall
        /// through to -.
        /// </summary>
        [JsonIgnore]
        public string getShortForHTML
        {

            get
            {
                if (subType_id == (RPConst.SUBTYPES)(-1))
                {
                    return subValue.ToString() + (subValue == 1 ? "-" : "");
                }
                if (subType_id == RPConst.SUBTYPES.PERSONAL_FAULT)
                {
                    return "P";
                }
                if (subType_id == RPConst.SUBTYPES.DOUBLE_FAULT)
                {
                    return "C";
                }
                if (subType_id == RPConst.SUBTYPES.DISQUALIFYING_FAULT)
                {
                    return "D";
                }
                if (subType_id == RPConst.SUBTYPES.OFFENSIVE_FAULT)
                {
                    return "O";
                }
                if (subType_id == RPConst.SUBTYPES.TECHNICAL_FAULT)
                {
                    return "T";
                }
                if (subType_id == RPConst.SUBTYPES.UNSPORTSMANLIKE_FAULT)
                {
                    return "U";
                }
                if (subType_id == RPConst.SUBTYPES.COACH_FAULT)
                {
                    return "C";
                }
                if (subType_id == RPConst.SUBTYPES.BENCH_FAULT)
                {
                    return "B";
                }
                if (subType_id == RPConst.SUBTYPES.GD_FAULT)
                {
                    return "GD";
                }
                if (subType_id == RPConst.SUBTYPES.DM_FAULT)
                {
                    return "DM";
                }
                return "-";
            }
        }

        /// <summary>
        /// Scores and faults look up a resource named after the subtype, and the other types look
        /// up one named after the type. When a score or fault key is missing, the result is empty.
        /// When another type's key is missing, its enum name is returned, for example TIMEOUT.
        /// </summary>
        public string eventText
        {
            get
            {
                if (type_id == RPConst.TYPES.SCORE || type_id == RPConst.TYPES.FAULT)
                {
                    Application.Current.Resources.TryGetValue(subType_id.ToString(), out object eventTextType);

                    // Appends " :" and T, U or D for subValue 1 to 3. Any other positive subValue
                    // appends " :" with nothing after it.
                    if (subType_id == RPConst.SUBTYPES.DOUBLE_FAULT)
                    {
                        string Part = "";
                        if (subValue == 1) Part = "T";
                        if (subValue == 2) Part = "U";
                        if (subValue == 3) Part = "D";

                        return eventTextType == null ? "" : eventTextType.ToString() + (subValue > 0 ? " :" + Part : "");
                    }

                    // Checks in order. A positive value gives the text, " + " and the value;
                    // otherwise a positive subValue gives the text, ": " and the subValue;
                    // otherwise the text alone. For example, a personal fault with value 0 and
                    // subValue 2 gives its text followed by ": 2".
                    return value > 0 ? eventTextType == null ? "" : eventTextType.ToString() + " + " + value.ToString() : subValue > 0 ? eventTextType == null ? "" : eventTextType.ToString() + ": " + subValue.ToString() : eventTextType == null ? "" : eventTextType.ToString();

                }
                else
                {                    
                    Application.Current.Resources.TryGetValue(type_id.ToString(), out object eventTextType);

                    return eventTextType == null ? type_id.ToString() : eventTextType.ToString();
                }
            }
        }

        [JsonIgnore]
        public string getHomeEvent_string
        {
            get
            {
                return isHome ? this.eventText : "";
            }
        }

        /// <summary>
        /// Returns a fixed hex string for each of the cases 1 to 5. A result of 0, which covers
        /// GAME_START and BEFORE_START, keeps the initial #000000. Because sectionIndex2 is capped
        /// at 5, all overtimes share case 5.
        /// </summary>
        [JsonIgnore]
        public string getSectionColor
        {
            get
            {
                string color = "#000000";
                switch (this.sectionIndex2)
                {
                    case 1: color = "#ff0000"; break;
                    case 2: color = "#000000"; break;
                    case 3: color = "#00ff00"; break;
                    case 4: color = "#0000ff"; break;
                    case 5: color = "#ffa600"; break;
                }
                return color;
            }
        }

        [JsonIgnore]
        public string getAwayPlayer_string
        {
            get
            {
                return isHome ? "" : ((player.isCoachType ? "" : player._jersey) + " " + player.playerName);
            }
        }

        [JsonIgnore]
        public string getAwayEvent_string
        {
            get
            {
                return isHome ? "" : this.eventText;
            }
        }
        [JsonIgnore]
        public string getMinute
        {
            get
            {
                return this.minute.ToString();
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// Makes a shallow copy: _player and the PropertyChanged handlers are shared with the
        /// original, and value fields are copied.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        /// <summary>
        /// Does nothing when no handler is attached, because of the null-conditional invoke.
        /// </summary>
        public void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
