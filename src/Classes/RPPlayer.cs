/*
 * Models a roster player or coach and exposes the per-game state the UI binds to. Most of that
 * state is not stored here. It is read from the RPPlayerInGame row in App.cGame.gamePlayers that
 * matches playerId and team_id, and the first setter that needs that row creates it. The rest
 * comes from App.cGame.events filtered by playerId. Setters write into that row, or add and delete
 * events through EventService, and then raise PropertyChanged for the dependent bound names so
 * images and button visibility refresh. Because coach keys and event lookups read App.cGame, a
 * current game must be set before these members are used.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ZenneBex.Services;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace ZenneBex.Classes
{
    public class RPPlayer : INotifyPropertyChanged, ICloneable
    {
        /// <summary>
        /// Sets team_id directly and leaves the cached _playerInGame unchanged, even though that
        /// row was matched on the earlier team id.
        /// </summary>
        public void setTeam_id(int value)
        {
            team_id = value;
        }
        /// <summary>
        /// Roster id for players; for coach roles the playerId setter overwrites it with a key
        /// derived from the game.
        /// </summary>
        public string id;
        public string name = "";
        public string nationality = "";
        public string position = "";
        public string type = "";
        public string birthdate2;
        public int height;
        public int weight;
        /// <summary>
        /// Used together with playerId to find the game row, and compared with the home team id in
        /// isHome to pick the side.
        /// </summary>
        public int team_id;
        public List<int> team_ids = new List<int>();
        [JsonIgnore]
        public string bday
        {
            get
            {
                // Returns the text before the first "-", so "ab-cd" yields "ab"; a value without
                // "-" is returned whole, and null gives an empty string.
                return  birthdate2 != null ?  birthdate2.Split(new string[1] { "-" }, StringSplitOptions.None)[0] : "";
            }
        }
        [JsonIgnore]
        public string playerName
        {
            get
            {
                object captainAbbr;
                // If the CaptainAbbr resource is missing, captainAbbr stays null and a captain's
                // name gets only a trailing space.
                App.AppResources.TryGetValue("CaptainAbbr", out captainAbbr);
                return name + (isCaptain ? (" " + captainAbbr?.ToString()) : "");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public bool isCoach;
        public bool isCoachAssistant;
        /// <summary>
        /// Coaches and assistants get a side-based key instead of their id, so both coach roles of
        /// one team share the same key.
        /// </summary>
        public string identifier { get {return isCoachType? (isHome? "home-coach":"away-coach") : id; } }
        public string playerId
        {
            get
            {
                // Coach roles have no roster id of their own. The key is built from the current
                // game id, team_id and a ".c" or ".ca" suffix, so game "g1", team 7, coach gives
                // "g1.7.c". Events and game rows are matched on this value.
                return isCoach ? App.cGame.id + "." + team_id.ToString() + ".c" : isCoachAssistant ? App.cGame.id + "." + team_id.ToString() + ".ca": id;
            }
            set
            {
                // For coach roles the incoming value is ignored and a derived key is stored in id
                // instead.
                if (isCoach)
                    id = App.cGame.id + "_" + team_id.ToString() + ".c";
                else if (isCoachAssistant)
                    id = App.cGame.id + "." + team_id.ToString() + ".ca";
                else
                    id = value;
            }
        }
        public string subName
        {
            get
            {
               // Coach roles show their localized role label from the app resources, or an empty
               // string if the resource is missing; players show their raw id.
               if( isCoach)
                {
                    object coach;
                    App.AppResources.TryGetValue("Coach", out coach);
                    return coach?.ToString() ?? "";
                }
                else if(isCoachAssistant)
                {
                    object coachAssistant;
                    App.AppResources.TryGetValue("CoachAssistant", out coachAssistant);
                    return coachAssistant?.ToString() ?? "";
                }
                else
                {
                    return id;
                }
            }
        }

        [JsonIgnore]
        public RPGame game { get { return App.cGame; } }
        /// <summary>
        /// Cached result of playerInGame; once a row is found it is kept even if App.cGame or
        /// team_id later change.
        /// </summary>
        public RPPlayerInGame _playerInGame;
        public RPPlayerInGame playerInGame {
            get
            {
                // The lookup runs only while nothing is cached, so a miss is retried on every read
                // and a hit is reused. Both player id and team id must match.
                if (_playerInGame == null && game != null && game.gamePlayers != null && game.gamePlayers.Count > 0)
                {
                    _playerInGame = game.gamePlayers.FirstOrDefault(a => a.player_id == playerId && a.team_id == team_id);
                }
                return _playerInGame;
            }
        }

        public int starter
        {
            get
            {
                if (playerInGame != null)
                    return playerInGame.starter;
                return 0;
            }
        }

        public bool isStarter
        {
            get
            {
                // A missing game row reads as not a starter.
                return playerInGame != null && playerInGame.starter == 1;
            }
            set
            {
                // Writing this or any of the flags below first creates a game row if none exists,
                // so the write has somewhere to go.
                if (playerInGame == null)
                    createGmaePlayer();

                // Stored as 1 or 0 in the row; the second notification refreshes the bound starter
                // image.
                playerInGame.starter = value ? 1 : 0;
                OnPropertyChanged("isStarter");
                OnPropertyChanged("getStarterImg");
            }
        }

        public bool isAppear
        {
            get
            {
                // A new row has appeared set to 1, so creating a row through another setter makes
                // this read true.
                return playerInGame != null && playerInGame.appeared == 1;
            }
            set
            {
                if (playerInGame == null)
                    createGmaePlayer();

                playerInGame.appeared = value ? 1 : 0;
                OnPropertyChanged("isAppear");
                OnPropertyChanged("getAppearImg");
            }
        }
        public bool isOnFieldDuringTheGame
        {
            get
            { 
                // True if this player has a FIELD event in any section, unlike onField, which
                // limits the search by section for some match types.
                return playerOthers.FirstOrDefault(a=>a.type_id == RPConst.TYPES.FIELD)  != null;
            }
        }
        public bool manualGD
        {
            get
            {
                // A single fault or fight event with the GD_FAULT subtype is enough for GD to
                // return true, whatever the counts.
                return playerFauls.FirstOrDefault(a=>a.subType_id == RPConst.SUBTYPES.GD_FAULT) != null;
            }
        }

        public int sent { get; set; }

        public int onField
        {
            get
            {
                // Coach roles always count as on the field.
                if (isCoachType)
                    return 1;
                if (game != null)
                {
                    // For NORMAL and U20, one FIELD event anywhere in the game is enough.
                    if (game.matchType == RPConst.MATCH_TYPE.NORMAL || game.matchType == RPConst.MATCH_TYPE.U20)
                    {
                        var df = playerOthers.FirstOrDefault(a => a.type_id == RPConst.TYPES.FIELD);
                        if (df == null)
                        {
                            return 0;
                        }
                        return 1;
                    }
                    else if (game.matchType == RPConst.MATCH_TYPE.U14)
                    {
                        // For U14: while the current section index is at most 3, a FIELD event in
                        // any section up to 3 counts. Above 5, any FIELD event counts. In sections
                        // 4 and 5 only an event in the current section counts, so current section
                        // 4 with an event only in section 3 gives 0.
                        if ((int)App.cGame.csection_index <= 3)
                        {
                            var df = playerOthers.FirstOrDefault(a => a.type_id == RPConst.TYPES.FIELD && (int)a.section_index <= 3);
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
                                var df = playerOthers.FirstOrDefault(a => a.type_id == RPConst.TYPES.FIELD);

                                if (df == null)
                                {
                                    return 0;
                                }
                                return 1;
                            }
                            else
                            {
                                var df = playerOthers.FirstOrDefault(a => a.type_id == RPConst.TYPES.FIELD && a.section_index == App.cGame.csection_index);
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
                        // Same as U14 but without the case above 5, so every section after 3 needs
                        // its own FIELD event.
                        if ((int)App.cGame.csection_index <= 3)
                        {
                            var df = playerOthers.FirstOrDefault(a => a.type_id == RPConst.TYPES.FIELD && (int)a.section_index <= 3);
                            if (df == null)
                            {
                                return 0;
                            }
                            return 1;
                        }
                        else
                        {
                            var df = playerOthers.FirstOrDefault(a => a.type_id == RPConst.TYPES.FIELD && a.section_index == App.cGame.csection_index);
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
            set
            {
                // The setter only adds or removes FIELD events through EventService; the value
                // read back is recomputed from those events.
                if (game != null)
                {
                    if (game.matchType == RPConst.MATCH_TYPE.NORMAL || game.matchType == RPConst.MATCH_TYPE.U20)
                    {
                        // Section indexes of 2 or below are filed as FIRST; later sections are
                        // used as they are.
                        RPConst.GAME_SECTION csect = ((int)App.cGame.csection_index <= 2) ? RPConst.GAME_SECTION.FIRST : App.cGame.csection_index;
                        var df = playerOthers.FirstOrDefault(a => a.type_id == RPConst.TYPES.FIELD);

                        // An event is added only when none exists, and clearing deletes every
                        // FIELD event, so writing the same value twice has no further effect.
                        if (value == 1 && df == null)
                        {

                            EventService.addEvent(this, RPConst.TYPES.FIELD, csect);
                        }
                        else if (value == 0 && df != null)
                        {
                            EventService.deleteAllEvent(this, RPConst.TYPES.FIELD);
                        }
                    }
                    else
                    {
                        // For the other match types presence is per section: both the check and
                        // the delete are limited to csect, so FIELD events in other sections are
                        // kept.
                        RPConst.GAME_SECTION csect = ((int)App.cGame.csection_index <= 2) ? RPConst.GAME_SECTION.FIRST : App.cGame.csection_index;
                        var df = playerOthers.FirstOrDefault(a => a.type_id == RPConst.TYPES.FIELD && a.section_index == csect);

                        if (value == 1 && df == null)
                        {

                            EventService.addEvent(this, RPConst.TYPES.FIELD, csect);
                        }
                        else if (value == 0 && df != null)
                        {
                            EventService.deleteAllEvent(this, csect, RPConst.TYPES.FIELD);
                        }
                    }
                }
                // Notifies inField and the button-visibility flags that depend on it, then
                // broadcasts "updateEvents" through MessagingCenter so subscribers refresh.
                OnPropertyChanged("inField");
                OnPropertyChanged("ThreePTVisible");
                OnPropertyChanged("TwoPTVisible");
                OnPropertyChanged("OnePTVisible");
                OnPropertyChanged("FaultVisible");
                OnPropertyChanged("GoFieldVisible");
                MessagingCenter.Send<object>(this, "updateEvents");
            }
        }
        public int inGame
        {
            get
            {
                if (playerInGame != null)
                {
                    // Reading forces the row's ingame to 1 for coach roles; with no row, coach
                    // roles still read 1.
                    if (isCoachType)
                        playerInGame.ingame = 1;
                    return playerInGame.ingame;
                }
                return isCoachType ? 1 : 0;
            }
            set
            {
                if (playerInGame == null)
                    createGmaePlayer();
                // Coach roles cannot be taken out of the game: any value is stored as 1 for them.
                playerInGame.ingame = (isCoachType ? 1 : value);
                // Leaving the game also clears starter status and sets inField to false, which
                // deletes FIELD events through the onField setter.
                if (playerInGame.ingame == 0)
                {
                    isStarter = false;
                    inField = false;
                }
            }
        }
        public bool isInGame
        {
            get
            {
                // Coach roles read as in the game even without a row or with ingame 0.
                return playerInGame != null ? playerInGame.ingame == 1 || isCoachType : isCoachType;
            }
            set
            {
                if (playerInGame == null)
                    createGmaePlayer();
                // Only a non-coach given false gets 0; every other case stores 1.
                playerInGame.ingame = (!value && !isCoachType) ? 0 : 1;
                if (playerInGame.ingame == 0)
                {
                    isStarter = false;
                    inField = false;
                }
                OnPropertyChanged("isInGame");
                OnPropertyChanged("getStarterImg");
            }
        }
        public bool inField
        {
            get
            {
                // This is a view of onField; writing it goes through the onField setter, which
                // changes events rather than a stored flag.
                return onField == 1;
            }
            set
            {
                onField = value ? 1 : 0;
                OnPropertyChanged("inField");
                OnPropertyChanged("isStarter");
                OnPropertyChanged("getStarterImg");
            }
        }
        [JsonIgnore]
        public bool inFieldAndPlayer
        {
            get
            {
                return inField && isPlayer;
            }
        }
        [JsonIgnore]
        public int badgeCount
        {
            get
            {
                // Coach roles get 3 badges, players 5.
                return isCoachType ? 3 : 5;
            }
        }
        [JsonIgnore]
        public bool inFieldAndPlayerInSection
        {
            get
            {
                // Requires an active period on App.cGame; KANGO games also accept the HALF_EXTRA
                // section.
                return inField && isPlayer && (App.cGame.isActivePeriod || (App.cGame.matchType == RPConst.MATCH_TYPE.KANGO && (App.cGame.csection_index == RPConst.GAME_SECTION.HALF_EXTRA || App.cGame.csection_index == RPConst.GAME_SECTION.HALF_EXTRA)));
            }
        }

        public int captain
        {
            get
            {
                if (playerInGame != null)
                    return playerInGame.captain;
                return 0;
            }
        }
        public bool isCaptain
        {
            get
            {
                // A missing game row reads as not captain, and playerName then adds no captain
                // marker.
                return playerInGame != null && playerInGame.captain == 1;
            }
            set
            {
                if (playerInGame == null)
                    createGmaePlayer();
                playerInGame.captain = value ? 1 : 0;
                OnPropertyChanged("isCaptain");
                OnPropertyChanged("getCaptainImg");
            }
        }

        [JsonIgnore]
        public bool isPlayer
        {
            get
            {
                // Anyone who is neither coach nor assistant counts as a player.
                return !isCoach && !isCoachAssistant;
            }
        }

        [JsonIgnore]
        public bool isCoachType
        {
            get
            {
                return isCoach || isCoachAssistant;
            }
        }

        [JsonIgnore]
        public string _jersey
        {
            get
            {
                // Reads "0" when there is no game row yet; writing creates the row and notifies
                // the jersey wrapper below.
                return playerInGame != null ? playerInGame.jersey : "0";
            }
            set
            {
                if (playerInGame == null)
                    createGmaePlayer();

                playerInGame.jersey = value;
                OnPropertyChanged("jersey");
            }
        }

        
        public string jersey
        {
            get
            {
                // Read-only, serialized counterpart of the JsonIgnore'd _jersey; Newtonsoft.Json
                // writes it out but cannot set it on read because it has no setter.
                return _jersey;
            }
        }
        [JsonIgnore]
        public List<string> JNumbers
        {
            get
            {
                // Returns the app-wide list, so every player shares the same jersey number
                // choices.
                return App.JNumbers;
            }
        }
        [JsonIgnore]
        public bool ThreePTVisible
        {
            get
            {
                // Offered only for NORMAL, U20 and U14; those match types then use the same test
                // as TwoPTVisible.
                if (game.matchType == RPConst.MATCH_TYPE.NORMAL || game.matchType == RPConst.MATCH_TYPE.U20 || game.matchType == RPConst.MATCH_TYPE.U14)
                {
                    return inFieldAndPlayerInSection && !hasFight && App.cGame.csection_index != RPConst.GAME_SECTION.HALF_EXTRA && App.cGame.csection_index != RPConst.GAME_SECTION.AFTER_HALF_EXTRA && (int)App.cGame.csection_index > 2;
                }
                return false;
            }
        }
        [JsonIgnore]
        public bool TwoPTVisible
        {
            get
            {
                // Requires the player to be on the field in an active section, no fight event, a
                // section index above 2, and a section other than HALF_EXTRA or AFTER_HALF_EXTRA.
                return inFieldAndPlayerInSection && !hasFight && App.cGame.csection_index != RPConst.GAME_SECTION.HALF_EXTRA && App.cGame.csection_index != RPConst.GAME_SECTION.AFTER_HALF_EXTRA && (int)App.cGame.csection_index > 2;
            }
        }
        [JsonIgnore]
        public bool OnePTVisible
        {
            get
            {
                // Unlike the other score buttons, this one does not require an active period.
                // During HALF_EXTRA and AFTER_HALF_EXTRA any player qualifies, on the field or not
                // and with or without a fight.
                return (inFieldAndPlayer && (int)App.cGame.csection_index > 2 && !hasFight) || (isPlayer && (App.cGame.csection_index == RPConst.GAME_SECTION.HALF_EXTRA || App.cGame.csection_index == RPConst.GAME_SECTION.AFTER_HALF_EXTRA));
            }
        }
        [JsonIgnore]
        public Thickness playerTypeMargin
        {
            get
            {
                // Indents coach roles by 20 on the left.
                return isCoachType ? new Thickness(20, 0, 0, 0) : new Thickness(0); 
            }
        }
        [JsonIgnore]
        public bool FaultVisible
        {
            get
            {
                // Any fight event hides the fault button, whatever the section.
                return !hasFight;
            }
        }
        [JsonIgnore]
        public bool GoFieldVisible
        {
            get
            {
                // Offered only to players not yet on the field, under the same section and fight
                // limits as the score buttons.
                return (int)App.cGame.csection_index > 2 && !hasFight && !inField && isPlayer && App.cGame.csection_index != RPConst.GAME_SECTION.HALF_EXTRA && App.cGame.csection_index != RPConst.GAME_SECTION.AFTER_HALF_EXTRA;
            }
        }
        [JsonIgnore]
        public bool isHome { get { return App.cGame.home_team_id == team_id; } }
        [JsonIgnore]
        public bool TimeoutVisible
        {
            get
            {
                // Shown to coach roles during an active period while their side's timeout total
                // exceeds its in-section count: 2 against 1 shows the button, 2 against 2 hides
                // it.
                return isCoachType && App.cGame.isActivePeriod && (!isHome ? App.cGame.awayTimeouts > App.cGame.awayTimeoutInSectionCount : App.cGame.homeTimeouts > App.cGame.homeTimeoutInSectionCount);
            }
        }
        [JsonIgnore]
        public bool HCCVisible
        {
            get
            {
                // Shown only while the side's HCC counter is still 0.
                return isCoachType && App.cGame.isActivePeriod && (!isHome ? App.cGame.awayHCC == 0 : App.cGame.homeHCC == 0);
            }
        }
        [JsonIgnore]
        public int playerScore
        {
            get
            {
                // Sums the value of every SCORE event whose player has this playerId; coach roles
                // always get 0.
                return isPlayer? playerScores.ToList().Sum(a=>a.value) : 0;
            }
        }
        [JsonIgnore]
        public string playerScore_string
        {
            get
            {
                // 12 points give "P: 12"; coach roles get an empty string.
                return isPlayer ?   ("P: " + playerScore.ToString()) : "";
            }
        }
        [JsonIgnore]
        public IEnumerable<RPEvent> playerScores
        {
            get
            {
                // Matches on the event's player object, while playerFauls and playerOthers match
                // on player_id.
                return App.cGame.events.Where(a => a.player != null && a.player.playerId == playerId && a.type_id == RPConst.TYPES.SCORE);
            }
        }

        [JsonIgnore]
        public bool isDisqualified
        {
            get
            {
                return playerFauls.FirstOrDefault(a => a.subType_id == RPConst.SUBTYPES.DISQUALIFYING_FAULT) != null;
            }
        }
        [JsonIgnore]
        public bool isRed { get { return D || GD || hasFight || isOverpower; } }

        [JsonIgnore]
        public bool hasFight
        {
            get
            {
                return playerOthers.FirstOrDefault(a => a.type_id == RPConst.TYPES.FIGHT) != null;
            }
        }
        [JsonIgnore]
        public bool isOverpower
        {
            get
            {
                // Compared with App.playerMaxFaultCount using >=, so reaching the limit is enough.
                return faulCount >= App.playerMaxFaultCount;
            }
        }
        [JsonIgnore]
        public DateTime birthD
        {
            get
            {
                // Falls back to the current time when no birth date is stored; otherwise
                // DateTime.Parse throws on text it cannot parse.
                return string.IsNullOrEmpty(birthdate2)? DateTime.Now : DateTime.Parse(birthdate2);
            }
        }
        public string overage { get; set; }

        public bool isOverage {
            get
            {
                // True only for the exact string "1".
                return overage == "1";
            }
            set
            {

            }
        }

        [JsonIgnore]
        public int faulCount
        {
            get
            {
                // Counts fault and fight events except those with the V_FAULT subtype, so three
                // events of which one is V_FAULT give 2.
                return playerFauls.Count(a => a.subType_id != RPConst.SUBTYPES.V_FAULT);
            }
        }
        [JsonIgnore]
        public IEnumerable<RPEvent> playerFauls
        {
            get
            {
                // Includes FIGHT events as well as FAULT events, so fights count toward faulCount
                // and the GD checks.
                return App.cGame.events.Where(a => a.player_id == playerId &&
                (a.type_id == RPConst.TYPES.FAULT || a.type_id == RPConst.TYPES.FIGHT));
            }
        }

        [JsonIgnore]
        public IEnumerable<RPEvent> playerOthers
        {
            get
            {
                // Every event of this player that is neither FAULT nor SCORE, including FIELD and
                // FIGHT; all the FIELD lookups in this class search this set, so FIGHT appears
                // here and in playerFauls.
                return App.cGame.events.Where(a => a.player_id == playerId &&
                !(a.type_id == RPConst.TYPES.FAULT) && !(a.type_id == RPConst.TYPES.SCORE));
            }
        }
        [JsonIgnore]
        public bool GD
        {
            get
            {
                // A GD_FAULT decides the result before any counting.
                if (manualGD)
                {
                    return true;
                }
                else
                {
                    if (!isPlayer)
                    {
                        // For coach roles, two COACH_FAULTs give true, and so do three COACH_FAULT
                        // and BENCH_FAULT events together: one coach fault plus two bench faults
                        // make 3.
                        if (playerFauls.Count(a => a.subType_id == RPConst.SUBTYPES.COACH_FAULT) < 2)
                        {
                            return playerFauls.Count(a => a.subType_id == RPConst.SUBTYPES.COACH_FAULT || a.subType_id == RPConst.SUBTYPES.BENCH_FAULT) >= 3;
                        }
                        else
                        {
                            return true;
                        }
                    }
                    else
                    {
                        // For players, two events among TECHNICAL_FAULT, UNSPORTSMANLIKE_FAULT and
                        // DOUBLE_FAULT with subValue 1 or 2 give true; a DOUBLE_FAULT with any
                        // other subValue is not counted.
                        return playerFauls.Count(a => a.subType_id == RPConst.SUBTYPES.TECHNICAL_FAULT || a.subType_id == RPConst.SUBTYPES.UNSPORTSMANLIKE_FAULT || (a.subType_id == RPConst.SUBTYPES.DOUBLE_FAULT && (a.subValue == 1 || a.subValue == 2))) >= 2;
                    }
                }
            }
        }
        [JsonIgnore]
        public bool D
        {
            get
            {
                // Returns the same value as isDisqualified; isRed reads it.
                return isDisqualified;
            }
        }

        [JsonIgnore]
        public string startStatusHtml
        {
            get
            {
                // Builds one HTML table cell. Starters get a bordered circle, other players with a
                // FIELD event get a div whose class names that event's section, and everyone else
                // gets an empty div.
                string retVal = "<td style=\"text-align: center;\"";
                if (isStarter)
                {
                    // Inside this branch isStarter is true, so the X is always written.
                    retVal += " ><div class=\"circle-border period1\" style=\"border-color: #0000FF; width: 20px; margin: auto;\">"+ (isStarter || isOnFieldDuringTheGame ? "X" : "") + "</div></td>";
                }
                else
                {
                    var egg = playerOthers.FirstOrDefault(a => a.type_id == RPConst.TYPES.FIELD);

                    if (egg != null)
                    {
                        // A FIELD event makes isOnFieldDuringTheGame true, so X is written here
                        // too; a sectionIndex2 of 3 gives class "period3".
                        retVal += "><div class=\"period"+ egg.sectionIndex2+"\">"+ (isStarter || isOnFieldDuringTheGame ? "X" : "") + "</div></td>";
                    }
                    else 
                    {
                        retVal += "><div></div></td>";
                    }
                }
                return retVal;
            }
        }
        /// <summary>
        /// Adds a row to the current game with defaults: jersey is "" for coach roles and "0" for
        /// players, and ingame and appeared keep the RPPlayerInGame defaults. Nothing is cached
        /// yet, so the next playerInGame read finds the new row by playerId and team_id.
        /// </summary>
        void createGmaePlayer()
        {
            RPPlayerInGame _player = new RPPlayerInGame()
            {
                player_id = playerId,
                team_id = team_id,
                captain = 0,
                jersey = isCoachType ? "" : "0",
                starter = 0,
                type = "",
                wasFighting = 0
            };
            game.gamePlayers.Add(_player);
            OnPropertyChanged("jersey");
            OnPropertyChanged("inField");
            OnPropertyChanged("isCaptain");
            OnPropertyChanged("getStarterImg");
            OnPropertyChanged("getCaptainImg");
        }
        [JsonIgnore]
        public string getStarterImg
        {
            get
            {
                // On UWP images are resolved under the Assets folder; other platforms use the bare
                // file name. The two image properties below follow the same rule.
                if (Device.RuntimePlatform == "UWP")
                {
                    return isStarter ? "Assets/StarterMark.png" : "Assets/StarterMarkDisabled.png";
                }
                else
                {
                    return isStarter ? "StarterMark.png" : "StarterMarkDisabled.png";
                }
            }
        }
        [JsonIgnore]
        public string getAppearImg
        {
            get
            {
                if (Device.RuntimePlatform == "UWP")
                {
                    return isAppear ? "Assets/StarterMark.png" : "Assets/StarterMarkDisabled.png";
                }
                else
                {
                    return isAppear ? "StarterMark.png" : "StarterMarkDisabled.png";
                }
            }
        }
        [JsonIgnore]
        public string getCaptainImg
        {
            get
            {
                if (Device.RuntimePlatform == "UWP")
                {
                    return isCaptain ? "Assets/CaptainMark.png" : "Assets/CaptainMarkDisabled.png";
                }
                else
                {
                    return isCaptain ? "CaptainMark.png" : "CaptainMarkDisabled.png";
                }
            }
        }
        [JsonIgnore]
        public string playerSelectorColor { get { return isOverage ? "#0022BB" : "#000000"; } }
        [JsonIgnore]
        public string playerDisplayColor { get {return isRed? "#FF0000" : playerExistLastPeriod ? "#0022BB" :  "#000000"; } }
        [JsonIgnore]
        public bool playerExistLastPeriod
        {
            get
            {
                // Only for U14, U11 and KANGO. In period 2, a FIELD event from any earlier period
                // counts; in period 4, only one from period 3 counts; every other period gives
                // false.
                return (App.cGame.matchType == RPConst.MATCH_TYPE.U14 || App.cGame.matchType == RPConst.MATCH_TYPE.U11 || App.cGame.matchType == RPConst.MATCH_TYPE.KANGO)? playerOthers.Any(a=> a.type_id == RPConst.TYPES.FIELD && ((a.period < App.cGame.cperiod && App.cGame.cperiod == 2)|| ((a.period+1) ==  App.cGame.cperiod && App.cGame.cperiod == 4) )) : false;
            }
        }
        [JsonIgnore]
        public string playerSubNameDisplaycolor { get { return isRed ? "#FF0000" : "Gray"; } }

        public object Clone()
        {
            // MemberwiseClone is shallow: the clone shares team_ids, the cached _playerInGame row
            // and the PropertyChanged subscribers.
            return this.MemberwiseClone();
        }
        public void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
