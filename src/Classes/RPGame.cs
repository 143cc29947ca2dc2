/*
 * Holds one game's record: its officials, signatures, scores, section state and event list. From
 * these it derives the values that a bound view shows. Team, player, referee and area lookups read
 * the shared league in App.cleague. Several caches (teams, home, away, players, homePlayers,
 * awayPlayers, game_name, date_string) fill on first read and are never reset here. The current
 * section index is the central state: the period number, minute, timeout allowance, per-section
 * event list and score columns all derive from it, and its setter raises change notices for many
 * of them. The json property writes the object with Newtonsoft.Json, leaving out members marked
 * JsonIgnore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.ComponentModel;
using Xamarin.Forms;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using ZenneBex.Services;

namespace ZenneBex.Classes
{
    public class RPGame : INotifyPropertyChanged, IRPData
    {

        /// <summary>
        /// Finds a public property by name through reflection and reads it. Public fields such as
        /// league_id are not properties, so asking for them, or for any unknown name, yields the
        /// string "null" rather than a null reference.
        /// </summary>
        public object this[string propertyName]
        {
            get
            {
                var property = GetType().GetProperty(propertyName);
                if (property == null) return "null";
                return property.GetValue(this, null);
            }
        }

        public string id { get; set; }
        public string league_id = "";
        /// <summary>
        /// Kept as text; area_id parses it to a number and writes numbers back into it as text.
        /// </summary>
        public string areid = "";
        public DateTime date { get; set; }
        public string game_end_date { get; set; }
        public string inspector { get; set; }
        /// <summary>
        /// Ids into the league's referee list. Each has a matching lookup property further down
        /// that searches App.cleague.referees by refereeid on every read.
        /// </summary>
        public string refid1 = "", refid2 = "", refid3 = "";
        public string statid1 = "", statid2 = "";
        public string vidrefid = "";
        public string conductorid = "";
        public string scorekeeperid = "";
        public string scorekeeperAssistantid = "";
        public string timekeeperid = "";
        public string timekeeper24id = "";
        /// <summary>
        /// Gates the fallback in activeMatchType: while this is false and no value has been set
        /// explicitly, activeMatchType returns null.
        /// </summary>
        public bool typeSelected { get; set; } = false;
        public string venue { get; set; }

        public string creator { get; set; }

        public string homeCoach { get; set; }
        public string homeCoachAssistant { get; set; }
        public string awayCoach { get; set; }
        public string awayCoachAssistant { get; set; }


        /// <summary>
        /// The backing field is public, so Newtonsoft.Json writes both this property and
        /// _homeCoachSignature. Only the property setter raises the change notice for bound views.
        /// </summary>
        public string homeCoachSignature { get { return _homeCoachSignature; } set { _homeCoachSignature = value; OnPropertyChanged("homeCoachSignature"); } }
        public string _homeCoachSignature = "";

        /// <summary>
        /// Used to resolve home, away, teams and the player lists from the league. Those results
        /// are cached, so changing an id after the first read does not change them.
        /// </summary>
        public int home_team_id;
        public int away_team_id;

        /// <summary>
        /// Holds the cperiod numbers for which a team fault warning exists;
        /// cperiodHasHomeFaultWarning and cperiodHasAwayFaultWarning test membership. This is not
        /// serialized, so the list starts empty after loading.
        /// </summary>
        [JsonIgnore]
        public List<int> homePeriodFaultWarnings = new List<int>();
        [JsonIgnore]
        public List<int> awayPeriodFaultWarnings = new List<int>();


        public string awayCoachSignature { get { return _awayCoachSignature; } set { _awayCoachSignature = value; OnPropertyChanged("awayCoachSignature"); } }

        public string _awayCoachSignature = "";



        public string ref1Signature { get { return _ref1Signature; } set { _ref1Signature = value; OnPropertyChanged("ref1Signature"); } }
        public string ref2Signature { get { return _ref2Signature; } set { _ref2Signature = value; OnPropertyChanged("ref2Signature"); } }
        public string ref3Signature { get { return _ref3Signature; } set { _ref3Signature = value; OnPropertyChanged("ref3Signature"); } }

        public string _ref1Signature = "";
        public string _ref2Signature = "";
        public string _ref3Signature = "";


        public string protSignature { get { return _protSignature; } set { _protSignature = value; OnPropertyChanged("protSignature"); } }

        public string _protSignature = "";



        public string skeeperSignature { get { return _skeeperSignature; } set { _skeeperSignature = value; OnPropertyChanged("skeeperSignature"); } }
        public string skeeperAssSignature { get { return _skeeperAssSignature; } set { _skeeperAssSignature = value; OnPropertyChanged("skeeperAssSignature"); } }
        public string tkeeperSignature { get { return _tkeeperSignature; } set { _tkeeperSignature = value; OnPropertyChanged("tkeeperSignature"); } }
        public string tkeeperAssSignature { get { return _tkeeperAssSignature; } set { _tkeeperAssSignature = value; OnPropertyChanged("tkeeperAssSignature"); } }



        public string _skeeperSignature = "";
        public string _skeeperAssSignature = "";
        public string _tkeeperSignature = "";
        public string _tkeeperAssSignature = "";


        [JsonIgnore]
        private string _activeMatchTpye;
        [JsonIgnore]
        public string activeMatchType { get { return _activeMatchTpye ?? (typeSelected ? Convert.ToString((RPConst.MATCH_TYPE_NAMES)matchType) : null); } set { _activeMatchTpye = value; OnPropertyChanged("activeMatchType"); } }

        public string pdfLocation { get; set; }

        public int sent { get; set; } = 0;
        public bool changed = false;

        public bool live { get; set; } = false;

        public bool offlineMode { get; set; } = false;
        public int status = 0;
        /// <summary>
        /// A value of 1 marks the home side and 2 the away side for the title colours below; any
        /// other value highlights neither.
        /// </summary>
        public int possessionTeam { get; set; } = 0;

        public bool _gameStartSelectedTeamHome = true;
        public bool gameStartSelectedTeamHome { get => _gameStartSelectedTeamHome; set { _gameStartSelectedTeamHome = value; } }


        /// <summary>
        /// Setting a score also raises scoreString, so the combined score text refreshes together
        /// with the number.
        /// </summary>
        public int home_score { get => _home_score; set { _home_score = value; OnPropertyChanged("home_score"); OnPropertyChanged("scoreString"); } }
        [JsonIgnore]
        public string home_score_s { get { if (IsEnd) { if (isForfeit == 1) { return forfeit_homeScore.ToString(); } else { return _home_score.ToString(); } } else return "";} }

        public int away_score { get => _away_score; set { _away_score = value; OnPropertyChanged("away_score"); OnPropertyChanged("scoreString"); } }
        [JsonIgnore]
        public string away_score_s { get { if (IsEnd) { if (isForfeit == 1) { return forfeit_awayScore.ToString(); } else { return _away_score.ToString(); } } else return ""; } }


        public string identifier
        {
            get
            {
                return id;
            }
        }

        public int? dna_team_id { get; set; }

        /// <summary>
        /// Only the value 1 counts as a forfeit in the checks below. On a tied forfeit score,
        /// forfeit_wteam_is_home uses 1 for home and -1 for away.
        /// </summary>
        public int isForfeit { get; set; }
        public int forfeit_homeScore { get; set; }
        public int forfeit_awayScore { get; set; }
        public int forfeit_wteam_is_home { get; set; }
        public RPConst.MATCH_TYPE matchType = RPConst.MATCH_TYPE.NORMAL;
        public string comment { get; set; }

        /// <summary>
        /// Backing store for events. The field is marked JsonIgnore, so the events property is what
        /// Newtonsoft.Json writes and reads.
        /// </summary>
        [JsonIgnore]
        public ObservableCollection<RPEvent> _events = new ObservableCollection<RPEvent>();

        public List<RPPlayerInGame> gamePlayers = new List<RPPlayerInGame>();

        [JsonIgnore]
        private string _game_name = "";
        [JsonIgnore]
        private string _date_string = "";

        /// <summary>
        /// Scores are serialized through the home_score and away_score properties, not through
        /// these backing fields.
        /// </summary>
        [JsonIgnore]
        public int _home_score = 0;
        [JsonIgnore]
        public int _away_score = 0;

        /// <summary>
        /// Negation of offlineMode, recomputed on each read. offlineMode raises no notice, so a
        /// binding sees a change here only when it reads the value again.
        /// </summary>
        [JsonIgnore]
        public bool notOfflineMode
        {
            get
            {
                return !offlineMode;
            }
        }

        [JsonIgnore]
        public bool typeNotSelected
        {
            get
            {
                return !typeSelected;
            }
        }

        [JsonIgnore]
        public string sendStatistic
        {
            get
            {
                // Reads the app-wide sender pool, not just this game, and shows "sent/total"
                // counts. For example, 3 sent and 1 pending gives "3/4".
                return (App.dataSenderPool.needToSends.Where(a => a.Value.sended).Count().ToString() + "/" + App.dataSenderPool.needToSends.Count.ToString());

            }
        }

        [JsonIgnore]
        public bool cperiodHasHomeFaultWarning
        {
            // True when the current period is in the warning list. Because cperiod follows
            // csection_index, the result changes as the game moves between sections.
            get { return homePeriodFaultWarnings.Contains(cperiod); }
        }

        [JsonIgnore]
        public bool cperiodHasAwayFaultWarning
        {
            get { return awayPeriodFaultWarnings.Contains(cperiod); }
        }


        /// <summary>
        /// Read-only number of matchType; as a public property without JsonIgnore, it is written
        /// into the JSON beside matchType.
        /// </summary>
        public int matchType_number
        {
            get
            {
                return (int)matchType;
            }
        }

        [JsonIgnore]
        List<RPTeam> _teams = null;
        public System.Collections.Generic.List<RPTeam> teams
        {
            get
            {
                // The list is cached only once the league and its team list exist; until then each
                // read returns null and tries again. After caching, it stays fixed even if the
                // team ids change.
                if (_teams == null && App.cleague != null && App.cleague.teams != null)
                {
                    _teams = App.cleague.teams.Where(a => a.id == home_team_id || a.id == away_team_id).ToList();
                }
                return _teams;
            }
        }

        public ObservableCollection<RPEvent> events { get => _events; set => _events = value; }
        /// <summary>
        /// Builds a new collection on every read from the events whose section_index equals the
        /// current section. Before OT1, FIELD events are dropped; from OT1 on, all types are kept.
        /// The result is ordered by minute, then sort, then date. Because it is a copy, adding to
        /// it does not change events, and a view sees new items only after a notice for this name.
        /// </summary>
        [JsonIgnore]
        public ObservableCollection<RPEvent> _cSectionEvents { get { return new ObservableCollection<RPEvent>(_events.Where(a => a.section_index == csection_index && ((csection_index < RPConst.GAME_SECTION.OT1 && a.type_id != RPConst.TYPES.FIELD) || csection_index >= RPConst.GAME_SECTION.OT1)).OrderBy(a => a.minute).ThenBy(a => a.sort).ThenBy(a => a.date)); } }
        [JsonIgnore]
        public ObservableCollection<RPEvent> cSectionEvents { get { return _cSectionEvents; } }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name. Names are passed as strings throughout the
        /// class, so renaming a property means changing every notice that uses its name.
        /// </summary>
        public void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Turns the section index into a period number. Sections come in pairs (play, then break),
        /// and integer division by 2 gives the period. Everything up to GAME_START is treated as
        /// GAME_START. The sections from SECOUND to AFTER_SECOUND fold onto AFTER_SECOUND.
        /// Sections after AFTER_SECOUND are shifted back by 2 to skip the two half-time extra
        /// sections, so the later periods keep counting on from there.
        /// </summary>
        public int cperiod
        {
            get
            {


                // An index above AFTER_FIRST but below SECOUND matches no branch, so it keeps this
                // starting value.
                RPConst.GAME_SECTION s = RPConst.GAME_SECTION.BEFORE_START;

                if (csection_index <= RPConst.GAME_SECTION.GAME_START)
                {
                    s = RPConst.GAME_SECTION.GAME_START;
                }
                else if (csection_index <= RPConst.GAME_SECTION.AFTER_FIRST)
                {
                    s = csection_index;
                }
                else if (csection_index >= RPConst.GAME_SECTION.SECOUND && csection_index <= RPConst.GAME_SECTION.AFTER_SECOUND)
                {
                    s = RPConst.GAME_SECTION.AFTER_SECOUND;
                }
                else if (csection_index > RPConst.GAME_SECTION.AFTER_SECOUND)
                {
                    s = (RPConst.GAME_SECTION)((int)csection_index - 2);
                }

                // Integer division gives an even index and the odd index after it the same number;
                // for example, 6 and 7 both give 3.
                return Convert.ToInt16(s) / 2;

            }
        }

        /// <summary>
        /// Adds the minutes of the finished periods to the minute within this one. For example,
        /// with App.quarterMinute at 10, period 3 and quarterMinute 4, the result is 2 × 10 + 4 =
        /// 24.
        /// </summary>
        public int currentMinute { get { return (cperiod - 1) * App.quarterMinute + quarterMinute; } }

        [JsonIgnore]
        public int _quarterMinute = 0;
        /// <summary>
        /// Also raises homeTimeouts and awayTimeouts, because those allowances compare
        /// currentMinute against a late fourth-period threshold.
        /// </summary>
        public int quarterMinute { get => _quarterMinute; set { _quarterMinute = value; OnPropertyChanged("quarterMinute"); OnPropertyChanged("minuteString"); OnPropertyChanged("currentMinute"); OnPropertyChanged("homeTimeouts"); OnPropertyChanged("awayTimeouts"); } }

        public RPConst.GAME_SECTION _csection_index = RPConst.GAME_SECTION.GAME_START;
        /// <summary>
        /// Raises notices for everything derived from the section: the names, minute, active flag,
        /// the section event list under both names, the game state and the timeout allowances. The
        /// score columns and fault counts are not in this list, so views bound to them need another
        /// refresh.
        /// </summary>
        public RPConst.GAME_SECTION csection_index { get { return _csection_index; } set { _csection_index = value; OnPropertyChanged("csection_index"); OnPropertyChanged("quarterName"); OnPropertyChanged("quarterShortName"); OnPropertyChanged("currentMinute"); OnPropertyChanged("isActivePeriod"); OnPropertyChanged("_cSectionEvents"); OnPropertyChanged("cSectionEvents"); OnPropertyChanged("getGameState"); OnPropertyChanged("homeTimeouts"); OnPropertyChanged("awayTimeouts"); } }

        /// <summary>
        /// Reads areid as a number; empty or non-numeric text gives 0, since TryParse writes 0 on
        /// failure. Setting it stores the number as text and refreshes the area name and the
        /// details check.
        /// </summary>
        public int area_id { get { int i; int.TryParse(areid, out i); return i; } set { areid = value.ToString(); OnPropertyChanged("area_id"); OnPropertyChanged("area_string"); OnPropertyChanged("gameDetailsValid"); } }

        [JsonIgnore]
        public string area_string
        {
            get
            {
                // Needs App.cleague to be loaded. An id with no matching area gives an empty name,
                // which makes gameDetailsValid false.
                var area = App.cleague.areas.FirstOrDefault(a => a.areid == area_id);
                if (area != null) { return area.arename; } else { return ""; }
            }
            set
            {
                // The setter takes a numeric id as text, not an area name; int.Parse throws on
                // anything else.
                area_id = int.Parse(value);
            }
        }

        [JsonIgnore]
        private RPTeam _home = null;
        [JsonIgnore]
        public RPTeam home { get { if (App.cleague != null && _home == null && App.cleague.teams != null) _home = App.cleague.teams.FirstOrDefault(a => a.id == home_team_id); return _home; } }
        [JsonIgnore]
        private RPTeam _away = null;
        [JsonIgnore]
        public RPTeam away { get { if (App.cleague != null && _away == null && App.cleague.teams != null) _away = App.cleague.teams.FirstOrDefault(a => a.id == away_team_id); return _away; } }


        [JsonIgnore]
        public string home_name
        {
            get
            {
                if (home != null)
                {
                    return home.name;
                }

                return "";
            }
        }
        [JsonIgnore]
        public string away_name
        {
            get
            {
                if (away != null)
                {
                    return away.name;
                }

                return "";
            }
        }

        [JsonIgnore]
        public string game_name
        {
            get
            {
                // Cached only after both teams resolve. Until then it returns the empty string and
                // tries again on the next read.
                if (string.IsNullOrEmpty(_game_name) && away != null && home != null)
                {
                    _game_name = home.name + " - " + away.name;
                }
                return _game_name;
            }
        }

        [JsonIgnore]
        public string date_string
        {
            get
            {
                // Converts date from UTC to a fixed named zone and caches the formatted text. If
                // that zone cannot be found on the platform, the lookup exception is swallowed and
                // the first system zone is used instead.
                if (string.IsNullOrEmpty(_date_string))
                {
                    var zone = TimeZoneInfo.GetSystemTimeZones().FirstOrDefault();
                    try
                    {
                        zone = TimeZoneInfo.FindSystemTimeZoneById("Europe/Budapest");
                    }
                    catch
                    {
                    }
                    // An invalid time returns empty without caching, so the next read tries the
                    // conversion again.
                    if (zone.IsInvalidTime(date)) return "";
                    var localDate = TimeZoneInfo.ConvertTimeFromUtc(date, zone);
                    _date_string = localDate.ToString("yyyy-MM-dd HH:mm");
                }
                return _date_string;
            }
        }

        [JsonIgnore]
        public string date_s
        {
            get
            {
                // Uses the same zone choice as date_string but is not cached, so each read repeats
                // the zone lookup and conversion. It returns only the date part.
                var zone = TimeZoneInfo.GetSystemTimeZones().FirstOrDefault();
                try
                {
                    zone = TimeZoneInfo.FindSystemTimeZoneById("Europe/Budapest");
                }
                catch
                {
                }
                if (zone.IsInvalidTime(date)) return "";
                return TimeZoneInfo.ConvertTimeFromUtc(date, zone).ToString("yyyy-MM-dd");
            }
        }

        [JsonIgnore]
        public string time_s
        {
            get
            {
                // Returns the time-of-day part, computed the same way as date_s and also not
                // cached.
                var zone = TimeZoneInfo.GetSystemTimeZones().FirstOrDefault();
                try
                {
                    zone = TimeZoneInfo.FindSystemTimeZoneById("Europe/Budapest");
                }
                catch
                {
                }
                if (zone.IsInvalidTime(date)) return "";
                return TimeZoneInfo.ConvertTimeFromUtc(date, zone).ToString("HH:mm");
            }
        }

        [JsonIgnore]
        public string scoreString
        {
            get
            {
                // Unlike home_score_s, this does not wait for IsEnd: the forfeit flag switches the
                // text to the forfeit score at once.
                if (isForfeit == 1)
                {
                    return forfeit_homeScore.ToString() + " - " + forfeit_awayScore.ToString();
                }
                return home_score.ToString() + " - " + away_score.ToString();
            }
        }

        [JsonIgnore]
        public string minuteString
        {
            get
            {
                return quarterMinute.ToString();
            }
        }

        [JsonIgnore]
        List<RPPlayer> _players = null;
        [JsonIgnore]
        public System.Collections.Generic.List<RPPlayer> players
        {
            get
            {
                // Collects both teams' players from the league once and caches them; App.cleague
                // itself must already be set here. Distinct drops an entry listed twice, under
                // RPPlayer's equality. Without a league player list the cache becomes an empty
                // list and is never filled later.
                if (_players == null)
                {
                    if (App.cleague.players != null)
                    {
                        _players = App.cleague.players.Where(a => a.team_id == home_team_id).ToList();
                        _players.AddRange(App.cleague.players.Where(a => a.team_id == away_team_id).ToList());
                        _players = _players.Distinct().ToList();
                    }
                    else
                    {
                        _players = new List<RPPlayer>();
                    }
                }
                return _players;
            }
        }
        [JsonIgnore]
        public List<RPPlayer> _homePlayers = null;
        [JsonIgnore]
        public System.Collections.Generic.List<RPPlayer> homePlayers
        {
            get
            {
                if (_homePlayers == null)
                {
                    // Name-sorted home subset of players, cached on first read. The in-game lists
                    // below build on it.
                    _homePlayers = players.Where(a => a.team_id == home_team_id).OrderBy(a => a.name).ToList();
                }
                return _homePlayers;
            }
        }

        /// <summary>
        /// This property has no JsonIgnore, so Newtonsoft.Json writes this list into the game JSON
        /// as well.
        /// </summary>
        public System.Collections.Generic.List<RPPlayer> homePlayersInGame
        {
            get
            {
                if (homePlayers != null)
                {
                    // Builds a new list on every read of home members with inGame == 1. The order
                    // is: players first (hence descending, since true sorts after false), then
                    // non-assistants, then non-coaches, then jersey "00", then by jersey number,
                    // then on-field first. TryParse overwrites the 200 with 0 for a non-numeric
                    // jersey, so such a jersey sorts as 0. For example, players with jerseys "7",
                    // "00" and "12" come out as "00", "7", "12".
                    var hp = homePlayers.Where(a => a.inGame == 1).OrderByDescending(a => a.isPlayer).ThenBy(a => a.isCoachAssistant).ThenBy(a => a.isCoach).ThenBy(a => a._jersey != "00").ThenBy(a =>
                        {
                            int i = 200;
                            int.TryParse(a._jersey, out i);

                            return i;
                        }
                    ).ThenByDescending(a => a.inField).ToList();
                    return hp;
                }

                return null;
            }
        }
        [JsonIgnore]
        public List<RPPlayer> homeRealPlayersInGame
        {
            get
            {
                if (homePlayers != null)
                {
                    // Keeps only entries flagged isPlayer, so coaches drop out. It orders "00"
                    // first, then by the number in jersey (not _jersey), then on-field first.
                    var hp = homePlayers.Where(a => a.inGame == 1 && a.isPlayer).OrderBy(a => a.jersey != "00").ThenBy(a =>
                    {
                        int i = 200;
                        int.TryParse(a.jersey, out i);

                        return i;
                    }
                    ).ThenByDescending(a => a.inField).ToList();
                    return hp;
                }

                return null;
            }
        }


        /// <summary>
        /// Away counterpart of homePlayers, cached in _awayPlayers, which is declared further down.
        /// </summary>
        [JsonIgnore]
        public System.Collections.Generic.List<RPPlayer> awayPlayers
        {
            get
            {
                if (_awayPlayers == null)
                {
                    _awayPlayers = players.Where(a => a.team_id == away_team_id).OrderBy(a => a.name).ToList();
                }
                return _awayPlayers;
            }
        }

        /// <summary>
        /// Mirrors homePlayersInGame for the away side, with the same ordering and the same
        /// inclusion in the JSON.
        /// </summary>
        public System.Collections.Generic.List<RPPlayer> awayPlayersInGame
        {
            get
            {
                if (awayPlayers != null)
                {
                    var hp = awayPlayers.Where(a => a.inGame == 1).OrderByDescending(a => a.isPlayer).ThenBy(a => a.isCoachAssistant).ThenBy(a => a.isCoach).ThenBy(a => a._jersey != "00").ThenBy(a =>
                    {
                        int i = 200;
                        int.TryParse(a._jersey, out i);

                        return i;
                    }
                    ).ThenByDescending(a => a.inField).ToList();
                    return hp;
                }

                return null;
            }
        }

        [JsonIgnore]
        public System.Collections.Generic.List<RPPlayer> awayRealPlayersInGame
        {
            get
            {
                if (awayPlayers != null)
                {
                    // Mirrors homeRealPlayersInGame for the away side.
                    var hp = awayPlayers.Where(a => a.inGame == 1 && a.isPlayer).OrderBy(a => a.jersey != "00").ThenBy(a =>
                    {
                        int i = 200;
                        int.TryParse(a.jersey, out i);

                        return i;
                    }
                    ).ThenByDescending(a => a.inField).ToList();
                    return hp;
                }

                return null;
            }
        }

        [JsonIgnore]
        public List<RPPlayer> _awayPlayers = null;

        [JsonIgnore]
        public bool gameDetailsValid
        {
            get
            {
                // Requires an area, the first two referees, a scorekeeper and a timekeeper. ref1_s
                // and ref2_s return empty when no referee matches, so those ids must exist in the
                // league list. scorekeeper_s and timekeeper_s fall back to the raw id, so any
                // non-empty id passes. ref3, the statisticians and the other officials are not
                // checked.
                if (string.IsNullOrEmpty(area_string)) return false;
                if (string.IsNullOrEmpty(ref1_s)) return false;
                if (string.IsNullOrEmpty(ref2_s)) return false;
                if (string.IsNullOrEmpty(scorekeeper_s)) return false;
                if (string.IsNullOrEmpty(timekeeper_s)) return false;

                return true;
            }

        }

        [JsonIgnore]
        public bool coachesValid
        {
            get
            {
                // Checks only that both head coach names are non-empty; assistants and signatures
                // are not required.
                if (string.IsNullOrEmpty(homeCoach)) return false;
                if (string.IsNullOrEmpty(awayCoach)) return false;

                return true;
            }

        }

        /// <summary>
        /// Looked up on every read and never cached. Setting null keeps the old id but still raises
        /// the details notice; a non-null value stores only its refereeid.
        /// </summary>
        [JsonIgnore]
        public RPReferee ref1 { get { return App.cleague.referees.FirstOrDefault(a => a.refereeid == refid1); } set { if (value != null) { refid1 = value.refereeid; } OnPropertyChanged("gameDetailsValid"); } }

        /// <summary>
        /// Returns empty when no referee matches, unlike the later officials, which show the raw id
        /// instead. As a public property without JsonIgnore it is serialized, so writing JSON runs
        /// this lookup and needs App.cleague loaded.
        /// </summary>
        public string ref1_s { get { if (ref1 == null) return ""; return ref1.ref_name; } }

        [JsonIgnore]
        public RPReferee ref2 { get { return App.cleague.referees.FirstOrDefault(a => a.refereeid == refid2); } set { if (value != null) { refid2 = value.refereeid; } OnPropertyChanged("gameDetailsValid"); } }
        public string ref2_s { get { if (ref2 == null) return ""; return ref2.ref_name; } }

        [JsonIgnore]
        public RPReferee ref3 { get { return App.cleague.referees.FirstOrDefault(a => a.refereeid == refid3); } set { if (value != null) { refid3 = value.refereeid; } OnPropertyChanged("gameDetailsValid"); } }
        public string ref3_s { get { if (ref3 == null) return ""; return ref3.ref_name; } }

        [JsonIgnore]
        public RPReferee stat1 { get { return App.cleague.referees.FirstOrDefault(a => a.refereeid == statid1); } set { if (value != null) { statid1 = value.refereeid; } OnPropertyChanged("gameDetailsValid"); } }

        /// <summary>
        /// Falls back to the stored id when it matches no referee, so free text or an unknown id
        /// still shows.
        /// </summary>
        public string stat1_s { get { if (stat1 == null) return statid1; return stat1.ref_name; } }

        [JsonIgnore]
        public RPReferee stat2 { get { return App.cleague.referees.FirstOrDefault(a => a.refereeid == statid2); } set { if (value != null) { statid2 = value.refereeid; } OnPropertyChanged("gameDetailsValid"); } }
        public string stat2_s { get { if (stat2 == null) return statid2; return stat2.ref_name; } }

        [JsonIgnore]
        public RPReferee vidref { get { return App.cleague.referees.FirstOrDefault(a => a.refereeid == vidrefid); } set { if (value != null) { vidrefid = value.refereeid; } OnPropertyChanged("gameDetailsValid"); } }
        public string vidref_s { get { if (vidref == null) return vidrefid; return vidref.ref_name; } }

        [JsonIgnore]
        public RPReferee conductor { get { return App.cleague.referees.FirstOrDefault(a => a.refereeid == conductorid); } set { if (value != null) { conductorid = value.refereeid; } OnPropertyChanged("gameDetailsValid"); } }
        public string conductor_s { get { if (conductor == null) return conductorid; return conductor.ref_name; } }

        [JsonIgnore]
        public RPReferee scorekeeper { get { return App.cleague.referees.FirstOrDefault(a => a.refereeid == scorekeeperid); } set { if (value != null) { scorekeeperid = value.refereeid; } OnPropertyChanged("gameDetailsValid"); } }
        public string scorekeeper_s { get { if (scorekeeper == null) return scorekeeperid; return scorekeeper.ref_name; } }

        [JsonIgnore]
        public RPReferee scorekeeperAssistant { get { return App.cleague.referees.FirstOrDefault(a => a.refereeid == scorekeeperAssistantid); } set { if (value != null) { scorekeeperAssistantid = value.refereeid; } OnPropertyChanged("gameDetailsValid"); } }
        public string scorekeeperAssistant_s { get { if (scorekeeperAssistant == null) return scorekeeperAssistantid; return scorekeeperAssistant.ref_name; } }

        [JsonIgnore]
        public RPReferee timekeeper { get { return App.cleague.referees.FirstOrDefault(a => a.refereeid == timekeeperid); } set { if (value != null) { timekeeperid = value.refereeid; } OnPropertyChanged("gameDetailsValid"); } }
        public string timekeeper_s { get { if (timekeeper == null) return timekeeperid; return timekeeper.ref_name; } }

        [JsonIgnore]
        public RPReferee timekeeper24 { get { return App.cleague.referees.FirstOrDefault(a => a.refereeid == timekeeper24id); } set { if (value != null) { timekeeper24id = value.refereeid; } OnPropertyChanged("gameDetailsValid"); } }
        public string timekeeper24_s { get { if (timekeeper24 == null) return timekeeper24id; return timekeeper24.ref_name; } }


        [JsonIgnore]
        public IEnumerable<RPEvent> homeEvents { get { return events.Where(a => a.isHome); } }
        [JsonIgnore]
        public IEnumerable<RPEvent> awayEvents { get { return events.Where(a => !a.isHome); } }

        [JsonIgnore]
        public int homeTimeoutInSectionCount
        {
            get
            {
                // Reads the match type from App.cGame, not from this instance. For KANGO and U11
                // it counts timeouts in the current period. Otherwise it counts over the half that
                // holds the current section: FIRST through AFTER_SECOUND, or THIRD through
                // AFTER_FOURTH. Any other section counts only its own timeouts.
                if (App.cGame.matchType == RPConst.MATCH_TYPE.KANGO || App.cGame.matchType == RPConst.MATCH_TYPE.U11)
                {
                    return homeEvents.Where(a => a.type_id == RPConst.TYPES.TIMEOUT && a.period == cperiod).Count();
                }
                else
                {

                    if (csection_index >= RPConst.GAME_SECTION.FIRST && csection_index <= RPConst.GAME_SECTION.AFTER_SECOUND)
                    {
                        return homeEvents.Where(a => a.type_id == RPConst.TYPES.TIMEOUT && (a.section_index >= RPConst.GAME_SECTION.FIRST && a.section_index <= RPConst.GAME_SECTION.AFTER_SECOUND)).Count();
                    }
                    else if (csection_index >= RPConst.GAME_SECTION.THIRD && csection_index <= RPConst.GAME_SECTION.AFTER_FOURTH)
                    {
                        return homeEvents.Where(a => a.type_id == RPConst.TYPES.TIMEOUT && (a.section_index >= RPConst.GAME_SECTION.THIRD && a.section_index <= RPConst.GAME_SECTION.AFTER_FOURTH)).Count();
                    }
                    else
                    {
                        return homeEvents.Where(a => a.type_id == RPConst.TYPES.TIMEOUT && a.section_index == csection_index).Count();
                    }
                }
            }
        }

        [JsonIgnore]
        public int homeTimeoutInSecountHalfCount
        {
            get
            {
                // Counts timeouts with sectionIndex 3, plus those with sectionIndex 4 taken before
                // global minute 4 × App.quarterMinute − 1. With a 10-minute quarter the cut-off is
                // 39, so a timeout at minute 38 counts and one at minute 39 does not.
                return homeEvents.Where(a => a.type_id == RPConst.TYPES.TIMEOUT && ((a.sectionIndex == 3) || (a.sectionIndex == 4 && a.globalMinute < (4 * App.quarterMinute - 1)))).Count();
            }
        }

        [JsonIgnore]
        public int homeTimeouts
        {
            get
            {
                // Gives the number of timeouts allowed at this point, not the number left. Like
                // the section count, it reads the type from App.cGame.
                if (App.cGame.matchType == RPConst.MATCH_TYPE.KANGO || App.cGame.matchType == RPConst.MATCH_TYPE.U11)
                {
                    return 1;
                }


                // Periods 0 to 2 allow 2. In periods 3 and 4 the allowance is 3. From
                // currentMinute 4 × App.quarterMinute − 1 on, it drops to 2 if no timeout was
                // counted before that cut-off. For example, with 10-minute quarters at minute 39
                // and none counted, it is 2; with one counted, it stays 3. Later periods allow 1.
                if (cperiod < 3)
                    return 2;
                else if (cperiod == 3 || cperiod == 4)
                {
                    if ((4 * App.quarterMinute - 1) <= currentMinute && homeTimeoutInSecountHalfCount == 0)
                        return 2;
                    else
                        return 3;
                }
                else
                {
                    return 1;
                }
            }
        }

        [JsonIgnore]
        public int homeHCC
        {
            // Counts HCC events over the whole game, not per section or period.
            get { return this.homeEvents.Where(a => a.type_id == RPConst.TYPES.HCC).Count(); }
        }

        [JsonIgnore]
        public int awayHCC
        {
            get { return this.awayEvents.Where(a => a.type_id == RPConst.TYPES.HCC).Count(); }
        }

        [JsonIgnore]
        public int awayTimeoutInSectionCount
        {
            get
            {
                // Away mirror of homeTimeoutInSectionCount, with the same App.cGame type check and
                // the same section windows.
                if (App.cGame.matchType == RPConst.MATCH_TYPE.KANGO || App.cGame.matchType == RPConst.MATCH_TYPE.U11)
                {
                    return awayEvents.Where(a => a.type_id == RPConst.TYPES.TIMEOUT && a.period == cperiod).Count();
                }
                else
                {

                    if (csection_index >= RPConst.GAME_SECTION.FIRST && csection_index <= RPConst.GAME_SECTION.AFTER_SECOUND)
                    {
                        return awayEvents.Where(a => a.type_id == RPConst.TYPES.TIMEOUT && (a.section_index >= RPConst.GAME_SECTION.FIRST && a.section_index <= RPConst.GAME_SECTION.AFTER_SECOUND)).Count();
                    }
                    else if (csection_index >= RPConst.GAME_SECTION.THIRD && csection_index <= RPConst.GAME_SECTION.AFTER_FOURTH)
                    {
                        return awayEvents.Where(a => a.type_id == RPConst.TYPES.TIMEOUT && (a.section_index >= RPConst.GAME_SECTION.THIRD && a.section_index <= RPConst.GAME_SECTION.AFTER_FOURTH)).Count();
                    }
                    else
                    {
                        return awayEvents.Where(a => a.type_id == RPConst.TYPES.TIMEOUT && a.section_index == csection_index).Count();

                    }
                }
            }
        }

        [JsonIgnore]
        public int awayTimeoutInSecountHalfCount
        {
            get
            {
                // Away mirror of the home count, with the same cut-off of 4 × App.quarterMinute −
                // 1 on the global minute.
                return awayEvents.Where(a => a.type_id == RPConst.TYPES.TIMEOUT && ((a.sectionIndex == 3) || (a.sectionIndex == 4 && a.globalMinute < (4 * App.quarterMinute - 1)))).Count();
            }
        }

        [JsonIgnore]
        public int awayTimeouts
        {
            get
            {
                // Away mirror of homeTimeouts, with the same per-period allowances and the same
                // late drop to 2.
                if (App.cGame.matchType == RPConst.MATCH_TYPE.KANGO || App.cGame.matchType == RPConst.MATCH_TYPE.U11)
                {
                    return 1;
                }


                if (cperiod < 3)
                    return 2;
                else if (cperiod == 3 || cperiod == 4)
                {
                    if ((4 * App.quarterMinute - 1) <= currentMinute && awayTimeoutInSecountHalfCount == 0)
                        return 2;
                    else
                        return 3;
                }
                else
                {
                    return 1;
                }
            }
        }

        [JsonIgnore]
        public string wteam
        {
            get
            {
                // Empty until the game has an end date. A forfeit compares the forfeit scores; on
                // a tie, forfeit_wteam_is_home decides (1 gives home, -1 gives away, anything else
                // leaves it empty). A played game returns the team with the higher score, and
                // empty on a draw.
                string s = "";
                if (IsEnd)
                {
                    if (isForfeit == 1)
                    {
                            if (forfeit_homeScore > forfeit_awayScore)
                            { s = home_name; }
                            else if (forfeit_homeScore < forfeit_awayScore) { s = away_name; }
                            else
                            {
                                if (forfeit_wteam_is_home == 1)
                                {
                                    s = home_name;
                                }
                                else if (forfeit_wteam_is_home == -1)
                                {
                                    s = away_name;
                                }
                            }
                    }
                    else
                    {
                        if (home_score > away_score)
                        { s = home_name; }
                        else if (home_score < away_score) { s = away_name; }
                    }
                }
                return s;
            }
        }

        [JsonIgnore]
        public string homeTeamPoints1
        {
            get
            {
                // Sums the value of SCORE events whose sectionIndex2 is 1. Unlike the later
                // columns it never shows "-", so before any score it reads "0".
                return homeEvents.Where(a => a.sectionIndex2 == 1 && a.type_id == RPConst.TYPES.SCORE).Sum(a => a.value).ToString();
            }
        }

        [JsonIgnore]
        public string awayTeamPoints1
        {
            get
            {
                return awayEvents.Where(a => a.sectionIndex2 == 1 && a.type_id == RPConst.TYPES.SCORE).Sum(a => a.value).ToString();
            }
        }

        [JsonIgnore]
        public string homeTeamPoints2
        {
            get
            {
                // For NORMAL, U20 and U14, the second column is just group 2. For other match
                // types it shows group-2 points up to AFTER_SECOUND and in the half-time extra
                // sections after it as "a + b".
                if ((matchType == RPConst.MATCH_TYPE.NORMAL || matchType == RPConst.MATCH_TYPE.U20 || matchType == RPConst.MATCH_TYPE.U14))
                {
                    // Shows "-" until the current section reaches SECOUND.
                    if (csection_index >= RPConst.GAME_SECTION.SECOUND)
                    {
                        return homeEvents.Where(a => a.sectionIndex2 == 2 && a.type_id == RPConst.TYPES.SCORE).Sum(a => a.value).ToString();
                    }
                    else { return "-"; }
                }
                else
                {
                    if (csection_index >= RPConst.GAME_SECTION.SECOUND)
                    {
                        return homeEvents.Where(a => a.sectionIndex2 == 2 && a.section_index <= RPConst.GAME_SECTION.AFTER_SECOUND && a.type_id == RPConst.TYPES.SCORE).Sum(a => a.value).ToString()
                            + " + " +
                            homeEvents.Where(a => a.sectionIndex2 == 2 && a.section_index > RPConst.GAME_SECTION.AFTER_SECOUND && a.type_id == RPConst.TYPES.SCORE).Sum(a => a.value).ToString();
                    }
                    else { return "-"; }
                }
            }
        }

        [JsonIgnore]
        public string awayTeamPoints2
        {
            get
            {
                // Away mirror of homeTeamPoints2: one sum for NORMAL, U20 and U14, and the split
                // "a + b" text for the other types.
                if ((matchType == RPConst.MATCH_TYPE.NORMAL || matchType == RPConst.MATCH_TYPE.U20 || matchType == RPConst.MATCH_TYPE.U14))
                {
                    if (csection_index >= RPConst.GAME_SECTION.SECOUND)
                    {
                        return awayEvents.Where(a => a.sectionIndex2 == 2 && a.type_id == RPConst.TYPES.SCORE).Sum(a => a.value).ToString();
                    }
                    else { return "-"; }
                }
                else
                {
                    if (csection_index >= RPConst.GAME_SECTION.SECOUND)
                    {
                        return awayEvents.Where(a => a.sectionIndex2 == 2 && a.section_index <= RPConst.GAME_SECTION.AFTER_SECOUND && a.type_id == RPConst.TYPES.SCORE).Sum(a => a.value).ToString()
                            + " + " +
                            awayEvents.Where(a => a.sectionIndex2 == 2 && a.section_index > RPConst.GAME_SECTION.AFTER_SECOUND && a.type_id == RPConst.TYPES.SCORE).Sum(a => a.value).ToString();
                    }
                    else { return "-"; }
                }
            }
        }


        [JsonIgnore]
        public string homeTeamPoints3
        {
            get
            {
                // Appears only once the current section reaches THIRD. The sum covers group 3 by
                // sectionIndex2, whatever each event's section_index is.
                if (csection_index >= RPConst.GAME_SECTION.THIRD)
                {
                    return homeEvents.Where(a => a.sectionIndex2 == 3 && a.type_id == RPConst.TYPES.SCORE).Sum(a => a.value).ToString();
                }
                else { return "-"; }
            }
        }

        [JsonIgnore]
        public string awayTeamPoints3
        {
            get
            {
                if (csection_index >= RPConst.GAME_SECTION.THIRD)
                {
                    return awayEvents.Where(a => a.sectionIndex2 == 3 && a.type_id == RPConst.TYPES.SCORE).Sum(a => a.value).ToString();
                }
                else { return "-"; }
            }
        }


        [JsonIgnore]
        public string homeTeamPoints4
        {
            get
            {
                // Follows the same pattern for group 4, shown from FOURTH on.
                if (csection_index >= RPConst.GAME_SECTION.FOURTH)
                {
                    return homeEvents.Where(a => a.sectionIndex2 == 4 && a.type_id == RPConst.TYPES.SCORE).Sum(a => a.value).ToString();
                }
                else { return "-"; }
            }
        }

        [JsonIgnore]
        public string awayTeamPoints4
        {
            get
            {
                if (csection_index >= RPConst.GAME_SECTION.FOURTH)
                {
                    return awayEvents.Where(a => a.sectionIndex2 == 4 && a.type_id == RPConst.TYPES.SCORE).Sum(a => a.value).ToString();
                }
                else { return "-"; }
            }
        }


        [JsonIgnore]
        public string homeTeamPoints5
        {
            get
            {
                // Shown when any event of either team, of any type, has sectionIndex2 above 4. So
                // a single such event makes both columns show sums, "0" where no points were
                // scored. All groups above 4 are added into one total.
                if (events.FirstOrDefault(a => a.sectionIndex2 > 4) != null)
                {
                    return homeEvents.Where(a => a.sectionIndex2 > 4 && a.type_id == RPConst.TYPES.SCORE).Sum(a => a.value).ToString();
                }
                else { return "-"; }
            }
        }

        [JsonIgnore]
        public string awayTeamPoints5
        {
            get
            {
                if (events.FirstOrDefault(a => a.sectionIndex2 > 4) != null)
                {
                    return awayEvents.Where(a => a.sectionIndex2 > 4 && a.type_id == RPConst.TYPES.SCORE).Sum(a => a.value).ToString();
                }
                else { return "-"; }
            }
        }

        [JsonIgnore]
        public bool IsEnd { get {  return string.IsNullOrEmpty(game_end_date) == false; } }

        [JsonIgnore]
        public object homeTeam
        {
            get {
                // Wraps the in-game list and the coach-type members of the full home list in an
                // anonymous object for JSON output. Coaches come from homePlayers, so they are
                // included whether or not inGame is set.
                List<object> _h = new List<object>();
                foreach (var player in this.homePlayersInGame)
                {
                    _h.Add(player);
                }

                return new { team = _h, coaches = this.homePlayers.Where(a => a.isCoachType).ToList() };
            }
        }
        [JsonIgnore]
        public object awayTeam { get {
                // Away mirror of homeTeam, built from awayPlayersInGame and awayPlayers.
                List<object> _h = new List<object>();
                foreach (var player in this.awayPlayersInGame)
                {
                    _h.Add(player);
                }

                return new { team = _h, coaches = this.awayPlayers.Where(a => a.isCoachType).ToList() };
            } }
        [JsonIgnore]
        public object jsonObject { get { return new { game = this, events = this.events, homeTeam = this.homeTeam, awayTeam = this.awayTeam }; } }
        [JsonIgnore]
        public string TimeoutsTitle
        {
            get
            {
                // NORMAL, U20 and U14 use the per-half title, matching the half windows in the
                // timeout counts; other types use the per-quarter title.
                if (matchType == RPConst.MATCH_TYPE.NORMAL || matchType == RPConst.MATCH_TYPE.U20 || matchType == RPConst.MATCH_TYPE.U14)
                {
                    return (string)App.AppResources["TimeoutsInHalf"];
                }
                else
                {
                    return (string)App.AppResources["TimeoutsInQuarter"];
                }
            }
        }

        [JsonIgnore]
        public string json
        {
            get
            {
                // Serializing runs every public getter without JsonIgnore, including ref1_s, the
                // statistician names, cperiod, teams and homePlayersInGame. So App.cleague must be
                // loaded when this is read.
                return Newtonsoft.Json.JsonConvert.SerializeObject(this);
            }

        }

        [JsonIgnore]
        public string homeTitleColor
        {
            get
            {
                // Possession value 1 shows the home title in red; otherwise it keeps the default
                // blue.
                if (this.possessionTeam == 1)
                    return "#FF5555";
                else
                    return "#007aff";
            }
        }
        [JsonIgnore]
        public string awayTitleColor
        {
            get
            {
                if (this.possessionTeam == 2)
                    return "#FF5555";
                else
                    return "#007aff";
            }
        }

        [JsonIgnore]
        public bool isActivePeriod
        {
            get
            {
                // Depends only on the parity of the raw index, so the numeric order of the section
                // enum decides which sections count as active.
                return (int)csection_index % 2 == 1;
            }
        }

        [JsonIgnore]
        public int homeSectionTeamFaultCount
        {
            get
            {
                // Counts FAULT events in the current section's list by home members who are not
                // coaches; events with no player are skipped. Because it is built on
                // cSectionEvents, the count restarts whenever the section changes.
                return cSectionEvents.Where(a => a.isHome && a.player != null && !a.player.isCoach && a.type_id == RPConst.TYPES.FAULT).Count();
            }
        }

        [JsonIgnore]
        public int awaySectionTeamFaultCount
        {
            get
            {
                return cSectionEvents.Where(a => !a.isHome && a.player != null && !a.player.isCoach && a.type_id == RPConst.TYPES.FAULT).Count();
            }
        }

        [JsonIgnore]
        public string getGameState
        {
            get
            {
                // Reads the backing field directly. At or before BEFORE_START it returns empty.
                // From GAME_END on it shows the finished text from resources, and anything between
                // shows the started text.
                if (_csection_index <= RPConst.GAME_SECTION.BEFORE_START) return "";
                if (_csection_index >= RPConst.GAME_SECTION.GAME_END) return ((string)App.AppResources["GameFinished"]);
                return ((string)App.AppResources["Started"]);

            }
        }

        [JsonIgnore]
        public string quarterName
        {
            get
            {
                var csi = (int)csection_index;
                // GAME_START and earlier get a fixed literal. Past AFTER_FOURTH, the overtime
                // number is index / 2 − 5 by integer division; for example, a raw index of 12 or
                // 13 gives 1. The two half-time extra sections get their own literal. The rest
                // show the period number with the resource word, or a fixed start literal when
                // cperiod is 0.
                if (csection_index <= RPConst.GAME_SECTION.GAME_START)
                {
                    return "Játékszünet";
                }
                else if (csection_index > RPConst.GAME_SECTION.AFTER_FOURTH)
                {
                    var n = (csi / 2) - 5;
                    var r = (string)App.AppResources["OvertimeNr"];
                    return $"{n }{r}";
                }
                else if (csection_index == RPConst.GAME_SECTION.HALF_EXTRA || csection_index == RPConst.GAME_SECTION.AFTER_HALF_EXTRA)
                {
                    return "Félidei büntetők";
                }
                else
                {
                    var q = (string)App.AppResources["Quarter"];
                    var s = $"{cperiod }. {q}";
                    if (cperiod == 0)
                    {
                        s = "Kezdés";
                    }
                    return s;
                }
            }
        }

    }
}
