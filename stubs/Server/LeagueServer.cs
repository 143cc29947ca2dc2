// Stands in for the league's servers: the three hosts the app calls (userlogin.php and
// leagues.php, getgames.php and getdata.php, the live match API) served by one ASP.NET Core
// program, told apart by path. Answers are built from the data folder and the requests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace ZenneBex.Server
{
    public static class LeagueServer
    {
        public const string DefaultUrl = "http://127.0.0.1:5080";

        private const string LogKey = "league-server-log";

        /// <summary>
        /// How many requests have reached the server since it started.
        /// </summary>
        public static int Received;

        private static readonly JsonSerializerOptions AnswerOptions = new JsonSerializerOptions(LeagueData.JsonOptions)
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        /// <summary>
        /// The default data folder: Data in the program's output directory (copied there from the
        /// project, and into the output of a project that references this one).
        /// </summary>
        public static string DefaultDataFolder => Path.Combine(AppContext.BaseDirectory, "Data");

        /// <summary>
        /// Builds the server from command-line style arguments: --urls URL (default
        /// http://127.0.0.1:5080), --data DIR (default DefaultDataFolder), --output DIR (default
        /// DIR/output, where uploads and match packets are stored).
        /// </summary>
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                Args = args,
                ContentRootPath = AppContext.BaseDirectory
            });
            builder.Logging.ClearProviders();
            builder.Logging.AddConsole();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            {
                builder.WebHost.UseUrls(DefaultUrl);
            }

            string dataFolder = Path.GetFullPath(builder.Configuration["data"] ?? DefaultDataFolder);
            string outputFolder = Path.GetFullPath(builder.Configuration["output"] ?? Path.Combine(dataFolder, "output"));
            var data = LeagueData.Load(dataFolder);
            var matches = new MatchStore(outputFolder);
            var uploads = new ScoreSheetUploads(outputFolder);

            var app = builder.Build();
            app.Lifetime.ApplicationStarted.Register(() =>
            {
                Console.WriteLine("League server stand-in listening on " + string.Join(", ", app.Urls)
                    + "; data " + dataFolder + "; output " + outputFolder);
            });

            app.Use(async (context, next) =>
            {
                System.Threading.Interlocked.Increment(ref Received);
                await next();
                string detail = context.Items.TryGetValue(LogKey, out var text) ? ": " + text : "";
                Console.WriteLine(context.Request.Method + " " + context.Request.Path + context.Request.QueryString
                    + " -> " + context.Response.StatusCode + detail);
            });

            app.MapGet("/xml/digijkv/userlogin.php", (HttpRequest request) => UserLogin(request.HttpContext, data));
            app.MapGet("/xml/digijkv/leagues.php", (HttpRequest request) => UserLeagues(request.HttpContext, data));
            app.MapGet("/xml/digijkv/getgames.php", (HttpRequest request) => LeagueGames(request.HttpContext, data));
            app.MapPost("/xml/getdata.php", (HttpRequest request) => Upload(request.HttpContext, uploads));
            app.MapPost("/api/match/start", (HttpRequest request) => Match(request.HttpContext, "start", data, matches));
            app.MapPost("/api/match/event-send", (HttpRequest request) => Match(request.HttpContext, "event-send", data, matches));
            app.MapPost("/api/match/end", (HttpRequest request) => Match(request.HttpContext, "end", data, matches));
            return app;
        }

        /// <summary>
        /// Builds and starts the server for a test: url may use port 0 (the default) for a free
        /// port; the bound address is then in app.Urls. Stop it with StopAsync / DisposeAsync.
        /// </summary>
        public static async Task<WebApplication> StartAsync(string url = "http://127.0.0.1:0", string dataFolder = null, string outputFolder = null)
        {
            var args = new List<string> { "--urls", url };
            if (dataFolder != null)
            {
                args.Add("--data");
                args.Add(dataFolder);
            }
            if (outputFolder != null)
            {
                args.Add("--output");
                args.Add(outputFolder);
            }
            var app = Build(args.ToArray());
            await app.StartAsync();
            return app;
        }

        /// <summary>
        /// GET userlogin.php?user=U: {"id": U, "data": base64 of {"token","leagues"} encrypted with
        /// the user's password}; an unknown user gets an empty data.
        /// </summary>
        private static IResult UserLogin(HttpContext context, LeagueData data)
        {
            string username = context.Request.Query["user"].ToString();
            if (username == "")
            {
                context.Items[LogKey] = "no user parameter";
                return Results.Json(new JsonObject { ["id"] = "", ["data"] = "" }, AnswerOptions, statusCode: 400);
            }
            var user = data.FindUser(username);
            if (user == null)
            {
                context.Items[LogKey] = "unknown user " + username;
                return Results.Json(new JsonObject { ["id"] = username, ["data"] = "" }, AnswerOptions);
            }

            var content = new JsonObject
            {
                ["token"] = user.Token,
                ["leagues"] = string.Join(",", user.Leagues)
            };
            byte[] plain = Encoding.UTF8.GetBytes(content.ToJsonString());
            byte[] sealedBytes = new RNCryptor.Encryptor().Encrypt(plain, user.Password);
            context.Items[LogKey] = "user " + username + ", leagues " + string.Join(",", user.Leagues);
            return Results.Json(new JsonObject { ["id"] = username, ["data"] = Convert.ToBase64String(sealedBytes) }, AnswerOptions);
        }

        /// <summary>
        /// GET leagues.php?userid=U: an object with one member per league of the user, keyed by
        /// the league id: {"id","name","year","megyei","leagueid","url"}. An unknown user gets {}.
        /// </summary>
        private static IResult UserLeagues(HttpContext context, LeagueData data)
        {
            string username = context.Request.Query["userid"].ToString();
            var answer = new JsonObject();
            var user = data.FindUser(username);
            if (user == null)
            {
                context.Items[LogKey] = "unknown user " + username;
                return Results.Json(answer, AnswerOptions, statusCode: username == "" ? 400 : 200);
            }
            foreach (string id in user.Leagues)
            {
                var info = data.Leagues[id].Info;
                answer[id] = new JsonObject
                {
                    ["id"] = info.Id,
                    ["name"] = info.Name,
                    ["year"] = info.Year,
                    ["megyei"] = info.Megyei,
                    ["leagueid"] = info.Leagueid,
                    ["url"] = info.Url
                };
            }
            context.Items[LogKey] = user.Leagues.Count + " league(s) of " + username;
            return Results.Json(answer, AnswerOptions);
        }

        /// <summary>
        /// GET getgames.php?nat=L: league L's league (id, name, short, year), teams, games,
        /// players, arenas and referees. A game is handed out at section 0 (GAME_START), the state
        /// in which the app opens it on its pre-game page.
        /// </summary>
        private static IResult LeagueGames(HttpContext context, LeagueData data)
        {
            string id = context.Request.Query["nat"].ToString();
            if (!data.Leagues.TryGetValue(id, out var league))
            {
                context.Items[LogKey] = "unknown league " + id;
                return Results.Json(new JsonObject(), AnswerOptions, statusCode: id == "" ? 400 : 404);
            }

            var answer = new JsonObject
            {
                ["league"] = new JsonObject
                {
                    ["id"] = league.Info.Id,
                    ["name"] = league.Info.Name,
                    ["short"] = league.Info.Short,
                    ["year"] = league.Info.Year
                },
                ["teams"] = JsonSerializer.SerializeToNode(league.Teams, LeagueData.JsonOptions),
                ["games"] = new JsonArray(league.Games.Select(a => (JsonNode)GameNode(league, a)).ToArray()),
                ["players"] = JsonSerializer.SerializeToNode(league.Players, LeagueData.JsonOptions),
                ["arenas"] = JsonSerializer.SerializeToNode(league.Arenas, LeagueData.JsonOptions),
                ["referees"] = JsonSerializer.SerializeToNode(league.Referees, LeagueData.JsonOptions)
            };
            context.Items[LogKey] = "league " + id + ": " + league.Teams.Count + " teams, " + league.Games.Count + " games, "
                + league.Players.Count + " players, " + league.Arenas.Count + " arenas, " + league.Referees.Count + " referees";
            return Results.Json(answer, AnswerOptions);
        }

        private static JsonObject GameNode(League league, LeagueGame game)
        {
            var node = JsonSerializer.SerializeToNode(game, LeagueData.JsonOptions).AsObject();
            node["league_id"] = league.Info.Id;
            node["csection_index"] = 0;
            return node;
        }

        /// <summary>
        /// POST getdata.php, multipart field "file": the score sheet zip. The answer is a short
        /// text, shown by the app as it is.
        /// </summary>
        private static async Task<IResult> Upload(HttpContext context, ScoreSheetUploads uploads)
        {
            if (!context.Request.HasFormContentType)
            {
                context.Items[LogKey] = "not a form upload";
                return Results.Text("The upload is not a multipart form.", "text/plain", Encoding.UTF8, 400);
            }
            var form = await context.Request.ReadFormAsync();
            var file = form.Files["file"];
            if (file == null)
            {
                context.Items[LogKey] = "no file field";
                return Results.Text("The upload has no file field.", "text/plain", Encoding.UTF8, 400);
            }
            byte[] content;
            using (var stream = new MemoryStream())
            {
                await file.CopyToAsync(stream);
                content = stream.ToArray();
            }
            var result = uploads.Store(file.FileName, content);
            context.Items[LogKey] = result.Stored ? "stored " + result.FilePath : "refused " + file.FileName + ": " + result.Message;
            return Results.Text(result.Message, "text/plain", Encoding.UTF8, result.Stored ? 200 : 400);
        }

        /// <summary>
        /// POST /api/match/start, /event-send, /end: a JSON body (the game, or a packet of events)
        /// with the header api-token of a user. Answers
        /// {"success":true,"data":{"events":[{"id","client_id"}]}}, one entry per event of the body.
        /// </summary>
        private static async Task<IResult> Match(HttpContext context, string endpoint, LeagueData data, MatchStore matches)
        {
            string token = context.Request.Headers["api-token"].ToString();
            var user = data.FindUserByToken(token);
            if (user == null)
            {
                context.Items[LogKey] = "refused: unknown api-token";
                return Results.Json(new JsonObject { ["success"] = false, ["message"] = "Unknown api-token." }, AnswerOptions, statusCode: 401);
            }

            JsonObject packet;
            try
            {
                packet = await JsonNode.ParseAsync(context.Request.Body) as JsonObject;
            }
            catch (JsonException)
            {
                packet = null;
            }
            if (packet == null)
            {
                context.Items[LogKey] = "refused: the body is not a JSON object";
                return Results.Json(new JsonObject { ["success"] = false, ["message"] = "The body is not a JSON object." }, AnswerOptions, statusCode: 400);
            }

            MatchStoreResult stored;
            try
            {
                stored = matches.Store(endpoint, user.Username, packet);
            }
            catch (ArgumentException error)
            {
                context.Items[LogKey] = "refused: " + error.Message;
                return Results.Json(new JsonObject { ["success"] = false, ["message"] = error.Message }, AnswerOptions, statusCode: 400);
            }

            var events = new JsonArray();
            foreach (var ev in stored.Events)
            {
                events.Add(new JsonObject { ["id"] = ev.Id, ["client_id"] = ev.ClientId });
            }
            var newIds = stored.Events.Where(a => a.IsNew).Select(a => a.Id.ToString()).ToList();
            context.Items[LogKey] = "game " + stored.GameId + " by " + user.Username + ", " + stored.Events.Count + " event(s)"
                + (newIds.Count > 0 ? ", new ids " + string.Join(",", newIds) : "") + "; stored " + stored.FilePath;
            return Results.Json(new JsonObject
            {
                ["success"] = true,
                ["data"] = new JsonObject { ["events"] = events }
            }, AnswerOptions);
        }
    }
}
