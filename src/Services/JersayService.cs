/*
 * Loads and saves the App.knowedJersey string-to-string dictionary as JSON in the file
 * "knowedjersey.json". Both methods catch any exception and report it only as a false result.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZenneBex.Classes;
using System.Collections.Generic;
using Xamarin.Forms;
using ICSharpCode.SharpZipLib.Zip;
using ZenneBex.Misc;

namespace ZenneBex.Services
{
    public static class JersayService
    {
        public async static Task<bool> loadKnowedJersay()
        {
            try
            {
                string fileContent = FileManager.ReadFile("knowedjersey.json", "", "");
                Dictionary<string, string> data = JsonConvert.DeserializeObject<Dictionary<string, string>>(fileContent);
                // A file whose JSON yields null leaves the current dictionary unchanged, yet still
                // returns true.
                if (data != null) App.knowedJersey = data;
                return true;
            }
            catch (Exception ex)
            {

            }
            return false;
        }

        public async static Task<bool> saveKnowedJersay()
        {
            try
            {
                string fileContent = JsonConvert.SerializeObject(App.knowedJersey);
                return FileManager.SaveToFile("knowedjersey.json", fileContent);
            }
            catch (Exception ex) { }
            return false;
        }
    }
}
