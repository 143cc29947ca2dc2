/*
 * Drives the app's pages through Tablet commands against a league server that runs inside the test
 * process. The tests cover signing in, the game list, its filters and league picker, erasing and
 * refreshing stored data, adding and resetting games, logging out, and which page opens at each
 * stage of a game. The tests share one server and start from a new documents folder through
 * StartTests.NewHome. Each Tablet.Do call returns the screen text, and the assertions search that
 * text. Offline tests record LeagueServer.Received beforehand to show that no request reached the
 * server.
 */
extern alias LeagueServerStub;
using System;
using System.IO;
using System.Linq;
using Xunit;
using ZenneBex.Classes;
using ZenneBex.Host;
using ZenneBex.Modals;
using ZenneBex.Pages;
using ZenneBex.Services;
using LeagueServer = LeagueServerStub::ZenneBex.Server.LeagueServer;

namespace ZenneBex.Tests
{
    /// <summary>
    /// Sign-in, the game list and its actions, through the app's pages against the league server
    /// stand-in started in this process.
    /// </summary>
    public class LeagueJobsTests
    {
        /// <summary>
        /// The server starts the first time it is needed and is then shared by every test. Port 0
        /// lets the operating system choose a free port, and the server's data goes to a new
        /// temporary folder. The first bound URL is the address the tablets connect to.
        /// </summary>
        private static readonly Lazy<string> server = new Lazy<string>(() =>
        {
            var app = LeagueServer.StartAsync("http://127.0.0.1:0", null, Path.Combine(Path.GetTempPath(), "zennebex-server-" + Guid.NewGuid().ToString("N"))).Result;
            return app.Urls.First();
        });

        /// <summary>
        /// Public so that SheetJobsTests can build URLs on the same server.
        /// </summary>
        public static string Server => server.Value;

        /// <summary>
        /// Gives a tablet that is signed in and showing the game list, starting from an empty
        /// documents folder.
        /// </summary>
        public static Tablet SignedIn()
        {
            StartTests.NewHome();
            var tablet = Tablet.Start(server.Value);
            tablet.Do("type usernameEntry jegyzo");
            tablet.Do("type passwordEntry titok123");
            tablet.Do("tap Bejelentkezés");
            return tablet;
        }

        /// <summary>
        /// Opens game 1001, saves it at the given section, and goes back to the list.
        /// </summary>
        private static void SaveGame1001At(Tablet tablet, RPConst.GAME_SECTION section)
        {
            tablet.Do("tap 1001");
            App.cGame.csection_index = section;
            // Saving writes csection_index into the stored game, so the next time game 1001 is
            // opened the page chosen follows that stage.
            GameService.saveGame("1001").Wait();
            tablet.Do("back");
        }

        private static string SignIn(string user, string password)
        {
            StartTests.NewHome();
            var tablet = Tablet.Start(server.Value);
            tablet.Do("type usernameEntry " + user);
            tablet.Do("type passwordEntry " + password);
            // The returned text is the screen after the sign-in button is tapped, whether sign-in
            // worked or failed.
            return tablet.Do("tap Bejelentkezés");
        }

        [Fact]
        public void SignInOpensTheGameListAndRemembersTheUser()
        {
            string screen = SignIn("jegyzo", "titok123");

            Assert.Contains("== GameListPage", screen);
            // The token is the one the server gives back, not one typed by the test.
            Assert.Equal("YOUR_API_TOKEN", App.cUser.token);
            Assert.True(Misc.FileManager.FileExist("cuser.json", "user", ""));
            // The stored user file must not contain the typed password in plain text.
            Assert.DoesNotContain("titok123", Misc.FileManager.ReadFile("cuser.json", "user", ""));
        }

        [Theory]
        [InlineData("jegyzo", "rossz")]
        [InlineData("senki", "titok123")]
        [InlineData("jegyzo", "\"\"")]
        public void FailedSignInShowsTheErrorAndClearsThePassword(string user, string password)
        {
            string screen = SignIn(user, password);

            Assert.Contains("== Login", screen);
            Assert.Contains("messageLabel: \"Belépési hiba\"", screen);
            // The password entry shows only its placeholder, so the typed password was cleared.
            Assert.Contains("passwordEntry: entry (Jelszó)", screen);
        }

        [Fact]
        public void GameListWithoutAStoredUsernameTakesItsLoadingPopupDown()
        {
            var tablet = SignedIn();
            // Clearing the username and then building the list page makes it take its path for a
            // missing username. Running the main loop for 500 ms gives any loading popup time to
            // be shown and removed again.
            App.cUser.username = "";
            new GameListPage();
            tablet.Main.RunFor(500);
            Assert.Empty(Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack);
        }

        [Fact]
        public void GameListShowsTheLeaguesGamesAndFiltersThem()
        {
            var tablet = SignedIn();
            // The user's two leagues appear in the picker, and the first is selected.
            Assert.Contains("league_cb: picker {Férfi NB II Kelet | Pest megyei U20 bajnokság} selected: Férfi NB II Kelet", tablet.Show());
            Assert.Contains("\"Debreceni Medvék - Nyíregyházi Sasok\"", tablet.Show());

            string filtered = tablet.Do("type filter_entry Egri");
            Assert.Contains("\"Miskolci Vasasok - Egri Bikák\"", filtered);
            Assert.DoesNotContain("Debreceni Medvék - Nyíregyházi Sasok", filtered);
            // Tapping X clears the filter, and the hidden game comes back.
            Assert.Contains("Debreceni Medvék - Nyíregyházi Sasok", tablet.Do("tap X"));

            string other = tablet.Do("pick league_cb \"Pest megyei U20 bajnokság\"");
            Assert.Contains("\"Gödöllői Szarvasok - Váci Révészek\"", other);
            string updated = tablet.Do("tap \"Adatbázis frissítése\"");
            Assert.Contains("!! alert: Information / Finished.", updated);
            // After a refresh the league the user chose stays selected.
            Assert.Contains("selected: Pest megyei U20 bajnokság", updated);
        }

        [Fact]
        public void GameListWorksOfflineFromTheStoredFilesOnly()
        {
            // The first sign-in, while online, stores the league files. The app is then started
            // again with no user in memory, so the user and the list must both come from disk.
            SignedIn().Do("network off");
            App.cUser = null;
            // Taking the server's request count here lets the test show later that the offline
            // refresh never reached the server.
            int received = LeagueServer.Received;
            var tablet = Tablet.Start(server.Value);
            Assert.Contains("\"Debreceni Medvék - Nyíregyházi Sasok\"", tablet.Show());

            tablet.Do("tap \"Adatbázis törlése\"");
            tablet.Do("answer Igen");
            string screen = tablet.Do("tap \"Adatbázis frissítése\"");
            Assert.DoesNotContain("Debreceni Medvék - Nyíregyházi Sasok", screen);
            // With the stored data erased and no network, the refresh shows a download error and
            // then, after OK, a second alert.
            Assert.Contains("!! alert: Error / Az adatok letöltése nem sikerült.", screen);
            Assert.Equal(received, LeagueServer.Received);
            Assert.Contains("!! alert: Alert / Failed.", tablet.Do("answer OK"));
        }

        [Fact]
        public void EraseDeletesTheStoredGamesOnlyOnYes()
        {
            var tablet = SignedIn();
            tablet.Do("pick league_cb \"Pest megyei U20 bajnokság\"");
            // Saving a game in the second league creates a stored game file under that league, so
            // the erase has files in both leagues to remove.
            tablet.Do("tap 2001");
            GameService.saveGame("2001").Wait();
            tablet.Do("back");
            tablet.Do("pick league_cb \"Férfi NB II Kelet\"");
            tablet.Do("tap \"Adatbázis törlése\"");
            // Answering No keeps the list unchanged.
            Assert.Contains("Debreceni Medvék - Nyíregyházi Sasok", tablet.Do("answer Nem"));

            tablet.Do("tap \"Adatbázis törlése\"");
            string screen = tablet.Do("answer Igen");
            Assert.DoesNotContain("row 0", screen);
            // Answering Yes removes the user's list file and the saved game files of both leagues.
            Assert.False(Misc.FileManager.FileExist("jegyzo.json", "", ""));
            Assert.False(Misc.FileManager.FileExist("1001.json", "2401", "1001"));
            Assert.False(Misc.FileManager.FileExist("2001.json", "2402", "2001"));
        }

        [Fact]
        public void AddedGameJoinsTheListAndAMissingTeamIsRefused()
        {
            var tablet = SignedIn();
            tablet.Do("tap \"Mérkőzés hozzáadása\"");
            tablet.Do("type id_text 9001");
            tablet.Do("pick homeTeam Egri");
            // The first try picks only a home team, and adding it brings up an alert instead of a
            // new row.
            Assert.Contains("!! alert:", tablet.Do("tap \"Mérkőzés hozzáadása\""));

            tablet.Do("answer OK");
            tablet.Do("tap \"Mérkőzés hozzáadása\"");
            tablet.Do("type id_text 9001");
            tablet.Do("pick homeTeam Egri");
            tablet.Do("pick awayTeam Debreceni");
            tablet.Do("pick date_text 2025-12-06");
            tablet.Do("pick time_text 18:30");
            string screen = tablet.Do("tap \"Mérkőzés hozzáadása\"");
            // The new row shows the picked date and time, the id, and "home - away".
            Assert.Contains("\"2025-12-06 18:30\"", screen);
            Assert.Contains("\"9001\"", screen);
            Assert.Contains("\"Egri Bikák - Debreceni Medvék\"", screen);
        }

        [Fact]
        public void ResetReloadsTheGameFromTheLeagueData()
        {
            var tablet = SignedIn();
            // The game is first saved in the third period, so the reset has stored progress to
            // throw away.
            SaveGame1001At(tablet, RPConst.GAME_SECTION.THIRD);

            tablet.Do("menu 1001 Visszaállítás");
            tablet.Do("tap 1001");
            Assert.IsType<GameStart>(Screen.Underneath());
            // After the reset the game opens at its start page, back at GAME_START.
            Assert.Equal(RPConst.GAME_SECTION.GAME_START, App.cGame.csection_index);
        }

        [Fact]
        public void ResetOfflineWithoutTheLeagueFileKeepsTheList()
        {
            var tablet = SignedIn();
            tablet.Do("network off");
            // Deleting league 2401's file while offline leaves the reset with no league data to
            // reload from. The list must still show the game afterwards.
            Misc.FileManager.DeleteFile("2401.json", "2401", "");

            Assert.Contains("\"1001\"", tablet.Do("menu 1001 Visszaállítás"));
        }

        [Fact]
        public void LogoutLeavesTheLoginScreenAloneAndForgetsTheUser()
        {
            var tablet = SignedIn();
            string screen = tablet.Do("tap Kijelentkezés");

            Assert.Contains("== Login", screen);
            // Login must be the only page on the navigation stack, so going back cannot return to
            // the game list.
            Assert.Single(App.Current.MainPage.Navigation.NavigationStack);
            Assert.False(Misc.FileManager.FileExist("cuser.json", "user", ""));
            // Logging out also removes the password from SecureStorage, not only the user file.
            Assert.Null(Xamarin.Essentials.SecureStorage.GetAsync("password").Result);
            Assert.IsType<Login>(Screen.Underneath());
        }

        [Theory]
        [InlineData(RPConst.GAME_SECTION.GAME_START, typeof(GameStart))]
        [InlineData(RPConst.GAME_SECTION.SECOUND, typeof(GameEdit))]
        [InlineData(RPConst.GAME_SECTION.GAME_END, typeof(GameEnd))]
        public void OpeningAGameShowsThePageOfItsStage(RPConst.GAME_SECTION section, Type page)
        {
            var tablet = SignedIn();
            // Opening the game takes the stage it was saved with.
            SaveGame1001At(tablet, section);

            tablet.Do("tap 1001");
            Assert.IsType(page, Screen.Underneath());
        }

        [Fact]
        public void DownloadLeagueSelectDownloadsThatLeaguesGames()
        {
            var tablet = SignedIn();
            // The league's file is deleted first, so the assertion can only pass if selecting the
            // league downloads it again.
            Misc.FileManager.DeleteFile("2402.json", "2402", "");
            App.Current.MainPage.Navigation.PushAsync(new DownloadLeague());
            // Settle lets the pushed page load its list before a row is chosen from its menu.
            tablet.Settle();

            tablet.Do("menu 57 Select");
            Assert.True(Misc.FileManager.FileExist("2402.json", "2402", ""));
        }
    }
}
