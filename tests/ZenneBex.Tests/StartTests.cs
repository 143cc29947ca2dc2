/*
 * Covers how the app starts, plus the photo source picker, and provides NewHome, the per-test
 * reset used by every test class. NewHome points HOME at a new temporary folder, and the app keeps
 * its files under that folder's Documents directory. It also clears the static user, league and
 * jersey state and marks the network as connected. The start-up tests then either leave that
 * folder empty or seed it with a stored user, and check which page opens.
 */
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Xunit;
using ZenneBex.Helpers;
using ZenneBex.Host;
using ZenneBex.Pages;

namespace ZenneBex.Tests
{
    public class StartTests
    {
        /// <summary>
        /// A new, empty documents folder for the app.
        /// </summary>
        public static string NewHome()
        {
            // A unique folder for each call means no test reads files written by another.
            string home = Path.Combine(Path.GetTempPath(), "zennebex-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("HOME", home);
            // A new process starts with no signed-in user, on a connected tablet.
            App.cUser = null;
            App.selectedLeague = "";
            // These statics outlive a test, so they are reset to what a new process would have.
            App.knowedJersey = new System.Collections.Generic.Dictionary<string, string>();
            Xamarin.Essentials.Connectivity.NetworkAccess = Xamarin.Essentials.NetworkAccess.Internet;
            return home;
        }

        [Fact]
        public void LoginScreenOpensInHungarian()
        {
            NewHome();
            // Started without a server address, the app still shows its Hungarian login screen.
            var tablet = Tablet.Start();

            string screen = tablet.Show();
            Assert.Contains("== Login", screen);
            Assert.Contains("[Bejelentkezés]", screen);
            Assert.Contains("usernameEntry: entry (Felhasználónév)", screen);
        }

        [Fact]
        public void StoredUserOpensTheGameListAtStart()
        {
            string home = NewHome();
            // The user data is encrypted with RNCryptor under the password and Base64-encoded. It
            // is written to the same file the app reads, and the password goes into SecureStorage.
            // Together these let the app open the user with no sign-in step.
            string data = Convert.ToBase64String(new RNCryptor.Encryptor().Encrypt(Encoding.ASCII.GetBytes("{\"token\":\"t1\",\"leagues\":\"1\"}"), "titok123"));
            Directory.CreateDirectory(Path.Combine(home, "Documents", "data", "user"));
            File.WriteAllText(Path.Combine(home, "Documents", "data", "user", "cuser.json"), JsonConvert.SerializeObject(new { id = "jegyzo", data, username = "jegyzo" }));
            Xamarin.Essentials.SecureStorage.SetAsync("password", "titok123").Wait();

            // The address given is a local port other than the league server's, so the game list
            // must open from the stored user alone.
            Tablet.Start("http://127.0.0.1:9");

            Assert.IsType<GameListPage>(Screen.Underneath());
            Assert.Equal("jegyzo", App.cUser.username);
        }

        [Theory]
        [InlineData("Kamera", "mediaResult")]
        [InlineData("Galéria", "mediaResult")]
        [InlineData(null, "cancel")]
        public void PhotoPickerAnswersWithTheSourceChosen(string source, string status)
        {
            NewHome();
            var tablet = Tablet.Start();
            // The picker waits for the action sheet to be answered. Settle lets the sheet appear
            // before the test reads the screen.
            var pick = MediaFilePicker.PickPhotoAsync();
            tablet.Settle();
            Assert.Contains("!! action sheet: " + Constants.chooseOrTakePickPhotoSource, tablet.Show());

            tablet.Do(source == null ? "back" : "answer " + source);
            var result = tablet.Main.RunUntil(pick);

            Assert.Equal(status, (string)result["status"]);
            // For either source the result points to a file that exists, while cancelling gives no
            // file.
            Assert.Equal(source != null, source != null && File.Exists((string)result["value"]["FullPath"]));
        }
    }
}
