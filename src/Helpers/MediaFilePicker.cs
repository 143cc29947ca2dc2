/*
 * Lets the user take or choose a photo and reports the outcome as a JSON object. An action sheet
 * picks the source, and the matching permission is checked on the main thread. Then either the
 * platform picker runs or the app's settings page opens. Callers read the "status" key to tell
 * which of these happened.
 */
using System;

using Xamarin.Forms;
using Xamarin.Essentials;

using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace ZenneBex.Helpers
{
    public static class MediaFilePicker
    {
        /// <summary>
        /// The result's "status" is "mediaResult", "openMediasettings" or "cancel"; only
        /// "mediaResult" carries a "value", and that value is null when the picker returns no file.
        /// </summary>
        public static async System.Threading.Tasks.Task<Newtonsoft.Json.Linq.JObject> PickPhotoAsync()
        {
            // The sheet returns the text of the tapped button, so the branches below match on the
            // same constants; dismissing the sheet gives a value that matches neither and ends in
            // "cancel".
            var mediaController = await Application.Current.MainPage.DisplayActionSheet(Constants.chooseOrTakePickPhotoSource, null, null, new string[] { Constants.takePickPhotoSourceCamara, Constants.takePickPhotoSourceFileBrowse });

            if (mediaController == Constants.takePickPhotoSourceCamara)
            {
                var status = await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    return await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
                });
                // The permission is only checked here, not requested, so any status other than
                // Granted goes to the settings branch.
                if (status == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    var mediaResult = await Xamarin.Essentials.MediaPicker.CapturePhotoAsync();
                    // A non-null picker result is serialized with Newtonsoft's default settings,
                    // and a missing result is stored as a null value.
                    return new Newtonsoft.Json.Linq.JObject { { "status", "mediaResult" }, { "value", mediaResult == null ? null : Newtonsoft.Json.Linq.JToken.FromObject(mediaResult) } };
                }
                else
                {
                    Xamarin.Essentials.AppInfo.ShowSettingsUI();
                    return new Newtonsoft.Json.Linq.JObject { { "status", "openMediasettings" } };
                }
            }
            else if (mediaController == Constants.takePickPhotoSourceFileBrowse)
            {
                var status = await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    return await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Photos);
                });
                if (status == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    var mediaResult = await Xamarin.Essentials.MediaPicker.PickPhotoAsync();
                    return new Newtonsoft.Json.Linq.JObject { { "status", "mediaResult" }, { "value", mediaResult == null ? null : Newtonsoft.Json.Linq.JToken.FromObject(mediaResult) } };
                }
                else
                {
                    Xamarin.Essentials.AppInfo.ShowSettingsUI();
                    return new Newtonsoft.Json.Linq.JObject { { "status", "openMediasettings" } };
                }
            }
            else
            {
                return new Newtonsoft.Json.Linq.JObject { { "status", "cancel" } };
            }
        }
    }
}
