/*
 * Covers the score sheet, GameEnd's signature and export actions, and the upload call. It uses the
 * signed-in tablet and the shared server from LeagueJobsTests. Sheet.createPDF builds an HTML
 * document, and AngleSharp parses it so the tests can read cell classes and ids. Upload tests
 * check the alert text, and some also compare LeagueServer.Received to show that no request was
 * sent.
 */
extern alias LeagueServerStub;
using System.IO;
using System.Linq;
using AngleSharp.Html.Parser;
using Xunit;
using ZenneBex.Classes;
using ZenneBex.Host;
using ZenneBex.Modals;
using ZenneBex.Services;
using LeagueServer = LeagueServerStub::ZenneBex.Server.LeagueServer;

namespace ZenneBex.Tests
{
    /// <summary>
    /// GameEnd's signatures and export, and the score sheet, against the server stand-in.
    /// </summary>
    public class SheetJobsTests
    {
        /// <summary>
        /// Saves game 1001 at GAME_END and opens it again, so the tablet is left on the GameEnd
        /// page.
        /// </summary>
        private static Tablet AtGameEnd()
        {
            var tablet = LeagueJobsTests.SignedIn();
            tablet.Do("tap 1001");
            App.cGame.csection_index = RPConst.GAME_SECTION.GAME_END;
            GameService.saveGame("1001").Wait();
            tablet.Do("back");
            tablet.Do("tap 1001");
            return tablet;
        }

        [Fact]
        public void SheetPreviewShowsTheGameFilledIntoTheTemplate()
        {
            var tablet = LeagueJobsTests.SignedIn();
            tablet.Do("tap 1001");
            string screen = tablet.Do("tap Jegyzőkönyv");

            // The screen line holding "web " ends with the path of the HTML file the preview
            // shows, and that file is read from disk.
            string html = File.ReadAllText(screen.Split('\n').First(l => l.Contains("web ")).Split("web ")[1].Trim());
            Assert.Contains("Debreceni Medvék", html);
            // No template marker such as #home_players# may be left unfilled.
            Assert.DoesNotContain("#home_players#", html);
        }

        [Fact]
        public void SheetMarksFoulsTimeoutsScoresAndPlayersWhoDidNotAppear()
        {
            var tablet = LeagueJobsTests.SignedIn();
            tablet.Do("tap 1001");
            var game = App.cGame;
            // The first player appears in the game and the second does not. Both are given jersey
            // numbers so their sheet rows can be found.
            var shooter = game.homePlayers[0];
            var benched = game.homePlayers[1];
            shooter.isInGame = true;
            shooter.isAppear = true;
            shooter._jersey = "7";
            benched.isInGame = true;
            benched.isAppear = false;
            benched._jersey = "9";
            game.csection_index = RPConst.GAME_SECTION.FIRST;
            EventService.addEvent(shooter, RPConst.TYPES.FAULT, RPConst.SUBTYPES.PERSONAL_FAULT, 0);
            EventService.addEvent(shooter, RPConst.TYPES.FAULT, RPConst.SUBTYPES.PERSONAL_FAULT, 0);
            EventService.addEvent(shooter, RPConst.TYPES.TIMEOUT);
            EventService.addEvent(shooter, RPConst.TYPES.SCORE, RPConst.SUBTYPES.TWO_SCORE, 2);
            game.csection_index = RPConst.GAME_SECTION.THIRD;
            EventService.addEvent(shooter, RPConst.TYPES.FAULT, RPConst.SUBTYPES.PERSONAL_FAULT, 0);

            var sheet = new HtmlParser().ParseDocument(tablet.Main.RunUntil(Sheet.createPDF(game)));

            var fouls = sheet.GetElementsByClassName("qfault").Select(c => c.TextContent.Trim()).ToList();
            // The two first-period fouls show as X, and the third-period foul shows as 3. The
            // ninth foul cell is also expected to hold X.
            Assert.Equal(new[] { "X", "X", "3" }, fouls.Take(3));
            Assert.Equal("X", fouls[8]);
            Assert.NotEqual("", sheet.GetElementById("home-timeout-r1-c1").TextContent.Trim());
            // The first score row's cells begin with the jersey, 7, and then the points, 2.
            var firstScore = sheet.GetElementsByClassName("ev-1-1").Select(c => c.TextContent.Trim()).ToList();
            Assert.Equal(new[] { "7", "2" }, firstScore.Take(2));
            var benchedRow = sheet.QuerySelectorAll("td.blue").First(td => td.TextContent.Trim() == benched.playerName).ParentElement;
            // Every cell in the row of the player who did not appear carries the strikeout class.
            Assert.All(benchedRow.Children, td => Assert.Contains("strikeout", td.ClassName ?? ""));
            // Building the sheet also writes the file at pdfLocation.
            Assert.True(File.Exists(game.pdfLocation));
        }

        [Fact]
        public void HalfTimeExtrasTotalFollowsTheirRowsWhenTheFirstHalfFillsItsBlock()
        {
            var tablet = LeagueJobsTests.SignedIn();
            tablet.Do("tap 1001");
            var game = App.cGame;
            // U11 makes the sheet keep half-time extras in rows of their own.
            game.matchType = RPConst.MATCH_TYPE.U11;
            var shooter = game.homePlayers[0];
            shooter.isInGame = true;
            shooter._jersey = "7";
            // There are 51 one-point scores in the first period, enough to fill its block of rows,
            // then one at half-time and one in the third period.
            foreach (var (section, count) in new[] { (RPConst.GAME_SECTION.FIRST, 51), (RPConst.GAME_SECTION.HALF_EXTRA, 1), (RPConst.GAME_SECTION.THIRD, 1) })
            {
                game.csection_index = section;
                for (int i = 0; i < count; i++)
                {
                    EventService.addEvent(shooter, RPConst.TYPES.SCORE, RPConst.SUBTYPES.ONE_SCORE, 1);
                }
            }

            var sheet = new HtmlParser().ParseDocument(tablet.Main.RunUntil(Sheet.createPDF(game)));
            // Each row class appears more than once, and the second element holds the value
            // checked here.
            string Total(string row) => sheet.GetElementsByClassName(row)[1].TextContent.Trim();
            // The three totals read 3, 1 and 52. The 52 is the 51 first-period points plus the
            // half-time extra.
            Assert.Equal(("3", "1", "52"), (Total("ev-1-3"), Total("ev-2-3"), Total("ev-2-4")));
        }

        [Fact]
        public void SignatureDrawnIsSavedOnTheGameAndShownInItsCell()
        {
            var tablet = AtGameEnd();
            tablet.Do("tap \"Vezető játékvezető aláírása\"");
            tablet.Do("draw imgSiganturePad");
            string screen = tablet.Do("tap OK");

            Assert.True(File.Exists(App.cGame.ref1Signature));
            // The saved file starts with the PNG signature bytes, so the pad is stored as a PNG
            // image.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(App.cGame.ref1Signature)[..4]);
            Assert.Contains("image " + App.cGame.ref1Signature, screen);
        }

        [Fact]
        public void ExportUploadsTheZipAndShowsTheServersAnswer()
        {
            var tablet = AtGameEnd();
            string screen = tablet.Do("tap \"Mérkőzés exportálása\"");

            // The alert shows the server's reply naming the uploaded zip.
            Assert.Contains("!! alert: Info / Stored 1001.zip", screen);
        }

        [Fact]
        public void ExportRefusedByTheServerShowsAnError()
        {
            var tablet = AtGameEnd();
            // uploadUrl is static, so the old value is kept here and put back in the finally
            // block. Without that, later tests would upload to the failing address.
            string uploadUrl = GameService.uploadUrl;
            GameService.uploadUrl = LeagueJobsTests.Server + "/xml/nothing.php";
            try
            {
                Assert.Contains("!! alert: Error / System.Net.Http.HttpRequestException", tablet.Do("tap \"Mérkőzés exportálása\""));
            }
            finally
            {
                GameService.uploadUrl = uploadUrl;
            }
        }

        [Fact]
        public void UploadWithoutAPdfFailsBeforeSending()
        {
            var tablet = AtGameEnd();
            // Clearing the PDF path makes uploadGame stop before it sends anything, which the
            // unchanged request count confirms.
            App.cGame.pdfLocation = "";
            int received = LeagueServer.Received;

            Assert.Equal("Failed", tablet.Main.RunUntil(GameService.uploadGame(App.cGame)));
            Assert.Equal(received, LeagueServer.Received);
        }

        [Fact]
        public void ExportOfflineSaysThereIsNoConnection()
        {
            var tablet = AtGameEnd();
            tablet.Do("network off");
            int received = LeagueServer.Received;

            Assert.Contains("!! alert: Error / No internet connection", tablet.Do("tap \"Mérkőzés exportálása\""));
            Assert.Equal(received, LeagueServer.Received);
        }
    }
}
