/*
 * Checks how RPGame turns its event list into per-period counts, score-column text, state text and
 * local date and time. Each test builds a fresh game through NewGame, adds events for one team
 * with Add, and then moves csection_index to see what the derived properties report at that point
 * in the match. The game is also stored in the static App.cGame, and one test fills
 * App.AppResources with the two texts the state property looks up.
 */
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xunit;
using ZenneBex.Classes;
using static ZenneBex.Classes.RPConst;

namespace ZenneBex.Tests
{
    /// <summary>
    /// RPGame's section rules: which sections form a half, which periods a score column sums,
    /// and the game state text.
    /// </summary>
    public class GameRulesTests
    {
        /// <summary>
        /// Starts with an empty event collection so that only events added by Add are counted. It
        /// replaces App.cGame, so nothing left over from an earlier test is read.
        /// </summary>
        private static RPGame NewGame(MATCH_TYPE type)
        {
            var game = new RPGame { id = "g1", home_team_id = 1, away_team_id = 2, matchType = type };
            game.events = new ObservableCollection<RPEvent>();
            App.cGame = game;
            return game;
        }

        /// <summary>
        /// Every event goes to team 1, the game's home_team_id, so only the home-side properties
        /// should see these events.
        /// </summary>
        private static void Add(RPGame game, GAME_SECTION section, TYPES type, int value = 0)
        {
            game.events.Add(new RPEvent { team_id = 1, section_index = section, type_id = type, value = value });
        }

        [Fact]
        public void TimeoutsCountByHalfOutsideKangoAndByOwnSectionInOvertime()
        {
            // There is one timeout each in the first, second and third periods and in the first
            // overtime.
            var game = NewGame(MATCH_TYPE.NORMAL);
            Add(game, GAME_SECTION.FIRST, TYPES.TIMEOUT);
            Add(game, GAME_SECTION.SECOUND, TYPES.TIMEOUT);
            Add(game, GAME_SECTION.THIRD, TYPES.TIMEOUT);
            Add(game, GAME_SECTION.OT1, TYPES.TIMEOUT);

            // At the second period the count takes in the first and second periods, 1 + 1 = 2. At
            // the fourth period only the third period's timeout falls in the same half. In the
            // first overtime only that overtime's own timeout counts.
            game.csection_index = GAME_SECTION.SECOUND;
            Assert.Equal(2, game.homeTimeoutInSectionCount);
            game.csection_index = GAME_SECTION.FOURTH;
            Assert.Equal(1, game.homeTimeoutInSectionCount);
            game.csection_index = GAME_SECTION.OT1;
            Assert.Equal(1, game.homeTimeoutInSectionCount);
        }

        [Fact]
        public void ScoreColumnsWaitForTheirPeriodAndSplitHalfTimeExtrasForYouthGames()
        {
            // U11 is the youth type whose half-time extras are split out into their own part of
            // the score column.
            var game = NewGame(MATCH_TYPE.U11);
            Add(game, GAME_SECTION.SECOUND, TYPES.SCORE, 2);
            Add(game, GAME_SECTION.HALF_EXTRA, TYPES.SCORE, 1);
            Add(game, GAME_SECTION.THIRD, TYPES.SCORE, 3);

            // The second-period column adds the half-time extra as a separate term, giving "2 +
            // 1". The third column shows "-" because that period has not been reached yet.
            game.csection_index = GAME_SECTION.SECOUND;
            Assert.Equal("2 + 1", game.homeTeamPoints2);
            Assert.Equal("-", game.homeTeamPoints3);
            // Once play is in the fourth period, the third column shows its score of 3. The fourth
            // column shows "0" rather than "-", because that period has started but has no scores.
            game.csection_index = GAME_SECTION.FOURTH;
            Assert.Equal("3", game.homeTeamPoints3);
            Assert.Equal("0", game.homeTeamPoints4);
        }

        [Fact]
        public void GameStateIsEmptyBeforeStartThenStartedThenFinished()
        {
            // The state texts come from App.AppResources under these keys, so the test provides
            // both values.
            App.AppResources = new ResourceDictionary { { "Started", "Elkezdve" }, { "GameFinished", "Befejezve" } };
            var game = NewGame(MATCH_TYPE.NORMAL);

            // A new game with csection_index left unset gives the same empty text as BEFORE_START.
            Assert.Equal("", game.getGameState);
            game.csection_index = GAME_SECTION.BEFORE_START;
            Assert.Equal("", game.getGameState);
            game.csection_index = GAME_SECTION.AFTER_OT6;
            Assert.Equal("Elkezdve", game.getGameState);
            game.csection_index = GAME_SECTION.GAME_END;
            Assert.Equal("Befejezve", game.getGameState);
        }

        [Fact]
        public void DayAndTimeAreBudapestsNearMidnight()
        {
            var game = NewGame(MATCH_TYPE.NORMAL);
            // Budapest is one hour ahead of UTC on this winter date, so 23:30 UTC becomes 00:30 on
            // the next local day. The date text moves forward by one day along with the time.
            game.date = new System.DateTime(2026, 3, 10, 23, 30, 0, System.DateTimeKind.Utc);

            Assert.Equal("2026-03-11", game.date_s);
            Assert.Equal("00:30", game.time_s);
        }
    }
}
