/*
 * Loads a league's JSON document and fills an RPLeague with its short name, teams, games, players,
 * arenas and referees. The document comes from a cached file per league, or from a download when
 * forced or when no cache exists. Single game states are saved, reloaded and deleted as JSON files
 * under the league's folder, and can be swapped into App.cleague.games. For submission, exportGame
 * and uploadGame write info.json and data.json into the game folder, compressGame zips them with
 * the PDF (and, for export, signature copies), and uploadFile posts the zip and returns the server
 * reply text. Most calls read the shared static App.cleague and App.cGame, so these must be set
 * first, and most failures are reported to Rollbar and become false, null or an error string.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using ZenneBex.Classes;
using System.Net.Http.Headers;
using System.Net.Http;
using ZenneBex.Misc;
using Xamarin.Forms;
using ICSharpCode.SharpZipLib.Zip;
using System.Linq;

using RPLeague = ZenneBex.Classes.RPLeague;
using RPGame = ZenneBex.Classes.RPGame;
using RPTeam = ZenneBex.Classes.RPTeam;
using RPPlayer = ZenneBex.Classes.RPPlayer;
using RPArea = ZenneBex.Classes.RPArea;
using RPReferee = ZenneBex.Classes.RPReferee;
using ZenneBex.Modals;

namespace ZenneBex.Services
{
/// <summary>
/// Json.NET serializes the five properties under their lowercase names into info.json. Both callers
/// build it as string, string, List&lt;string&gt;, int, string, so the file carries the data file
/// name, a path, image file names, a number and a PDF name.
/// </summary>
struct UploadInfo<T, U, V, T2, U2>
{
    public UploadInfo(T data, U path, V images, T2 type, U2 pdfname)
    {
       this.data = data;
       this.path = path;
       this.images = images;
       this.type = type;
       this.pdfname = pdfname;
    }
    public T data { get; set; }
    public U path { get; set; }
    public V images { get; set; }
    public T2 type { get; set; }
    public U2 pdfname { get; set; }
}

    public static class GameService
    {
        /// <summary>
        /// The league identifier is appended directly after the query parameter, so download and
        /// addGame request this string plus l_id.
        /// </summary>
        public static string serviceUrl = "http://league-data.example/xml/digijkv/getgames.php?nat=";
        /// <summary>
        /// Target of the multipart POST in uploadFile.
        /// </summary>
        public static string uploadUrl = "http://league-data.example/xml/getdata.php";

        /// <summary>
        /// Loads the league document through load, using the cache unless forceInternet is set,
        /// then replaces each section whose key is present. A section whose key is absent leaves
        /// the league's existing value untouched. Returns false when nothing was loaded or any
        /// section fails to convert, and sections handled before the failing one stay applied.
        /// </summary>
        public static async Task<bool> getGames(RPLeague league, bool forceInternet)
        {
            // .Result blocks until the outer task yields the task created by load, which is then
            // awaited for the document or null.
            JObject j = await Task.Run(async () => load(league.identifier, forceInternet)).Result;
            // Offline with no stored file there is nothing to read.
            if (j == null) return false;

            try
            {
                // A failure in this section is handled differently from the others: it shows an
                // alert with the exception text instead of logging to Rollbar.
                if (j.ContainsKey("league"))
                {
                    league.short_name = j["league"]["short"].ToString();
                }
            }
            catch (Exception e)
            {
                
                // Alerts have to be shown on the UI thread, so the dialog is queued there, and the
                // method returns false without waiting for it to be dismissed.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                {
                    object displayalert;
                    // The button caption is looked up in the app's resource dictionary under the
                    // key OK.
                    App.AppResources.TryGetValue("OK", out displayalert);
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error", e.ToString(), displayalert.ToString());
                });
                return false;
              
            }

            try
            {
                if (j.ContainsKey("teams"))
                {
                    // A new list replaces any previous teams, so calling this again does not pile
                    // up duplicates; the same holds for each section below.
                    league.teams = new List<RPTeam>();
                    foreach (var jtoken in j["teams"])
                    {
                        RPTeam obj = jtoken.ToObject<RPTeam>();
                        league.teams.Add(obj);
                    }
                }
            }
            catch (Exception e)
            {
                var ee = new Exception("team exception", e);
                Rollbar.RollbarLocator.RollbarInstance.Debug(ee);
                return false;
            }

            try
            {
                if (j.ContainsKey("games"))
                {
                    league.games = new List<RPGame>();
                    foreach (var jtoken in j["games"])
                    {
                        RPGame obj = jtoken.ToObject<RPGame>();
                        league.games.Add(obj);
                    }
                }
            }
            catch (Exception e)
            {
                var ee = new Exception("game exception", e);
                Rollbar.RollbarLocator.RollbarInstance.Debug(ee);
                return false;
            }

            try
            {
                if (j.ContainsKey("players"))
                {
                    // Players are converted with a serializer set to DateParseHandling.None,
                    // unlike the other sections, which use the default conversion.
                    var a = new JsonSerializer
                    {
                        DateParseHandling = DateParseHandling.None
                    };
                    league.players = new List<RPPlayer>();
                    foreach (var jtoken in j["players"])
                    {
                        
                        var o = jtoken.ToObject<JObject>();
                        // 0000-00-00 is not a valid calendar date, since there is no year or month
                        // zero. That value and a missing birthdate2 are both set to an explicit
                        // null before conversion.
                        if (o.ContainsKey("birthdate2") && o["birthdate2"].ToString() == "0000-00-00")
                        {
                            o["birthdate2"] = null;
                        } else if (!o.ContainsKey("birthdate2")) {
                            o["birthdate2"] = null;
                        }

                        RPPlayer obj = o.ToObject<RPPlayer>(a);
                        // A player on several teams is expanded into one entry per team: the first
                        // id goes on the converted object itself and each later id on a clone.
                        // Example: team_ids [4, 9] gives two entries with team_id 4 and team_id 9.
                        // A player with no team ids is added once, as converted.
                        if (obj.team_ids.Count > 0)
                        {
                            for (int i = 0; i < obj.team_ids.Count; i++)
                            {
                                if (i == 0)
                                {
                                    obj.team_id  = obj.team_ids[i];
                                    league.players.Add(obj);
                                }
                                else
                                {
                                    var _obj = (RPPlayer)obj.Clone();
                                    _obj.team_id = obj.team_ids[i];
                                    league.players.Add(_obj);
                                }

                            }
                        }
                        else
                        {
                            league.players.Add(obj);
                        }
                        
                    }
                }
            }
            catch (Exception e)
            {
                var ee = new Exception("players exception", e);
                Rollbar.RollbarLocator.RollbarInstance.Debug(ee);
                return false;
            }

            try
            {
                // The JSON key is arenas, but the list is stored in league.areas.
                if (j.ContainsKey("arenas"))
                {
                    league.areas = new List<RPArea>();
                    foreach (var jtoken in j["arenas"])
                    {
                        RPArea obj = jtoken.ToObject<RPArea>();

                        league.areas.Add(obj);
                    }
                }
            }
            catch (Exception e)
            {
                var ee = new Exception("areas exception", e);
                Rollbar.RollbarLocator.RollbarInstance.Debug(ee);
                return false;
            }

            try
            {
                if (j.ContainsKey("referees"))
                {
                    league.referees = new List<RPReferee>();
                    foreach (var jtoken in j["referees"])
                    {
                        RPReferee obj = jtoken.ToObject<RPReferee>();

                        league.referees.Add(obj);
                    }
                }
            }
            catch (Exception e)
            {
                var ee = new Exception("referees exception", e);
                Rollbar.RollbarLocator.RollbarInstance.Debug(ee);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Refreshes one game from the league document, which is cached or downloaded but not
        /// forced, by matching ids as strings. Each match removes the passed game from
        /// App.cleague.games and appends the newly converted one. league supplies only the
        /// identifier, because the list changed is App.cleague.games. Returns false only when no
        /// document was loaded, and true even when no id matched.
        /// </summary>
        public static async Task<bool> loadSpecificGame(RPLeague league, RPGame game)
        {
            JObject j = await Task.Run(async () => load(league.identifier, false)).Result;
            if (j == null) return false;

            if (j.ContainsKey("games"))
            {
                foreach (var jtoken in j["games"])
                {
                    // The JSON id is turned into text so it compares with the string game.id.
                    if (jtoken["id"].ToString() == game.id)
                    {
							App.cleague.games.Remove(game);

							// The refreshed game is appended, so it moves to the end of the list.
							RPGame obj = jtoken.ToObject<RPGame>();
                        App.cleague.games.Add(obj);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Reads the cached l_id.json from the league's folder unless forceInternet is set.
        /// Otherwise it downloads when the device reports internet access, and returns null when
        /// offline. Example: forceInternet true with no connection returns null even if a cached
        /// file exists.
        /// </summary>
        static async Task<JObject> load(string l_id, bool forceInternet)
        {
            if (FileManager.FileExist(l_id + ".json", l_id, "") && forceInternet == false)
            {
                JObject p = await readFromFile(l_id); return p;
            } else
            {
                if (Extras.getIsInternetAccessAvailable())
                {
                    JObject p = await download(l_id); return p;
                } else
                {
                    return null;
                }

            }
        }

        /// <summary>
        /// Writes App.cGame, not a game looked up by gameId, to gameId.json in the folder for
        /// App.cleague and that id. gameId only chooses the file name and folder. Returns false
        /// when serialization or the write throws.
        /// </summary>
        public static async Task<bool> saveGame(string gameId)
        {
            try
            {
                var text = JsonConvert.SerializeObject(App.cGame);

                FileManager.SaveToFile(gameId + ".json", text, App.cleague.identifier, gameId);

                return true;
            }
            catch (Exception e)
            {
                var ee = new Exception("Web exception", e);
                Rollbar.RollbarLocator.RollbarInstance.Debug(ee);
                return false;
            }
        }

		/// <summary>
		/// Removes gameId.json. When leagueId is omitted or null it falls back to
		/// App.cleague.identifier, which lets a caller delete a game belonging to another league.
		/// </summary>
		public static async Task<bool> deleteGame(string gameId, string leagueId = null)
		{
			try
			{
				var text = JsonConvert.SerializeObject(App.cGame);

				FileManager.DeleteFile(gameId + ".json", leagueId ?? App.cleague.identifier, gameId);

				return true;
			}
			catch (Exception e)
			{
				var ee = new Exception("Web exception", e);
				Rollbar.RollbarLocator.RollbarInstance.Debug(ee);
				return false;
			}
		}

		/// <summary>
		/// Reads the saved gameId.json for the current league and puts the game into
		/// App.cleague.games. It replaces the first game with that id or appends one when none
		/// matches. A file that deserializes to null leaves the list unchanged but still returns
		/// true, while a read or parse exception returns false.
		/// </summary>
		public static async Task<bool> loadGame(string gameId)
        {
            try
            {
                var o = FileManager.ReadFile(gameId + ".json", App.cleague.identifier, gameId);


                var game = JsonConvert.DeserializeObject<RPGame>(o);

                if (game != null)
                {
                    // Only the first match is replaced, and the loaded game goes to the end of the
                    // list rather than to the old position.
                    var _game = App.cleague.games.Where(a => a.id == gameId).FirstOrDefault();

                    if (_game != null)
                    {
                        App.cleague.games.Remove(_game);
                        App.cleague.games.Add(game);

                    }
                    else {
                        App.cleague.games.Add(game);
                    }
                        
                }

                return true;
            }
            catch (Exception e)
            {
                var ee = new Exception("Web exception", e);
                Rollbar.RollbarLocator.RollbarInstance.Debug(ee);
                return false;
            }

        }


        /// <summary>
        /// Performs the same read as loadGame but hands back the deserialized game without touching
        /// App.cleague.games. Returns null on failure.
        /// </summary>
        public static async Task<RPGame> loadGamePerm(string gameId)
        {
            try
            {
                var o = FileManager.ReadFile(gameId + ".json", App.cleague.identifier, gameId);


                var game = JsonConvert.DeserializeObject<RPGame>(o);

                return game;
            }
            catch (Exception e)
            {
                var ee = new Exception("Web exception", e);
                Rollbar.RollbarLocator.RollbarInstance.Debug(ee);
                return null;
            }

        }

        /// <summary>
        /// Posts the zip as a multipart form part named file to uploadUrl and returns the response
        /// body as text. A non-success status throws in EnsureSuccessStatusCode and is caught like
        /// any other error, so the returned string is then the exception text.
        /// </summary>
        public static async Task<string> uploadFile(string gameZipFile, RPGame game)
        {
            try {


                byte[] file = File.ReadAllBytes(gameZipFile);
                
                // The part's file name is the zip's base name with .zip added back.
                var fileName = Path.GetFileNameWithoutExtension(gameZipFile) + ".zip";

                using var client = new HttpClient();

                using MultipartFormDataContent form = new MultipartFormDataContent();


                ByteArrayContent fileContent = new ByteArrayContent(file);

                fileContent.Headers.ContentType = new MediaTypeWithQualityHeaderValue("application/zip");


                form.Add(fileContent, "file", fileName);

                using HttpResponseMessage response = await client.PostAsync(uploadUrl, form);
                response.EnsureSuccessStatusCode();

                string result = await response.Content.ReadAsStringAsync();
                return result;

            }
            catch (Exception e)
            {
                var ee = new Exception("upload exception", e);
                Rollbar.RollbarLocator.RollbarInstance.Debug(ee);

                return e.ToString();
            }

        }

        /// <summary>
        /// Builds the full submission. It writes info.json (listing signature names only when
        /// offlineMode is false) and data.json from game.jsonObject, copies the signatures into the
        /// game folder, creates the PDF, then zips and uploads. Returns the upload result, the text
        /// of a write exception, Can't find PDF when game.pdfLocation is empty or has no file, or
        /// Failed when zipping yields no path.
        /// </summary>
        public static async Task<string> exportGame(RPGame game)
        {

            List<string> images = new List<string>();
            // In offline mode info.json lists no images, but the signature copies below are still
            // made and zipped.
            if (game.offlineMode == false)
            {
                // Only file names are stored, matching the flat zip entry names. A null or empty
                // signature path gives a null or empty name here.
                images.AddRange(new List<string>
                {
                    Path.GetFileName(game.ref1Signature),
                    Path.GetFileName(game.ref2Signature),
                    Path.GetFileName(game.ref3Signature),
                    Path.GetFileName(game.protSignature),
                    Path.GetFileName(game.skeeperSignature),
                    Path.GetFileName(game.skeeperAssSignature),
                    Path.GetFileName(game.tkeeperSignature),
                    Path.GetFileName(game.tkeeperAssSignature)
                });

            }



            // The fields in order are the data file name, an empty path, the image names, the
            // number 2 and data.pdf, which is the name compressGame gives the PDF inside the zip.
            var _upload = new UploadInfo<string, string, List<string>, int, string>("data.json", "", images, 2, "data.pdf");

            try
            {
                var info = JsonConvert.SerializeObject(_upload);

                FileManager.SaveToFile("info.json", info, App.cleague.identifier, game.id);

            }
            catch (Exception e)
            {
                var ee = new Exception("Web exception", e);
                Rollbar.RollbarLocator.RollbarInstance.Debug(ee);
                return e.ToString();

            }

            // data.json holds game.jsonObject, not the RPGame itself.
            var gameString = JsonConvert.SerializeObject(game.jsonObject);
            try
            {
                FileManager.SaveToFile("data.json", gameString, App.cleague.identifier, game.id);
            }
            catch (Exception e)
            {
                var ee = new Exception("Web exception", e);
                Rollbar.RollbarLocator.RollbarInstance.Debug(ee);
                return e.ToString();

            }

            // compressGame looks for info.json and data.json in this folder under the document
            // directory, so it has to be where SaveToFile wrote them for this league and game id.
            string subdir = "data";
            subdir = subdir + "/" + App.cleague.identifier;
            subdir = subdir + "/" + game.id;
            List<string> compressImages = new List<string>();
            // A non-empty signature is copied over any earlier copy. An empty one adds an empty
            // string, which compressGame skips because File.Exists is false for it.
            compressImages.Add(copySignatureToGame(game, subdir, game.ref1Signature));
            compressImages.Add(copySignatureToGame(game, subdir, game.ref2Signature));
            compressImages.Add(copySignatureToGame(game, subdir, game.ref3Signature));
            compressImages.Add(copySignatureToGame(game, subdir, game.protSignature));
            compressImages.Add(copySignatureToGame(game, subdir, game.skeeperSignature));
            compressImages.Add(copySignatureToGame(game, subdir, game.skeeperAssSignature));
            compressImages.Add(copySignatureToGame(game, subdir, game.tkeeperSignature));
            compressImages.Add(copySignatureToGame(game, subdir, game.tkeeperAssSignature));


            // The PDF check below reads game.pdfLocation after createPDF has finished.
            var t = await Sheet.createPDF(game);
            var pdf = t;

            string action = ""; string pdfzip = "";
            if (string.IsNullOrEmpty(game.pdfLocation) || !File.Exists(game.pdfLocation))
            {
                action = "Can't find PDF";
            }
            else
            {

                    pdfzip = compressGame(game, compressImages, subdir);
            }

            // An existing message such as Can't find PDF is kept, and only an empty action becomes
            // Failed. Example: a PDF is present but zipping throws, giving Failed.
            if (string.IsNullOrEmpty(pdfzip))
            {
                action = action == "" ? "Failed" : action;
            }
            else
            {
                var u = await uploadFile(pdfzip, game);
                action = u;
            }


            return action;

        }

        /// <summary>
        /// Works like exportGame without signatures or PDF creation. info.json lists no images and
        /// an empty pdfname, data.json comes from game.jsonObject, and the result is zipped and
        /// uploaded. compressGame still moves game.pdfLocation to data.pdf, so when no file exists
        /// there the zip step throws and Failed is returned.
        /// </summary>
        public static async Task<string> uploadGame(RPGame game)
        {

            List<string> images = new List<string>();

            var _upload = new UploadInfo<string, string, List<string>, int, string>("data.json", "", images, 2, "");

            try
            {
                var info = JsonConvert.SerializeObject(_upload);

                FileManager.SaveToFile("info.json", info, App.cleague.identifier, game.id);

            }
            catch (Exception e)
            {
                var ee = new Exception("Web exception", e);
                Rollbar.RollbarLocator.RollbarInstance.Debug(ee);
                return e.ToString();

            }

            var game2 = game.jsonObject;

            var gameString = JsonConvert.SerializeObject(game2);
            try
            {
                FileManager.SaveToFile("data.json", gameString, App.cleague.identifier, game.id);
            }
            catch (Exception e)
            {
                var ee = new Exception("Web exception", e);
                Rollbar.RollbarLocator.RollbarInstance.Debug(ee);
                return e.ToString();

            }

            string subdir = "data";
            subdir = subdir + "/" + App.cleague.identifier;
            subdir = subdir + "/" + game.id;


            var pdfzip = compressGame(game, new List<string>(), subdir);
            if (string.IsNullOrEmpty(pdfzip)) return "Failed";

            var u = await uploadFile(pdfzip, game);

            return u;

        }

        /// <summary>
        /// Copies signature into subdir under the document directory, keeping its file name and
        /// overwriting any earlier copy, and returns the new full path. Returns an empty string for
        /// a null or empty signature. Copy errors are not caught here and reach exportGame.
        /// </summary>
        static string copySignatureToGame(RPGame game, string subdir, string signature)
        {
            if (!string.IsNullOrEmpty(signature))
            {
                var newSig = Path.Combine(FileManager.getDocumentDir(), subdir + "/" + Path.GetFileName(signature));

                File.Copy(signature, newSig, true);

                return newSig;
            }
            return "";
        }

        /// <summary>
        /// Moves the file at game.pdfLocation into the folder as data.pdf, then writes game.id.zip
        /// there containing info.json, data.json, data.pdf and each listed image that exists.
        /// Returns the zip path, or an empty string on any exception, which callers turn into
        /// Failed. After the move, game.pdfLocation no longer names an existing file.
        /// </summary>
        static string compressGame(RPGame game, List<string> images, string subdir, int CompressionLevel = 9)
        {
            try
            {
                var subdir2 = Path.Combine(FileManager.getDocumentDir(), subdir + "/");
                if (File.Exists(subdir2 + "data.pdf"))
                {
                    File.Delete(subdir2 + "data.pdf");
                }
                // File.Move throws when the target already exists, which is why an older data.pdf
                // is deleted first.
                File.Move(game.pdfLocation, subdir2 + "data.pdf");

                List<string> files = new List<string> { subdir2 + "info.json", subdir2 + "data.json", subdir2 + "data.pdf" };
                foreach (var image in images)
                {
                    if (File.Exists(image))
                    {
                        files.Add(image);
                    }
                }


                string zipFilePath = subdir2 + game.id + ".zip";

                using (ZipOutputStream outputStream = new ZipOutputStream(File.Create(zipFilePath)))
                {

                    // Setting the Level of Compression
                    outputStream.SetLevel(CompressionLevel);

                    byte[] buffer = new byte[4096];

                    foreach (string file in files)
                    {

                        // Entries are stored flat, each named only by its file name.
                        var entry = new ZipEntry(Path.GetFileName(file));
                        entry.DateTime = System.DateTime.Now;

                        outputStream.PutNextEntry(entry);

                        using (FileStream fs = File.OpenRead(file))
                        {

                            int sourceBytes;
                            do
                            {
                                // Copies in 4096-byte chunks until Read returns 0.
                                sourceBytes = fs.Read(buffer, 0, buffer.Length);
                                outputStream.Write(buffer, 0, sourceBytes);
                            } while (sourceBytes > 0);
                        }
                    }

                    // Finish/Close arwchive
                    outputStream.Flush();
                    // Finish writes the zip's central directory. Close also closes the file stream
                    // from File.Create, because the zip stream owns it by default.
                    outputStream.Finish();
                    outputStream.Close();
                    Console.WriteLine("Files successfully compressed");
                }


                return zipFilePath;


            }
            catch (Exception exc)
            {
                Console.WriteLine("Exception during processing {0}", exc);

                var ee = new Exception("Web exception", exc);
                Rollbar.RollbarLocator.RollbarInstance.Debug(ee);
                return "";
            }

        }

     

        /// <summary>
        /// Downloads the league JSON for l_id on a pool thread with a 60-second timeout, caches the
        /// raw text as l_id.json in the league folder when it parses, and returns it. Returns null
        /// on any failure. Unlike load, it checks for neither a cached file nor connectivity.
        /// </summary>
        public static async Task<JObject> addGame(string l_id)
        {
            Func<JObject> func = () =>
            {
                try
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(serviceUrl + l_id);
                    request.Timeout = 60000;
                    // Blocking on GetResponseAsync happens inside the Task.Run lambda, so only the
                    // pool thread waits. A failed request surfaces as an exception and becomes
                    // null.
                    var response = (HttpWebResponse)request.GetResponseAsync().Result;

                    using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                    {
                        var result = sr.ReadToEnd();

                        JObject json = JsonConvert.DeserializeObject<JObject>(result);

                        // Only a reply that deserializes to an object is cached, so an empty reply
                        // does not overwrite the stored file.
                        if (json != null) FileManager.SaveToFile(l_id + ".json", result, l_id, "");


                        return json;
                    }
                }
                catch (Exception e)
                {
                    var ee = new Exception("Web exception", e);
                    Rollbar.RollbarLocator.RollbarInstance.Debug(ee);
                    return null;
                }
            };

            return await Task.Run(() => func());
        }

        /// <summary>
        /// Parses the cached league file on a pool thread. A read or parse exception returns null,
        /// which getGames reports as false.
        /// </summary>
        static async Task<JObject> readFromFile(string l_id)
        {
            Func<JObject> func = () =>
            {
                try
                {
                    var o = FileManager.ReadFile(l_id + ".json", l_id, "");


                    JObject json = JsonConvert.DeserializeObject<JObject>(o);

                    return json;
                }
                catch (Exception e)
                {
                    var ee = new Exception("Web exception", e);
                    Rollbar.RollbarLocator.RollbarInstance.Debug(ee);
                    return null;
                }
            };
            return await Task.Run(() => func());

        }

        /// <summary>
        /// Makes the same request, with the same caching and null-on-failure behaviour, as addGame.
        /// load calls this when it needs the network.
        /// </summary>
        static async Task<JObject> download(string l_id)
        {
            Func<JObject> func = () =>
            {
                try
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(serviceUrl + l_id);
                    request.Timeout = 60000;
                    var response = (HttpWebResponse)request.GetResponseAsync().Result;

                    using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                    {
                        var result = sr.ReadToEnd();

                        JObject json = JsonConvert.DeserializeObject<JObject>(result);

                        if (json != null) FileManager.SaveToFile(l_id + ".json", result, l_id, "");

                        return json;
                    }
                }
                catch (Exception e)
                {
                    var ee = new Exception("Web exception", e);
                    Rollbar.RollbarLocator.RollbarInstance.Debug(ee);
                    return null;
                }
            };

            return await Task.Run(() => func());
        }

        /// <summary>
        /// Adds coach and coach-assistant entries to game.players for each non-empty name among
        /// homeCoach, homeCoachAssistant, awayCoach and awayCoachAssistant. Ids join App.cGame.id,
        /// the team id and a suffix: App.cGame.id 12 with home_team_id 7 gives 12.7.c and 12.7.ca.
        /// An existing player with that id blocks a second add, so repeated calls add nothing new.
        /// The ids match game only when game is App.cGame.
        /// </summary>
        public static void generateCoaches(RPGame game)
        {
            var hc_id = App.cGame.id + "." + game.home_team_id + ".c";
            var hca_id = App.cGame.id + "." + game.home_team_id + ".ca";
            var ac_id = App.cGame.id + "." + game.away_team_id + ".c";
            var aca_id = App.cGame.id + "." + game.away_team_id + ".ca";

            if (!String.IsNullOrEmpty(game.homeCoach))
            {
                if (!game.players.Exists(a => a.id == hc_id))
                {
                    RPPlayer obj = new RPPlayer
                    {

                        isCoach = true,
                        name = game.homeCoach,
                        isInGame = true,
                        isCaptain = false,
                        id = hc_id,
                        _jersey = ""

                    };
                    obj.setTeam_id(game.home_team_id);
                    game.players.Add(obj);
                }
            }
            if (!String.IsNullOrEmpty(game.homeCoachAssistant))
            {
                if (!game.players.Exists(a => a.id == hca_id))
                {
                    RPPlayer obj = new RPPlayer
                    {

                        isCoachAssistant = true,
                        name = game.homeCoachAssistant,
                        isInGame = true,
                        isCaptain = false,
                        id = hca_id,
                        _jersey = ""

                    };
                    obj.setTeam_id(game.home_team_id);
                    game.players.Add(obj);
                }
            }
            if (!String.IsNullOrEmpty(game.awayCoach))
            {
                if (!game.players.Exists(a => a.id == ac_id))
                {
                    RPPlayer obj = new RPPlayer
                    {

                        isCoach = true,
                        name = game.awayCoach,
                        isInGame = true,
                        isCaptain = false,
                        id = ac_id,
                        _jersey = ""

                    };
                    obj.setTeam_id(game.away_team_id);
                    game.players.Add(obj);
                }
            }
            if (!String.IsNullOrEmpty(game.awayCoachAssistant))
            {
                if (!game.players.Exists(a => a.id == aca_id))
                {
                    RPPlayer obj = new RPPlayer
                    {

                        isCoachAssistant = true,
                        name = game.awayCoachAssistant,
                        isInGame = true,
                        isCaptain = false,
                        id = aca_id,
                        _jersey = ""

                    };
                    obj.setTeam_id(game.away_team_id);
                    game.players.Add(obj);
                }
            }

            // Both fields are reset after players may have changed, so they no longer hold values
            // computed before the coaches were added.
            game._homePlayers = null;
            game._awayPlayers = null;
        }

    }


}
