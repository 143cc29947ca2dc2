/*
 * Reads, writes, lists and deletes text files under a data folder in the app's document directory,
 * optionally nested by league name and then game id. It also checks storage permission and turns a
 * file's bytes into Base64. The file methods build their path as
 * data[/league_name][/game_id]/fileName and turn any exception into a plain result (false, an
 * empty string or an empty list) instead of throwing. ReadFile and DeleteFile call FileExist with
 * the same arguments before touching the file.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;

namespace ZenneBex.Misc
{
    public class FileManager
    {

        /// <summary>
        /// Path example: league "L1", game "7" and file "x.json" give
        /// &lt;documents&gt;/data/L1/7/x.json; an empty league with a game id gives data/7, so the
        /// two levels are added independently.
        /// </summary>
        public static bool FileExist(string fileName, string league_name = "", string game_id = "")
        {
            try
            {
                string jsonDir = "data";
                if (!String.IsNullOrEmpty(league_name))
                {
                    jsonDir = jsonDir + "/" + league_name;
                }

                if (!String.IsNullOrEmpty(game_id))
                {
                    jsonDir = jsonDir + "/" + game_id;
                }

                string filePath = Path.Combine(getDocumentDir(), jsonDir + "/" + fileName);

                return File.Exists(filePath);
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public static string getDocumentDir()
        {
            string dir = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

            // On UWP the local application data folder replaces MyDocuments.
            if (Device.RuntimePlatform == "UWP")
            {
                dir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            }

            return dir;
        }

        /// <summary>
        /// Creates each missing folder level before writing and overwrites any existing file;
        /// returns false on any error.
        /// </summary>
        public static bool SaveToFile(string fileName, string data, string league_name = "", string game_id = "")
        {
            try
            {
                string jsonDir = "data";
                Directory.CreateDirectory(Path.Combine(getDocumentDir(), jsonDir));
                if (!String.IsNullOrEmpty(league_name))
                {
                    jsonDir = jsonDir + "/" + league_name;
                    var dir = Path.Combine(getDocumentDir(), jsonDir);

                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }
                }

                if (!String.IsNullOrEmpty(game_id))
                {
                    jsonDir = jsonDir + "/" + game_id;
                    var dir = Path.Combine(getDocumentDir(), jsonDir);

                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }
                }

                string filePath = Path.Combine(getDocumentDir(), jsonDir + "/" + fileName);

                File.WriteAllText(filePath, data);

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns an empty string both for a missing file and on an error, so callers cannot tell
        /// either case from an empty file.
        /// </summary>
        public static string ReadFile(string fileName, string league_name = "", string game_id = "")
        {
            try
            {
                string jsonDir = "data";
                if (!String.IsNullOrEmpty(league_name))
                {
                    jsonDir = jsonDir + "/" + league_name;
                }

                if (!String.IsNullOrEmpty(game_id))
                {
                    jsonDir = jsonDir + "/" + game_id;
                }

                string filePath = Path.Combine(getDocumentDir(), jsonDir + "/" + fileName);

                if (FileExist(fileName, league_name, game_id))
                {
                    string data = File.ReadAllText(filePath);
                    return data;
                }

                return "";
            }
            catch (Exception ex)
            {
                return "";
            }
        }

        /// <summary>
        /// Lists only .json files directly in the data folder, as full paths, not those in league
        /// or game subfolders; a missing data folder makes EnumerateFiles throw, which yields an
        /// empty list.
        /// </summary>
        public static System.Collections.Generic.List<string> GetJSONFiles()
        {
            try
            {
                string jsonDir = "data";

                var dir = Path.Combine(getDocumentDir(), jsonDir);
                var files = Directory.EnumerateFiles(dir, "*.json").ToList();

                return files;
            }
            catch (Exception ex)
            {
                return new System.Collections.Generic.List<string>();
            }
        }

        /// <summary>
        /// Returns true whether or not the file existed, and false only when an exception occurs.
        /// </summary>
        public static bool DeleteFile(string fileName, string league_name = "", string game_id = "")
        {
            try
            {
                string jsonDir = "data";
                if (!String.IsNullOrEmpty(league_name))
                {
                    jsonDir = jsonDir + "/" + league_name;
                }

                if (!String.IsNullOrEmpty(game_id))
                {
                    jsonDir = jsonDir + "/" + game_id;
                }

                string filePath = Path.Combine(getDocumentDir(), jsonDir + "/" + fileName);

                if (FileExist(fileName, league_name, game_id))
                {
                    File.Delete(filePath);
                }

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Asks for storage permission only when it is not yet granted, showing a rationale alert
        /// first if the plugin asks for one. Returns the requested status when the result has a
        /// Storage entry, otherwise the original status. The check and rationale calls block on
        /// Result rather than awaiting.
        /// </summary>
        public static async Task<PermissionStatus> CheckPermission()
        {
            PermissionStatus status = CrossPermissions.Current
                                                 .CheckPermissionStatusAsync(Permission.Storage).Result;
            if (status != PermissionStatus.Granted)
            {
                if (CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Storage).Result)
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Need storage", "To view files this application needs permissions to access storage.", "OK");
                }

                var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Storage });
                //Best practice to always check that the key exists
                if (results.ContainsKey(Permission.Storage))
                    status = results[Permission.Storage];
            }
            return status;
        }
        /// <summary>
        /// Never requests permission itself: it returns Base64 only when storage permission is
        /// already granted and the file exists, otherwise an empty string.
        /// </summary>
        public static string toBase64String(string path)
        {
            PermissionStatus status = CrossPermissions.Current
                                                 .CheckPermissionStatusAsync(Permission.Storage).Result;
            if (status == PermissionStatus.Granted && File.Exists(path))
            {
                byte[] photoBytes = File.ReadAllBytes(path);
                return System.Convert.ToBase64String(photoBytes);
            }
            return "";
        }
    }
}
