/*
 * Logs a user in from a server record whose "data" field is Base64, RNCryptor-encrypted JSON that
 * is decrypted with the password. load either downloads that record or reads the copy cached in
 * cuser.json under "user". download also stores the password in SecureStorage, so later offline
 * logins decrypt with the stored value instead of the one passed in. A successful login sets
 * App.cUser, and logout clears App.cUser, the stored password and the cache file.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZenneBex.Classes;
using ZenneBex.Misc;
using System.Linq;
using Xamarin.Forms;
using Rollbar;
using Xamarin.Essentials;

namespace ZenneBex.Services
{
    public class LoginService
    {
        public static string serviceUrl = "http://scoresheet-data.example/xml/digijkv/userlogin.php";
         
        public async Task<bool> loginWithPassword(string username, string password, bool offline = false)
        {
            // This uses the same nested-task pattern as the league loader, with load running on
            // the thread pool.
            Task<Task<JObject>> jsonTask = Task.Run(async () => load(username, password, offline));
            JObject resultData = await jsonTask.Result;
            // Null means no cache when offline, a failed download, or an unreadable cache file.
            if (resultData == null) return false;
            string userData = resultData["data"].ToString();
            if (!string.IsNullOrEmpty(userData))
            {
                RNCryptor.Decryptor decryptor = new RNCryptor.Decryptor();

                byte[] decodedUserData = Convert.FromBase64String(userData);
                if (offline)
                {
                    // Offline mode ignores the supplied password. After logout removes the stored
                    // one, this yields "" and the login fails.
                    password = await SecureStorage.GetAsync("password") ?? "";
                }
                if (string.IsNullOrEmpty(password)) 
                    return false;

                // Only a non-null decryption result goes on to build the user.
                byte[] uData = decryptor.Decrypt(decodedUserData, password);
                if (uData != null)
                {
                    // ASCII decoding turns any byte above 127 into '?'.
                    string text = Encoding.ASCII.GetString(uData);
                    if (!string.IsNullOrEmpty(text))
                    {
                        JObject userContent = JsonConvert.DeserializeObject<JObject>(text);
                        App.cUser = new RPUser
                        {
                            id = resultData["username"] != null ? resultData["username"].ToString() : resultData["id"].ToString(),
                            username = resultData["username"] != null ? resultData["username"].ToString() : resultData["id"].ToString(),
                            password = password,
                            token = userContent["token"].ToString(),
                            leagues = userContent["leagues"].ToString().Split(',').ToList()
                        };
                    }
                }
            }
            // App.cUser is set only on success and never cleared here, so a user set by an earlier
            // call also yields true.
            return App.cUser != null;
        }

        public async Task<bool> logout()
        {
            App.cUser = null;
            SecureStorage.Remove("password");
            bool result = await removeFile();
            return result;
        }    
        
        private async Task<JObject> load(string username, string password, bool offline)
        {
            if (offline && !FileManager.FileExist("cuser.json", "user", ""))
            {
                return null;
            }

            // Online logins return the download result directly and do not fall back to the cache
            // if it fails.
            if (Extras.getIsInternetAccessAvailable() && !offline)
            {
                JObject data = await download(username, password);
                return data;
            }

            // This is reached offline with a cache present, or online mode without a detected
            // connection.
            if (FileManager.FileExist("cuser.json", "user", ""))
            {
                JObject oldContent = await readFromFile(username, password);
                return oldContent;
            }

            return null;
        }

        private async Task<JObject> readFromFile(string username, string password)
        {
            try
            {
                string fileContent = FileManager.ReadFile("cuser.json", "user", "");
                JObject content = JsonConvert.DeserializeObject<JObject>(fileContent);
                return content;
            }
            catch (Exception ex) { }
            return null;
        }

        private async Task<bool> removeFile()
        {
            try
            {
                return FileManager.DeleteFile("cuser.json", "user", "");
            }
            catch (Exception ex) { }

            return false;
        }
        
        private async Task<JObject> download(string username, string password)
        {
            try
            {
                // Only the escaped username is sent, and the password never leaves the device; it
                // serves solely as the decryption key.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(serviceUrl + "?user=" + Uri.EscapeDataString(username));
                request.Timeout = 60000;
                HttpWebResponse response = await request.GetResponseAsync() as HttpWebResponse;

                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    string mainText = reader.ReadToEnd();
                    JObject content = JsonConvert.DeserializeObject<JObject>(mainText);
                    // The password is stored only after the response parsed, so a failed request
                    // keeps the previous value.
                    await SecureStorage.SetAsync("password", password);
                    content["username"] = username;
                    FileManager.SaveToFile("cuser.json", JsonConvert.SerializeObject(content), "user");
                    return content;
                }

            }
            catch (Exception ex)
            {
                // Failures are wrapped and sent to Rollbar at debug level on the UI thread, and
                // the method returns null.
                Device.BeginInvokeOnMainThread(async () => {
                    Exception exception = new Exception("Web exception", ex);
                    RollbarLocator.RollbarInstance.Debug(exception);
                });
            }
            return null;
        }
    }
}
