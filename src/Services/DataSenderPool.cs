/*
 * Runs a background loop that drains a queue of outgoing match data to a web API. Other code adds
 * NeedToSend entries to needToSends under a lock on the dictionary. On each pass the loop copies
 * the entries, POSTs each unsent entry's JSON to url plus that entry's endpoint, and marks the
 * entry sent when the reply is accepted. Event ids returned by the server are written back to the
 * current game's events by matching client_id, and the game is then saved on the main thread. The
 * loop idles while paused, offline, with no current game, or while that game is not live, and it
 * refreshes the game's bound sendStatistic and live properties around each pass.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using ZenneBex.Classes;
using ZenneBex.Misc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace ZenneBex.Services
{
    /// <summary>
    /// Path parts appended to DataSenderPool.url; the request path for each queued entry is its
    /// endpoint, for example EVENT for queued events.
    /// </summary>
    public static class API_ENDRPINT
    {

        public static String START = "/match/start";
        public static String EVENT = "/match/event-send";
        public static String END = "/match/end";
    }

    public class NeedToSend
    {
        public IRPData data;
        /// <summary>
        /// Read when the worker reaches the entry rather than when it is queued, so the body
        /// reflects the data object's state at send time.
        /// </summary>
        public String json => data.json;
        /// <summary>
        /// Set by the worker once the server's reply passes its check; the loop skips such entries
        /// in later passes but does not remove them.
        /// </summary>
        public bool sended = false;

        public string endpoint = "";

        public NeedToSend(IRPData _data, String _endpoint)
        {
            data = _data;
            endpoint = _endpoint;
        }

    }

    public class DataSenderPool
    {

        public static string url = "https://matchdata.test.example/api";
        /// <summary>
        /// While true the loop idles, and a pass that is already running stops at the next unsent
        /// entry.
        /// </summary>
        public bool pause_worker = false;

        public BackgroundWorker bw = new BackgroundWorker();

        /// <summary>
        /// Milliseconds slept between idle checks and again before each sending pass, so with 1500
        /// a sending pass starts at most about every 1.5 s.
        /// </summary>
        public int intervall = 1500;

        /// <summary>
        /// Keys are chosen by the code that adds entries; EventService uses Count + 1 and takes a
        /// lock on this dictionary for each add.
        /// </summary>
        public Dictionary<int, NeedToSend> needToSends = new Dictionary<int, NeedToSend>();

        /// <summary>
        /// Last status text written by the worker thread; each processed reply overwrites it.
        /// </summary>
        public string returnMessage = "";

        /// <summary>
        /// The worker starts as soon as the pool is constructed, so the loop is running before any
        /// entry is queued.
        /// </summary>
        public DataSenderPool()
        {
            bw.WorkerSupportsCancellation = true;
            bw.WorkerReportsProgress = true;
            bw.DoWork += bw_DoWork;
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Loops until cancelled, but cancellation is checked only after the idle conditions pass,
        /// so while the pool is paused or offline a cancel request is not seen.
        /// </summary>
        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            while (true)
            {
                if (Application.Current != null)
                {
                    // The connectivity refresh is posted to the main thread and does not wait, so
                    // the check below may still read the value from before this refresh.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        App.OnlineAwailable = Extras.getIsInternetAccessAvailable();
                        if (App.cGame != null)
                        {
                            App.cGame.OnPropertyChanged("sendStatistic");
                            App.cGame.OnPropertyChanged("live");
                        }
                    });
                    // Any exception while reading the game state is treated like an idle
                    // condition: the loop sleeps and tries again.
                    try
                    {
                        if (pause_worker || !App.OnlineAwailable || App.cGame == null || App.cGame == null || !App.cGame.live)
                        {
                            Thread.Sleep(intervall);
                            continue;
                        }
                    }
                    catch (Exception ee)
                    {
                        Thread.Sleep(intervall);
                        continue;
                    }


                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }
                    else
                    {
                        Thread.Sleep(intervall);
                        Newtonsoft.Json.Linq.JObject jsonObj;

                        // The entries are copied under the queue's lock, which every adder takes too,
                        // because other code adds entries while this loop runs.
                        List<KeyValuePair<int, NeedToSend>> keys;
                        lock (needToSends) keys = needToSends.ToList();
#pragma warning disable
                        foreach (var needToSend in keys)
                        {
                            if (!needToSend.Value.sended)
                            {
                                // Checked for each entry so that setting pause_worker stops a pass
                                // between requests; the remaining entries are tried again after
                                // the pause.
                                if (pause_worker)
                                {
                                    break;
                                }

                                try
                                {
                                    var json = needToSend.Value.json;

                                    // Each entry is a separate blocking POST, and the 200000 ms
                                    // timeouts let a single request hold the loop for up to 200 s.
                                    var httpReq = (HttpWebRequest)WebRequest.Create(url + needToSend.Value.endpoint);
                                    httpReq.ContentType = "application/json; charset=UTF-8";
                                    httpReq.Accept = "application/json";
                                    httpReq.Method = "POST";
                                    httpReq.Headers.Add("api-token", "YOUR_API_TOKEN");
                                    httpReq.Timeout = 200000;
                                    httpReq.ReadWriteTimeout = 200000;
                                    using (var streamWriter = new StreamWriter(httpReq.GetRequestStream()))
                                    {
                                        streamWriter.Write(json);
                                        streamWriter.Flush();
                                    }


                                    // A non-success HTTP status makes GetResponse throw a
                                    // WebException, which the catch below turns into the end of
                                    // this pass.
                                    var httpResponse = (HttpWebResponse)httpReq.GetResponse();
                                    string result = "";
                                    using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                                    {
                                        result = streamReader.ReadToEnd();
                                    }
                                    if (result.Length > 0)
                                    {
                                        // Quotes and newlines are stripped and the text is
                                        // lowercased before the check, so a body of "No" or '-1'
                                        // counts as a refusal and the entry stays unsent for the
                                        // next pass. An empty body also leaves the entry unsent.
                                        var res2 = result.Replace("\"", "").Replace("'", "").Replace("\n", "").ToLower();
                                        if (res2 != "no" && res2 != "-1" && res2 != "null" && res2 != null)
                                        {
                                            // The entry is marked sent before the body is parsed,
                                            // so a parse failure further down does not cause a
                                            // resend.
                                            needToSend.Value.sended = true;

                                            if (needToSend.Value.data != null)
                                            {
                                                needToSend.Value.sended = true;
                                                needToSend.Value.data.sent = 1;

                                                // A body that is not a JSON object throws here and
                                                // ends the pass, although the entry has already been
                                                // marked sent.
                                                jsonObj = JsonConvert.DeserializeObject<JObject>(result);

                                                if (jsonObj != null && jsonObj.ContainsKey("data"))
                                                {
                                                    // If the success key is missing, bool.Parse receives
                                                    // an empty string and throws, which ends the pass. A
                                                    // false value only skips the id update and the save
                                                    // for this entry.
                                                    if (!bool.Parse((jsonObj["success"])?.ToString() ??
                                                                    ""))
                                                    {
                                                        returnMessage =
                                                            "Data sender: Response not success.";
                                                        continue;
                                                    }

                                                    returnMessage = "Data sender: Success.";
                                                    var dataJObj = JObject.FromObject(jsonObj.GetValue("data"));
                                                    if (dataJObj != null && dataJObj.ContainsKey("events"))
                                                    {
                                                        foreach (var ttt in JArray.FromObject(dataJObj["events"]))
                                                        {
                                                            var x = JObject.FromObject(ttt);
                                                            if (x != null && x.ContainsKey("id") &&
                                                                x.ContainsKey("client_id"))
                                                            {
                                                                int client_id = -1;
                                                                int ID = -1;
                                                                Int32.TryParse(
                                                                    (x["client_id"])?.ToString() ??
                                                                    "", out client_id);
                                                                Int32.TryParse((x["id"])?.ToString() ?? "",
                                                                    out ID);
                                                                // Server ids are matched to local events by
                                                                // client_id. For example, an item with id 42 and
                                                                // client_id 7 sets id 42 on the first event whose
                                                                // client_id is 7. A value that fails to parse stays
                                                                // -1.
                                                                var find = App.cGame.events.FirstOrDefault(
                                                                    a => a.client_id == client_id);
                                                                if (find != null)
                                                                {
                                                                    find.id = ID;
                                                                }

                                                                returnMessage = "Data sender: Event sent id: " +
                                                                                ID;
                                                            }
                                                        }
                                                    }
                                                }

                                                // Saved on the main thread after each accepted entry
                                                // so the stored game keeps the sent flag and any new
                                                // ids; save errors are dropped.
                                                Device.BeginInvokeOnMainThread(async () =>
                                                {
                                                    try
                                                    {
                                                        await GameService.saveGame(App.cGame.id);
                                                    }
                                                    catch (Exception ee)
                                                    {
                                                    }
                                                });
                                            }
                                        }
                                    }


                                }
                                catch (Exception ee)
                                {
                                    // Any failure ends the whole pass instead of moving on to the
                                    // next entry, so later entries wait until the next pass.
                                    break;
                                }
                            }
                        }
#pragma warning restore

                        // Raised after every pass so that views bound to the send statistics pick
                        // up the new sent flags.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (App.cGame != null)
                            {
                                App.cGame.OnPropertyChanged("sendStatistic");
                                App.cGame.OnPropertyChanged("live");
                            }
                        });
                    }
                }
            }
        }
    }
}
