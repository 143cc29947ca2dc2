// Stands in for the phone's part of Xamarin.Essentials (the package itself only throws off a
// phone): the network state, running work on the main thread, the camera and the gallery,
// the app's settings page, the share sheet and the secure storage (the phone's keystore: here a
// file that only its owner may read).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Text.Json;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public static class Connectivity
    {
        /// <summary>
        /// The phone's network state. The host switches it (Internet by default, None when the
        /// network is off). With no network every request the app makes fails to connect, as on
        /// a phone with no network: it is sent through a proxy on a closed port of this machine.
        /// </summary>
        public static NetworkAccess NetworkAccess
        {
            get { return access; }
            set
            {
                access = value;
                var nowhere = value == NetworkAccess.None ? new WebProxy("http://127.0.0.1:9") : null;
                HttpClient.DefaultProxy = nowhere ?? systemProxy;
                WebRequest.DefaultWebProxy = nowhere ?? systemWebProxy;
            }
        }

        private static NetworkAccess access = NetworkAccess.Internet;
        private static readonly IWebProxy systemProxy = HttpClient.DefaultProxy;
        private static readonly IWebProxy systemWebProxy = WebRequest.DefaultWebProxy;
    }

    public static class MainThread
    {
        /// <summary>
        /// Runs the work on the main thread through Device.BeginInvokeOnMainThread and completes
        /// with its result; on the main thread already, runs it directly.
        /// </summary>
        public static Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask)
        {
            if (!Device.IsInvokeRequired)
            {
                return funcTask();
            }

            var completion = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    completion.TrySetResult(await funcTask());
                }
                catch (Exception ex)
                {
                    completion.TrySetException(ex);
                }
            });
            return completion.Task;
        }
    }

    public class FileResult
    {
        public FileResult(string fullPath)
        {
            FullPath = fullPath;
            FileName = Path.GetFileName(fullPath);
        }

        public string FullPath { get; }

        public string FileName { get; }
    }

    public static class MediaPicker
    {
        private static readonly string photoFolder = Path.Combine(Path.GetTempPath(), "ZenneBex", "Photos");
        private static readonly string galleryFolder = Path.Combine(Path.GetTempPath(), "ZenneBex", "Gallery");

        // A valid 1x1 white PNG (8-bit RGB): signature, IHDR, IDAT, IEND.
        private static readonly byte[] photoPng =
        {
            0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0x00, 0x00, 0x00, 0x0D, 0x49, 0x48,
            0x44, 0x52, 0x00, 0x00, 0x00, 0x01, 0x00, 0x00, 0x00, 0x01, 0x08, 0x02, 0x00, 0x00,
            0x00, 0x90, 0x77, 0x53, 0xDE, 0x00, 0x00, 0x00, 0x0C, 0x49, 0x44, 0x41, 0x54, 0x78,
            0xDA, 0x63, 0xF8, 0xFF, 0xFF, 0x3F, 0x00, 0x05, 0xFE, 0x02, 0xFE, 0x33, 0x12, 0x95,
            0x14, 0x00, 0x00, 0x00, 0x00, 0x49, 0x45, 0x4E, 0x44, 0xAE, 0x42, 0x60, 0x82
        };

        /// <summary>
        /// The camera takes a photo: a new PNG file in the temp folder.
        /// </summary>
        public static Task<FileResult> CapturePhotoAsync()
        {
            string path = newPhotoPath();
            File.WriteAllBytes(path, photoPng);
            return Task.FromResult(new FileResult(path));
        }

        /// <summary>
        /// The user picks the first photo of the gallery folder (one is put there if it is empty);
        /// as on a phone, the picked photo is copied to a new file in the temp folder.
        /// </summary>
        public static Task<FileResult> PickPhotoAsync()
        {
            Directory.CreateDirectory(galleryFolder);
            string picked = Directory.GetFiles(galleryFolder, "*.png").OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault();
            if (picked == null)
            {
                picked = Path.Combine(galleryFolder, "photo.png");
                File.WriteAllBytes(picked, photoPng);
            }

            string path = newPhotoPath();
            File.Copy(picked, path);
            return Task.FromResult(new FileResult(path));
        }

        private static string newPhotoPath()
        {
            Directory.CreateDirectory(photoFolder);
            return Path.Combine(photoFolder, "IMG_" + Guid.NewGuid().ToString("N") + ".png");
        }
    }

    public static class AppInfo
    {
        public static void ShowSettingsUI()
        {
            Console.WriteLine("AppInfo: opening the app's settings page (permissions).");
        }
    }

    public class ShareFile
    {
        public ShareFile(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }

        public ShareFile File { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareFileRequest request)
        {
            Console.WriteLine("Share: offering \"" + request.File.FullPath + "\" in the share sheet (title \"" + request.Title + "\").");
            return Task.CompletedTask;
        }
    }

    public static class SecureStorage
    {
        /// <summary>
        /// The app's private values, kept apart from its documents, in a file only the user may
        /// read.
        /// </summary>
        private static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "ZenneBex", "securestorage.json");

        public static Task SetAsync(string key, string value)
        {
            var values = read();
            values[key] = value;
            write(values);
            return Task.CompletedTask;
        }

        public static Task<string> GetAsync(string key)
        {
            return Task.FromResult(read().TryGetValue(key, out var value) ? value : null);
        }

        public static bool Remove(string key)
        {
            var values = read();
            bool removed = values.Remove(key);
            write(values);
            return removed;
        }

        private static Dictionary<string, string> read()
        {
            return File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
        }

        private static void write(Dictionary<string, string> values)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, "");
            File.SetUnixFileMode(FilePath, UnixFileMode.UserRead | UnixFileMode.UserWrite);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
        }
    }
}
