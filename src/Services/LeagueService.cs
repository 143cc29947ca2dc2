/*
 * Fetches a user's league list as JSON, either from the web service or from a local cache file
 * named after the id, and turns it into RPLeague objects in App.leagues. getLeagueByUser calls
 * load. load picks download when a connection is available or forced, falls back to the cached
 * file, and otherwise shows an error alert. download writes the raw response to the cache file so
 * later offline calls can read it.
 */
using System;
using System.Net;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZenneBex.Classes;
using System.Collections.Generic;
using Xamarin.Forms;
using ZenneBex.Misc;

namespace ZenneBex.Services
{
    public class LeagueService
    {
        public static string serviceUrl = "http://scoresheet-data.example/xml/digijkv/leagues.php?userid=";

        public async Task<Boolean> getLeagueByUser(string user_id, bool forceInternet)
        {
            // Task.Run over an async lambda yields a task of a task. Blocking on Result quickly
            // gives the inner task of load, which is then awaited.
            Task<Task<JObject>> jsonTask = Task.Run(async () => load(user_id, forceInternet));
            JObject leaguesData = await jsonTask.Result;
            if (leaguesData != null)
            {
                // The list is replaced only on non-null data, so a failed load keeps the previous
                // App.leagues.
                App.leagues = new List<RPLeague>();
                // Each property of the root object is one league, and its key is ignored. A value
                // lacking any of the six keys makes the indexer return null and ToString throw,
                // and nothing here catches it.
                foreach (KeyValuePair<string, JToken> leagueElem in leaguesData)
                {
                    RPLeague nl = new RPLeague
                    {
                        identifier = leagueElem.Value["id"].ToString(),
                        name = leagueElem.Value["name"].ToString(),
                        year = leagueElem.Value["year"].ToString(),
                        megyei = leagueElem.Value["megyei"].ToString(),
                        leagueid = leagueElem.Value["leagueid"].ToString(),
                        headerPath = leagueElem.Value["url"].ToString()
                    };
                    App.leagues.Add(nl);
                }
            }
            return leaguesData != null;
        }

        private async Task<JObject> load(string league_id, bool forceInternet)
        {
            if (Extras.getIsInternetAccessAvailable() || forceInternet)
            {
                JObject leagueData = await download(league_id);
                // An empty but non-null object still triggers the alert and is returned, so
                // getLeagueByUser reports true with an empty list.
                if (leagueData == null || leagueData.Count == 0)
                {
                        // load runs on a thread-pool thread, so the alert is posted to the UI
                        // thread. It is not awaited, so load returns at once.
                        Device.BeginInvokeOnMainThread(async () => {
                            object alertTitle ;
                            App.AppResources.TryGetValue("DataDownloadError", out alertTitle);
                            object okButton;
                            App.AppResources.TryGetValue("OK", out okButton);
                            // The "DataDownloadError" resource supplies the alert message, while
                            // the title stays the literal "Error".
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error", alertTitle.ToString(), okButton.ToString());
                        });
                }
                return leagueData;
            }
            else if (FileManager.FileExist(league_id + ".json"))
            {
                JObject leagueData = await readFromFile(league_id);
                // An empty or unreadable cache falls back to a download even without a detected
                // connection.
                if (leagueData == null || leagueData.Count == 0)
                {
                    JObject dwData = await download(league_id);
                    return dwData;
                }
                else return leagueData;
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () => {
                    object alertTitle;
                    App.AppResources.TryGetValue("DataDownloadError", out alertTitle);
                    object okButton;
                    App.AppResources.TryGetValue("OK", out okButton);
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error", alertTitle.ToString(), okButton.ToString());
                });
            }
            return null;
        }

        private async Task<JObject> readFromFile(string league_id)
        {
            try
            {
                string fileContent = FileManager.ReadFile(league_id + ".json", "", "");
                // Malformed or non-object JSON throws inside the try, and the method returns null.
                JObject content = JsonConvert.DeserializeObject<JObject>(fileContent);
                return content;
            }
            catch (Exception ex) { }
            return null;
        }

        public async Task<List<string>> getJSONFiles()
        {
            try
            {
                List<string> content = FileManager.GetJSONFiles();
                return content;
            }
            catch (Exception ex) { }

            return null;
        }
        
        public async Task<bool> deleteFromFile(string league_id)
        {
            try
            {
                return FileManager.DeleteFile(league_id + ".json");
            }
            catch (Exception ex) { }
            return false;
        }   
        
        public async static Task<JObject> download(string league_id)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(serviceUrl + league_id);
                // Timeout is in milliseconds, so 60000 is 60 seconds.
                request.Timeout = 60000;
                // Result blocks this call until the response arrives. A non-success status
                // surfaces as an exception and ends in null.
                HttpWebResponse response = (HttpWebResponse)request.GetResponseAsync().Result;

                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    string mainText = reader.ReadToEnd();

                    JObject content = JsonConvert.DeserializeObject<JObject>(mainText);
                    // Only a response that parses to a non-null object is cached, so a failed or
                    // empty download never overwrites the previous file.
                    if (content != null) FileManager.SaveToFile(league_id + ".json", mainText);
                    return content;
                }
            }
            catch (Exception ex)
            {
            }
            return null;
        }

    }
}
