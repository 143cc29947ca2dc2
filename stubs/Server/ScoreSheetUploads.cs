// Stands in for the league's servers: the score sheet upload (getdata.php). A zip holding
// info.json, data.json and data.pdf is kept in output/uploads; anything else is turned away.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json.Nodes;

namespace ZenneBex.Server
{
    public class UploadResult
    {
        public bool Stored { get; set; }
        public string Message { get; set; } = "";
        public string FilePath { get; set; } = "";
    }

    public class ScoreSheetUploads
    {
        private static readonly string[] RequiredFiles = { "info.json", "data.json", "data.pdf" };

        private readonly object gate = new object();
        private readonly string folder;

        public ScoreSheetUploads(string outputFolder)
        {
            folder = Path.Combine(outputFolder, "uploads");
            Directory.CreateDirectory(folder);
        }

        public string Folder => folder;

        public UploadResult Store(string fileName, byte[] content)
        {
            string name = Path.GetFileName(fileName ?? "");
            if (name == "")
            {
                name = "upload.zip";
            }

            var entries = new Dictionary<string, byte[]>(StringComparer.Ordinal);
            try
            {
                using (var archive = new ZipArchive(new MemoryStream(content), ZipArchiveMode.Read))
                {
                    foreach (var entry in archive.Entries)
                    {
                        if (entry.FullName.EndsWith("/"))
                        {
                            continue;
                        }
                        using (var stream = entry.Open())
                        using (var copy = new MemoryStream())
                        {
                            stream.CopyTo(copy);
                            entries[Path.GetFileName(entry.FullName)] = copy.ToArray();
                        }
                    }
                }
            }
            catch (InvalidDataException)
            {
                return new UploadResult { Message = name + " is not a zip file." };
            }

            var missing = RequiredFiles.Where(a => !entries.ContainsKey(a) || entries[a].Length == 0).ToList();
            if (missing.Count > 0)
            {
                return new UploadResult { Message = name + " is missing " + string.Join(", ", missing) + "." };
            }

            string gameText = "";
            try
            {
                var data = JsonNode.Parse(entries["data.json"]);
                var game = data?["game"];
                if (game != null)
                {
                    gameText = " for game " + game["id"] + " (" + game["home_score"] + "-" + game["away_score"] + ")";
                }
            }
            catch (System.Text.Json.JsonException)
            {
                return new UploadResult { Message = name + ": data.json is not JSON." };
            }

            int images = entries.Keys.Count(a => !RequiredFiles.Contains(a));
            string path;
            lock (gate)
            {
                string stamp = DateTime.UtcNow.ToString("yyyyMMdd-HHmmss");
                path = Path.Combine(folder, stamp + "-" + name);
                for (int i = 2; File.Exists(path); i++)
                {
                    path = Path.Combine(folder, stamp + "-" + i + "-" + name);
                }
                File.WriteAllBytes(path, content);
            }

            return new UploadResult
            {
                Stored = true,
                FilePath = path,
                Message = "Stored " + name + gameText + ": info.json, data.json, data.pdf and " + images + (images == 1 ? " image." : " images.")
            };
        }
    }
}
