/*
 * Sets up the application: it holds game limits and shared state in static fields, picks a
 * language resource dictionary, adjusts TLS settings, attempts a login and opens either the game
 * list or the login page depending on the outcome. SetLanguageDictionary chooses the dictionary
 * from the current culture, which the constructor first forces to Hungarian, and stores it in
 * AppResources. Jersey data is loaded through JersayService on start and again on resume.
 * FillNumbers fills JNumbers with the selectable jersey numbers.
 */
using ZenneBex.Classes;
using ZenneBex;

using ZenneBex.Pages;
using ZenneBex.Services;
using System;
using System.Collections.Generic;
using System.Linq;

using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Net.Http;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using System.Reflection;
using System.Resources;
using System.Globalization;

namespace ZenneBex
{
    public partial class App : Application
    {
        public static bool loggingIn = false;
        public static LoginService lservice = new LoginService();
        public static string selectedLeague = "";
        public static List<RPLeague> leagues = new List<RPLeague>();
        public static Dictionary<string, string> knowedJersey = new Dictionary<string, string>();
        /// <summary>
        /// Game limits kept as mutable static ints, so a change made anywhere applies to every
        /// later reader.
        /// </summary>
        public static int quarterMinute = 10;
        public static int kindQuarterMinute = 8;
        public static int minPlayerCount = 5;
        public static int kenguruMinPlayerCount = 4;
        public static int playerMaxFaultCount = 5;
        public static int maxTimeout = 2;
        public static int teamMAxFault = 4;


        public static RPUser cUser { get; set; }
        public static RPLeague cleague
        {
            get
            {
                // The lookup runs on every read and matches the name exactly; it returns null when
                // selectedLeague names no league in the list.
                return leagues.FirstOrDefault(a => a.name == selectedLeague);
            }
        }
        public static RPGame cGame;


        public static DataSenderPool dataSenderPool = new DataSenderPool();
        public static ResourceDictionary AppResources = null;
        public static bool OnlineAwailable { get; set; }
        public static List<string> JNumbers = new List<string>();
        public static string lang = "";
        public void SetLanguageDictionary()
        {
            ResourceDictionary dict = new ResourceDictionary();
            // Only the hu-HU and en-US cultures load a file; any other culture leaves dict empty
            // and lang unchanged, yet the merged dictionaries are still cleared and replaced with
            // that empty dict below.
            switch (CultureInfo.CurrentCulture.ToString())
            {
                case "hu-HU":
                    lang = "hu";
                    dict.SetAndLoadSource(new Uri("hu-HU.xaml", UriKind.RelativeOrAbsolute), "hu-HU.xaml", GetType().GetTypeInfo().Assembly, null);
                    break;
                case "en-US":
                    lang = "en";
                    dict.SetAndLoadSource(new Uri("en-US.xaml", UriKind.RelativeOrAbsolute), "en-US.xaml", GetType().GetTypeInfo().Assembly, null);
                    break;
            }
            ThemeDictionary.MergedDictionaries.Clear();
            ThemeDictionary.MergedDictionaries.Add(dict);
            // The indexer of a dictionary finds the keys of a loaded Source only on that
            // dictionary itself, not through the one it is merged into.
            AppResources = dict;
        }

        public App()
        {

            if(Device.RuntimePlatform=="iOS")
            {
                Plugin.DeviceOrientation.CrossDeviceOrientation.Current.LockOrientation(Plugin.DeviceOrientation.Abstractions.DeviceOrientations.Portrait);
            }
            FillNumbers();
            // Certificates are accepted only when validation reported no SslPolicyErrors.
            ServicePointManager.ServerCertificateValidationCallback += (o, c, ch, er) => er == SslPolicyErrors.None;
            // The OR keeps any protocols already enabled and adds TLS 1.2, then TLS 1.3 on the
            // next line.
            ServicePointManager.SecurityProtocol |=SecurityProtocolType.Tls12;
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls13;
            InitializeComponent();
            // Points AppResources at the theme dictionary, read only after InitializeComponent;
            // SetLanguageDictionary replaces it two lines later.
            AppResources = ThemeDictionary;
            // Forcing hu-HU here means the switch in SetLanguageDictionary takes its hu-HU case
            // and lang becomes "hu".
            CultureInfo.CurrentCulture = new CultureInfo("hu-HU");
            SetLanguageDictionary();            
            // Blocks until the login task finishes; GameListPage is shown only when it returned
            // true and cUser was set, otherwise Login is shown.
            var result = lservice.loginWithPassword("", "", true).Result;
            if (cUser != null & result)
            {
                MainPage = new NavigationPage(new GameListPage());
            }
            else
            {
                MainPage = new NavigationPage(new Login());
            }
            if (Device.RuntimePlatform == "iOS")
            {
                // Moves the page content 20 units down on iOS.
                MainPage.Padding = new Thickness(0, 20, 0, 0);
            }
        }
        public static void FillNumbers()
        {
            // Index -1 yields "00", giving 101 entries: "00", "0", "1" up to "99"; JNumbers is
            // never cleared, so a second call appends another full set.
            for (int i = -1; i < 100; i++)
            {
                if (i == -1)
                {
                    JNumbers.Add("00");
                }
                else
                {
                    JNumbers.Add(i.ToString());
                }
            }
        }
        protected override void OnStart()
        {
            // The same load runs again in OnResume, so jersey data is refreshed each time the app
            // comes back.
            JersayService.loadKnowedJersay();
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
            JersayService.loadKnowedJersay();
        }
    }
}
