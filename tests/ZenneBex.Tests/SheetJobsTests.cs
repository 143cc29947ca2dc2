using System.IO;
using Xunit;
using ZenneBex.Classes;
using ZenneBex.Host;
using ZenneBex.Services;

namespace ZenneBex.Tests
{
    /// <summary>
    /// GameEnd's signatures and export, and the score sheet, against the server stand-in.
    /// </summary>
    public class SheetJobsTests
    {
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
        public void SignatureDrawnIsSavedOnTheGameAndShownInItsCell()
        {
            var tablet = AtGameEnd();
            tablet.Do("tap \"Vezető játékvezető aláírása\"");
            tablet.Do("draw imgSiganturePad");
            string screen = tablet.Do("tap OK");

            Assert.True(File.Exists(App.cGame.ref1Signature));
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(App.cGame.ref1Signature)[..4]);
            Assert.Contains("image " + App.cGame.ref1Signature, screen);
        }

        [Fact]
        public void ExportUploadsTheZipAndShowsTheServersAnswer()
        {
            var tablet = AtGameEnd();
            string screen = tablet.Do("tap \"Mérkőzés exportálása\"");

            Assert.Contains("!! alert: Info / Stored 1001.zip", screen);
        }

        [Fact]
        public void ExportOfflineSaysThereIsNoConnection()
        {
            var tablet = AtGameEnd();
            tablet.Do("network off");

            Assert.Contains("!! alert: Error / No internet connection", tablet.Do("tap \"Mérkőzés exportálása\""));
        }
    }
}
