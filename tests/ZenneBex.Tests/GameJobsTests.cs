/*
 * Drives the app through Tablet text commands (tap, type, pick, check, answer, wait, back, network
 * off and on); each Do call returns text for the screen, which the tests search. Tests also check
 * the in-memory App.cGame and the game file the app saved. Most tests start from
 * LeagueJobsTests.SignedIn and reach game 1001 through AtGameStart or InGameEdit. Several change
 * App.cGame directly between commands, because the pages read that same static game. The theories
 * at the end build an RPGame in memory and set App.cGame without a tablet. The extern alias
 * reaches the stub server's LeagueServer so a test can count what it received.
 */
extern alias LeagueServerStub;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Xunit;
using ZenneBex.Classes;
using ZenneBex.Elements;
using ZenneBex.Host;
using ZenneBex.Pages;
using ZenneBex.Services;
using ZenneBex.Views;
using static ZenneBex.Classes.RPConst;
using LeagueServer = LeagueServerStub::ZenneBex.Server.LeagueServer;

namespace ZenneBex.Tests
{
    /// <summary>
    /// The pre-game, live scoring, live sending and known jerseys, through the app's pages against
    /// the league server stand-in, and the game rules they rest on.
    /// </summary>
    public class GameJobsTests
    {
        /// <summary>
        /// Searched for as a whole alert line in the screen text when a foul is added on the page;
        /// the foul theory expects it after four earlier fouls but not after three.
        /// </summary>
        private const string TeamFoulQuestion = "!! alert: Kérdés / A csapat elérte a 4 csapathibát";

        /// <summary>
        /// Five players of a team in game and starting, numbered 10 up, the first captain;
        /// skip leaves the first ones to the player selector.
        /// </summary>
        private static void LineUp(IEnumerable<RPPlayer> team, int skip = 0)
        {
            // Players with isPlayer false are passed over; the team needs at least five real
            // players, or five[i] throws below.
            var five = team.Where(p => p.isPlayer).Take(5).ToList();
            // Jerseys run 10 to 14 by index, so they never clash. With skip 1 the first player
            // keeps his state and jersey, and the other four get 11 to 14.
            for (int i = skip; i < 5; i++)
            {
                five[i].isInGame = five[i].isStarter = five[i].inField = true;
                five[i]._jersey = (10 + i).ToString();
            }
            // The captain is set only when the first player is lined up here; with skip, the test
            // must make a captain through the page.
            if (skip == 0)
            {
                five[0].isCaptain = true;
            }
        }

        /// <summary>
        /// Game 1001 with every pre-game rule met: line-ups, officials, coaches, no signatures.
        /// </summary>
        private static RPGame Ready(RPGame game)
        {
            game.matchType = MATCH_TYPE.NORMAL;
            LineUp(game.homePlayers);
            LineUp(game.awayPlayers);
            game.scorekeeperid = "Jegyző Jani";
            game.timekeeperid = "Idő Ida";
            game.homeCoach = "Hazai Edző";
            game.awayCoach = "Vendég Edző";
            // Offline mode lets the pre-game checks pass without coach signatures, as the last
            // step of the alert test shows.
            game.offlineMode = true;
            // The same game is returned so a caller can chain a further change, as InGameEdit does
            // with matchType.
            return game;
        }

        private static Tablet AtGameStart()
        {
            var tablet = LeagueJobsTests.SignedIn();
            // Opens game 1001 from the list and picks Normal as the match type, leaving GameStart
            // open, as the no-show test checks.
            tablet.Do("tap 1001");
            tablet.Do("tap \"Mérkőzés típusa\"");
            tablet.Do("tap Normál");
            return tablet;
        }

        /// <summary>
        /// Game 1001 made ready and saved at the section given, then opened in GameEdit.
        /// </summary>
        private static Tablet InGameEdit(GAME_SECTION section, MATCH_TYPE type = MATCH_TYPE.NORMAL)
        {
            var tablet = LeagueJobsTests.SignedIn();
            tablet.Do("tap 1001");
            // The game is made ready in memory rather than through the page, and matchType is then
            // overridden with the requested type.
            Ready(App.cGame).matchType = type;
            App.cGame.csection_index = section;
            // Wait blocks until the file is written, so the reopen below reads this state.
            GameService.saveGame("1001").Wait();
            // Leaving and reopening game 1001 loads the saved section; callers then expect
            // GameEdit under the screen, which Field relies on.
            tablet.Do("back");
            tablet.Do("tap 1001");
            return tablet;
        }

        private static T Field<T>(string name)
        {
            // Reads a private instance field of the page under the screen by reflection. A wrong
            // name makes GetField return null and this line throw, and a page that is not a
            // GameEdit makes GetValue throw.
            return (T)typeof(GameEdit).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Screen.Underneath());
        }

        private static JObject SavedGame()
        {
            // The file is read on each call, so asserts see what the app last saved, not what
            // App.cGame holds.
            return JObject.Parse(Misc.FileManager.ReadFile("1001.json", "2401", "1001"));
        }

        private static RPPlayer Player(string id)
        {
            // First throws when no player in the game has that id.
            return App.cGame.players.First(p => p.id == id);
        }

        [Fact]
        public void PreGameChoicesAreSavedAndNextThroughTheSheetOpensGameEdit()
        {
            var tablet = AtGameStart();
            tablet.Do("tap Játékosok");
            // The first home player is left to the page: the taps below put him in the game, make
            // him starter and captain and give him jersey 23, which the list then shows.
            LineUp(App.cGame.homePlayers, 1);
            tablet.Do("check NativeCheckbox#1");
            tablet.Do("tap StarterMarkDisabled");
            tablet.Do("tap CaptainMarkDisabled");
            tablet.Do("tap Jersey.png#1");
            tablet.Do("tap 23");
            Assert.Contains("\"23\"", tablet.Do("tap Kész"));
            LineUp(App.cGame.awayPlayers);
            // Edzők#2 is the second coach button; the coach typed here is saved as awayCoach.
            tablet.Do("tap Edzők#2");
            tablet.Do("type coach_cb Vendég Edző");
            tablet.Do("tap Kész");
            tablet.Do("tap Edzők");
            tablet.Do("type coach_cb Hazai Edző");
            tablet.Do("tap Kész");
            tablet.Do("tap \"Mérkőzés adatai\"");
            tablet.Do("type area_cb Hód");
            // The area is set by typing part of a name and then choosing the suggestion.
            tablet.Do("pick area_cb \"Hódos Imre Sportcsarnok\"");
            tablet.Do("type Scorekeeper_cb Jegyző Jani");
            tablet.Do("type Timekeeper_cb Idő Ida");
            Assert.Contains("image SelectedButtonMark.png", tablet.Do("tap Kész"));
            tablet.Do("check \"[ ]\"");
            // The first Tovább opens the modal sheet over the page, and the second goes through it
            // to GameEdit.
            Assert.Contains("== PopupModal", tablet.Do("tap Tovább"));
            tablet.Do("tap Tovább");

            Assert.IsType<GameEdit>(Screen.Underneath());
            var saved = SavedGame();
            // Passing the sheet saves the game still at BEFORE_START.
            Assert.Equal(GAME_SECTION.BEFORE_START, (GAME_SECTION)(int)saved["csection_index"]);
            Assert.Equal("Hazai Edző", (string)saved["homeCoach"]);
            Assert.Equal("Vendég Edző", (string)saved["awayCoach"]);
            Assert.Equal("Jegyző Jani", (string)saved["scorekeeperid"]);
            Assert.True((bool)saved["offlineMode"]);
            // Player 1105 is the one set through the page, so his jersey and his in-game, starter
            // and captain flags come from the taps above.
            var horvath = saved["gamePlayers"].First(p => (string)p["player_id"] == "1105");
            Assert.Equal(("23", 1, 1, 1), ((string)horvath["jersey"], (int)horvath["ingame"], (int)horvath["starter"], (int)horvath["captain"]));
        }

        [Fact]
        public void EachPreGameRuleShowsItsAlertInTurnUntilTheSheetOpens()
        {
            var tablet = AtGameStart();
            // Each rule below is broken once on top of a game that is otherwise ready.
            var game = Ready(App.cGame);
            var home = game.homePlayersInGame;
            game.matchType = MATCH_TYPE.KANGO;
            home[1].isStarter = false;
            home[2]._jersey = home[3]._jersey;
            home[0].isCaptain = false;
            game.scorekeeperid = "";
            game.homeCoach = "";
            game.offlineMode = false;
            // The steps list the alerts in the order the page raises them. Each tap of Tovább
            // shows only the first rule still broken, so after it is mended the next tap shows the
            // next one; reordering the steps fails the test. For example, a KANGO game with five
            // starters gives FourStarterPlayersRequiredAlert; once the type is Normal again, the
            // unmarked second starter gives FiveStarterPlayersRequiredAlert.
            var steps = new (string alert, System.Action mend)[]
            {
                ("FourStarterPlayersRequiredAlert", () => game.matchType = MATCH_TYPE.NORMAL),
                ("FiveStarterPlayersRequiredAlert", () => home[1].isStarter = true),
                ("NotUniqueJerseyAlert", () => home[2]._jersey = "33"),
                ("NoCaptainAlert", () => home[0].isCaptain = true),
                ("GameDescriptionAllert", () => game.scorekeeperid = "Jegyző Jani"),
                ("CoachesMissing", () => game.homeCoach = "Hazai Edző"),
                ("CoachSignaturesMissing", () => game.offlineMode = true),
            };
            foreach (var (alert, mend) in steps)
            {
                // The expected text comes from App.AppResources, so it follows the resource rather
                // than a literal.
                Assert.Contains("!! alert: Figyelem / " + App.AppResources[alert], tablet.Do("tap Tovább"));
                tablet.Do("answer Ok");
                mend();
            }
            // With every rule mended, the sheet opens and no alert is shown.
            string sheet = tablet.Do("tap Tovább");
            Assert.DoesNotContain("!! alert", sheet);
            Assert.Contains("== PopupModal", sheet);
        }

        /// <summary>
        /// The first no-show button forfeits the home team 0-20, and the second (#2) forfeits the
        /// away team 20-0.
        /// </summary>
        [Theory]
        [InlineData("Nem jelent meg", 0, 20)]
        [InlineData("Nem jelent meg#2", 20, 0)]
        public void NoShowForfeitsTwentyToNilAndOpensGameEnd(string dna, int home, int away)
        {
            var tablet = AtGameStart();
            tablet.Do("tap \"" + dna + "\"");
            // The confirmation is an alert over GameStart, so the page has not changed yet.
            Assert.IsType<GameStart>(Screen.Underneath());
            string screen = tablet.Do("answer Igen");

            Assert.IsType<GameEnd>(Screen.Underneath());
            Assert.Contains($"\"{home} - {away}\"", screen);
            var saved = SavedGame();
            Assert.Equal((1, home, away, GAME_SECTION.GAME_END), ((int)saved["isForfeit"], (int)saved["forfeit_homeScore"], (int)saved["forfeit_awayScore"], (GAME_SECTION)(int)saved["csection_index"]));
            // Counts occurrences of playrList: by splitting on it, since n occurrences give n + 1
            // parts; going back shows two.
            Assert.Equal(2, tablet.Do("back").Split("playrList:").Length - 1);
        }

        [Fact]
        public void LiveScoringFollowsEveryEventIsSavedAndCloseOpensGameEnd()
        {
            var tablet = InGameEdit(GAME_SECTION.BEFORE_START);
            // From BEFORE_START, Tovább and OK start the first quarter.
            tablet.Do("tap Tovább");
            Assert.Contains("\"1. negyed\"", tablet.Do("tap OK"));
            tablet.Do("tap \"3@Kiss Gergő\"");
            tablet.Do("tap OK");
            tablet.Do("tap \"2@Farkas Balázs\"");
            // A 3 for Kiss Gergő and a 2 for Farkas Balázs give 3-2.
            Assert.Contains("\"3 - 2\"", tablet.Do("tap OK"));
            tablet.Do("tap \"-B@Kiss Gergő\"");
            tablet.Do("tap OK");
            tablet.Do("tap \"F@Kiss Gergő\"");
            tablet.Do("tap P");
            tablet.Do("tap \"T@Hazai Edző\"");
            tablet.Do("tap OK");
            tablet.Do("tap \"HCC@Hazai Edző\"");
            tablet.Do("tap OK");
            tablet.Do("tap \"Nyíregyházi Sasok\"");
            // Tapping the team name sets the possession to that team, 2 here.
            Assert.Equal(2, App.cGame.possessionTeam);
            tablet.Do("tap >");
            Assert.Equal(2, App.cGame.quarterMinute);
            // After the F and T taps, the home side shows one foul and one timeout, and player
            // 1107 has one foul.
            Assert.Equal((1, 1), (Field<Circles>("homeFouls").filledBadges, Field<Circles>("homeTimeouts").filledBadges));
            Assert.Equal(1, Player("1107").faulCount);

            // Editing the first event from 3 to 2 points brings the score to 2-2; the X on the
            // entry now reading 2 pont + 2 removes it, leaving 0-2.
            tablet.Do("tap \"3 pont + 3\"");
            tablet.Do("tap Pont");
            Assert.Contains("\"2 - 2\"", tablet.Do("tap 2"));
            tablet.Do("tap \"X@2 pont + 2\"");
            Assert.Contains("\"0 - 2\"", tablet.Do("tap OK"));
            // Befejezés and OK end the quarter and show the second one; Kilépés then leaves to the
            // game list, with the game saved at SECOUND.
            tablet.Do("tap Befejezés");
            Assert.Contains("\"2. negyed\"", tablet.Do("tap OK"));
            tablet.Do("tap Kilépés");
            tablet.Do("tap OK");

            Assert.IsType<GameListPage>(Screen.Underneath());
            var saved = SavedGame();
            Assert.Equal((0, 2, GAME_SECTION.SECOUND), ((int)saved["home_score"], (int)saved["away_score"], (GAME_SECTION)(int)saved["csection_index"]));
            // FIELD events are filtered out, and the remaining kinds must come in this order.
            var kinds = saved["events"].Select(e => (TYPES)(int)e["type_id"]).Where(t => t != TYPES.FIELD).ToList();
            Assert.Equal(new[] { TYPES.SCORE, TYPES.SCORE, TYPES.FAULT, TYPES.TIMEOUT, TYPES.HCC }, kinds);

            tablet.Do("tap 1001");
            // Closing: accept the final result, then untick Kardos Zsolt, which saves appeared 0
            // for player 2109, before Tovább opens GameEnd.
            tablet.Do("tap \"Mérkőzés lezárása\"");
            tablet.Do("tap \"Végeredmény elfogadása\"");
            tablet.Do("tap OK");
            tablet.Do("check \"[x]@Kardos Zsolt\"");
            string end = tablet.Do("tap Tovább");
            Assert.IsType<GameEnd>(Screen.Underneath());
            Assert.Contains("\"0 - 2\"", end);
            Assert.Equal(GAME_SECTION.GAME_END, (GAME_SECTION)(int)SavedGame()["csection_index"]);
            Assert.Equal(0, (int)SavedGame()["gamePlayers"].First(p => (string)p["player_id"] == "2109")["appeared"]);
        }

        [Fact]
        public void AScoreChangedToAFoulInTheEventListTakesItsPointsOffTheScore()
        {
            var tablet = InGameEdit(GAME_SECTION.AFTER_FIRST);
            tablet.Do("tap \"3@Kiss Gergő\"");
            tablet.Do("tap OK");
            tablet.Do("tap \"3 pont + 3\"");
            // Turning the 3-point event into a foul (Hiba, then P) takes its 3 points off again,
            // back to 0-0.
            tablet.Do("tap Hiba");
            Assert.Contains("\"0 - 0\"", tablet.Do("tap P"));
        }

        [Fact]
        public void FoulCirclesStillFollowAfterTheTabletComesBackFromTheBackground()
        {
            var tablet = InGameEdit(GAME_SECTION.AFTER_FIRST);
            var page = Screen.Underneath();
            // Disappearing then appearing stands for the tablet going to the background and back;
            // the foul circles must still update afterwards.
            page.SendDisappearing();
            page.SendAppearing();
            tablet.Do("tap \"F@Kiss Gergő\"");
            tablet.Do("tap P");
            Assert.Equal(1, Field<Circles>("homeFouls").filledBadges);
        }

        [Fact]
        public void LiveEventsAreSentOnlyWhileLiveAndOnlineAndGetServerIds()
        {
            var tablet = InGameEdit(GAME_SECTION.AFTER_FIRST);
            // Ticking the box starts live sending. The counter reads sent/total, and each wait
            // gives the sender time to run.
            tablet.Do("check \"[ ]\"");
            Assert.Contains("\"1/1\"", tablet.Do("wait 3500"));
            tablet.Do("tap \"3@Kiss Gergő\"");
            tablet.Do("tap OK");
            string sent = tablet.Do("wait 3500");
            var first = App.cGame.events.Last();
            // A sent event gets its server id, which the log line quotes.
            Assert.True(first.id > 0);
            Assert.Contains("\"Data sender: Event sent id: " + first.id + "\"", sent);
            Assert.Contains("\"2/2\"", sent);

            // With the network off, the new event keeps id -1, the counter shows 2/3 and the
            // server count stays put; turning the network on sends the event, and it gets a higher
            // id.
            tablet.Do("network off");
            tablet.Do("wait 3500");
            int received = LeagueServer.Received;
            tablet.Do("tap \"2@Kiss Gergő\"");
            tablet.Do("tap OK");
            Assert.Contains("\"2/3\"", tablet.Do("wait 2000"));
            Assert.Equal(-1, App.cGame.events.Last().id);
            Assert.Equal(received, LeagueServer.Received);
            tablet.Do("network on");
            Assert.Contains("\"3/3\"", tablet.Do("wait 5000"));
            Assert.True(App.cGame.events.Last().id > first.id);

            // Unticking stops sending: the next event is counted but not sent until the box is
            // ticked again.
            tablet.Do("check \"[x]\"");
            tablet.Do("wait 2000");
            tablet.Do("tap \"2@Kiss Gergő\"");
            tablet.Do("tap OK");
            Assert.Contains("\"3/4\"", tablet.Do("wait 2000"));
            tablet.Do("check \"[ ]\"");
            Assert.Contains("\"4/4\"", tablet.Do("wait 5000"));
        }

        [Fact]
        public void ChosenJerseyIsRememberedAndOfferedAgainAfterARestart()
        {
            var tablet = AtGameStart();
            tablet.Do("tap Játékosok");
            tablet.Do("check NativeCheckbox#1");
            tablet.Do("tap Jersey.png#1");
            tablet.Do("tap 23");
            // The chosen jersey is written to knowedjersey.json under the player id.
            Assert.Contains("\"1105\":\"23\"", Misc.FileManager.ReadFile("knowedjersey.json", "", ""));

            // Clearing the user and the jersey map, then starting a new tablet on the same server,
            // stands for a restart; the map must come back from the file.
            App.cUser = null;
            App.knowedJersey = new Dictionary<string, string>();
            tablet = Tablet.Start(LeagueJobsTests.Server);
            tablet.Do("tap 1001");
            tablet.Do("tap \"Mérkőzés típusa\"");
            tablet.Do("tap Normál");
            tablet.Do("tap Játékosok");
            Assert.Equal("23", App.knowedJersey["1105"]);
            // Checking the player again offers the remembered 23.
            Assert.Contains("\"23\"", tablet.Do("check NativeCheckbox#1"));
        }

        [Fact]
        public void KnownJerseysAreSavedOnAFreshInstall()
        {
            // Saving must succeed and write the file on a freshly made home folder as well.
            StartTests.NewHome();
            App.knowedJersey["1105"] = "23";

            Assert.True(JersayService.saveKnowedJersay().Result);
            Assert.Contains("\"1105\":\"23\"", Misc.FileManager.ReadFile("knowedjersey.json", "", ""));
        }

        [Theory]
        [InlineData(3, "2109", false)]
        [InlineData(4, "2109", true)]
        [InlineData(5, "1101", true)]
        public void TeamFoulsFillTheCirclesAskAfterFourAndAFoulOutPlayerAsksBeforeScoring(int fouls, string fouler, bool asked)
        {
            var tablet = InGameEdit(GAME_SECTION.AFTER_FIRST);
            // The earlier fouls are added straight through EventService, then one more through the
            // page.
            for (int i = 0; i < fouls; i++)
            {
                EventService.addEvent(Player(fouler), TYPES.FAULT, SUBTYPES.PERSONAL_FAULT, 0);
            }
            string screen = tablet.Do("tap \"F@Kiss Gergő\"");
            Assert.Equal(asked, screen.Contains(TeamFoulQuestion));
            if (asked)
            {
                tablet.Do("answer Igen");
            }
            tablet.Do("tap P");

            var homeFouls = Field<Circles>("homeFouls");
            // Traced: 3 earlier fouls give 4 circles and no question, while 4 give the question
            // and 5 circles. The circles turn red once the count reaches App.teamMAxFault.
            Assert.Equal((fouls + 1, fouls + 1 >= App.teamMAxFault), (homeFouls.filledBadges, homeFouls.isRed));
            // Only the row with 5 earlier fouls by player 1101 makes the next score by Kovács
            // Bence ask OutFaultQuestion first.
            Assert.Equal(fouls >= 5, tablet.Do("tap \"2@Kovács Bence\"").Contains("!! alert: Kérdés / " + App.AppResources["OutFaultQuestion"]));
        }

        [Fact]
        public void FaultSelectorShownTwiceReportsATapOnce()
        {
            var tablet = InGameEdit(GAME_SECTION.AFTER_FIRST);
            var selector = new FaultSelector();
            int picks = 0;
            // Only taps that carry an event are counted, so showing the selector twice must still
            // give one pick.
            selector.resp += (ev, e) => picks += ev == null ? 0 : 1;
            selector.show(Screen.Underneath(), Player("1107"));
            selector.show(Screen.Underneath(), Player("1107"));
            tablet.Do("tap P");
            Assert.Equal(1, picks);
        }

        [Theory]
        [InlineData(MATCH_TYPE.NORMAL, GAME_SECTION.AFTER_FIRST, 1, false, 2)]
        [InlineData(MATCH_TYPE.NORMAL, GAME_SECTION.AFTER_FOURTH, 8, false, 3)]
        [InlineData(MATCH_TYPE.NORMAL, GAME_SECTION.AFTER_FOURTH, 9, false, 2)]
        [InlineData(MATCH_TYPE.NORMAL, GAME_SECTION.AFTER_FOURTH, 9, true, 3)]
        [InlineData(MATCH_TYPE.NORMAL, GAME_SECTION.AFTER_OT1, 1, false, 1)]
        [InlineData(MATCH_TYPE.U11, GAME_SECTION.AFTER_THIRD, 1, false, 1)]
        [InlineData(MATCH_TYPE.KANGO, GAME_SECTION.AFTER_FIRST, 1, false, 1)]
        public void TimeoutsAllowedAreTwoPerFirstHalfTwoOrThreeInTheSecondOneInOvertimeAndYouthQuarters(MATCH_TYPE type, GAME_SECTION section, int minute, bool takenInThird, int allowed)
        {
            // An in-memory game with team 1 as home is set as App.cGame, so no tablet is needed.
            var game = new RPGame { id = "g1", home_team_id = 1, away_team_id = 2, matchType = type, events = new ObservableCollection<RPEvent>() };
            App.cGame = game;
            if (takenInThird)
            {
                game.events.Add(new RPEvent { team_id = 1, section_index = GAME_SECTION.AFTER_THIRD, type_id = TYPES.TIMEOUT });
            }
            game.csection_index = section;
            game.quarterMinute = minute;

            // From the rows, the first half allows 2 timeouts. The fourth quarter allows 3 up to
            // minute 8 and 2 from minute 9, or 3 if a home timeout was taken in the third quarter.
            // Overtime, U11 quarters and KANGO games allow 1.
            Assert.Equal(allowed, game.homeTimeouts);
        }

        /// <summary>
        /// In these rows, Tovább from BEFORE_START starts the first quarter, and after the second
        /// quarter a Normal game goes to THIRD while a U11 game goes to the half-time free throws.
        /// After the fourth quarter comes OT1, Indítás in OT1 starts it, and &lt; from THIRD goes
        /// back to AFTER_SECOUND.
        /// </summary>
        [Theory]
        [InlineData(MATCH_TYPE.NORMAL, GAME_SECTION.BEFORE_START, "Tovább", GAME_SECTION.AFTER_FIRST, "1. negyed")]
        [InlineData(MATCH_TYPE.NORMAL, GAME_SECTION.AFTER_SECOUND, "Befejezés", GAME_SECTION.THIRD, "3. negyed")]
        [InlineData(MATCH_TYPE.U11, GAME_SECTION.AFTER_SECOUND, "Befejezés", GAME_SECTION.HALF_EXTRA, "Félidei büntetők")]
        [InlineData(MATCH_TYPE.NORMAL, GAME_SECTION.AFTER_FOURTH, "Befejezés", GAME_SECTION.OT1, "1. hosszabbítás")]
        [InlineData(MATCH_TYPE.NORMAL, GAME_SECTION.OT1, "Indítás", GAME_SECTION.AFTER_OT1, "1. hosszabbítás")]
        [InlineData(MATCH_TYPE.NORMAL, GAME_SECTION.THIRD, "<", GAME_SECTION.AFTER_SECOUND, "2. negyed")]
        public void PeriodsStepForwardAndBackSkippingHalfTimeFreeThrowsOutsideYouthGamesIntoOvertime(MATCH_TYPE type, GAME_SECTION from, string tap, GAME_SECTION to, string name)
        {
            var tablet = InGameEdit(from, type);
            // The tapped button asks for confirmation and OK moves the period; App.cGame and the
            // saved file must both carry the new section.
            tablet.Do("tap " + tap);
            string screen = tablet.Do("tap OK");

            Assert.Equal(to, App.cGame.csection_index);
            Assert.Contains("\"" + name + "\"", screen);
            Assert.Equal(to, (GAME_SECTION)(int)SavedGame()["csection_index"]);
        }

        [Theory]
        [InlineData(new[] { 3, 2, 1, 0 }, new[] { 2 }, 0, "6 - 2")]
        [InlineData(new int[0], new[] { 3, 3 }, 0, "0 - 6")]
        [InlineData(new[] { 2 }, new[] { 3 }, 1, "20 - 0")]
        public void ScoreSumsTheTeamsPointsUnlessTheGameIsForfeited(int[] home, int[] away, int forfeit, string score)
        {
            var game = new RPGame { id = "g1", home_team_id = 1, away_team_id = 2, events = new ObservableCollection<RPEvent>() };
            App.cGame = game;
            foreach (var (team, values) in new[] { (1, home), (2, away) })
            {
                foreach (int value in values)
                {
                    game.events.Add(new RPEvent { team_id = team, type_id = TYPES.SCORE, value = value });
                    // Each score is followed by a FAULT event, which must add nothing: { 3, 2, 1,
                    // 0 } against { 2 } gives 6 - 2.
                    game.events.Add(new RPEvent { team_id = team, type_id = TYPES.FAULT });
                }
            }
            // With isForfeit 1, forfeit_homeScore 20 and the away forfeit score not set give 20 -
            // 0, although the events total 2 - 3.
            game.isForfeit = forfeit;
            game.forfeit_homeScore = 20;
            // The score is recalculated once, after all events and forfeit values are in place.
            EventService.recalcGameScore();

            Assert.Equal(score, game.scoreString);
        }
    }
}
