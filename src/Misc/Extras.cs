/*
 * Shows localized yes/no confirmation dialogs on the current main page and reports whether the
 * device has internet access. Each dialog method looks up its title, message and button texts in
 * App.AppResources, then returns true when the user taps the Yes button.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZenneBex.Misc
{
    public class Extras
    {
        public static async Task<bool> showDisqualifyQuestion()
        {
            object question, disqualifyMsg, yes, no;
            // Each key must be present, since TryGetValue leaves a missing entry null and the
            // ToString calls below would then throw.
            App.AppResources.TryGetValue("Question", out question);
            App.AppResources.TryGetValue("DisqualifyQuestion", out disqualifyMsg);
            App.AppResources.TryGetValue("Yes", out yes);
            App.AppResources.TryGetValue("No", out no);

            // DisplayAlert yields true for the accept button, which is the Yes text here, and
            // false for No.
            return await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(question.ToString(), disqualifyMsg.ToString(), yes.ToString(), no.ToString());
        }

        public static async Task<bool> showSureQuestion()
        {
            object question, areyousure, yes, no;
            App.AppResources.TryGetValue("Question", out question);
            App.AppResources.TryGetValue("areyousure", out areyousure);
            App.AppResources.TryGetValue("Yes", out yes);
            App.AppResources.TryGetValue("No", out no);

            return await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(question.ToString(), areyousure.ToString(), yes.ToString(), no.ToString());
        }

        /// <summary>
        /// Same pattern as the other questions, with the message taken from the maxfoulquestion
        /// key.
        /// </summary>
        public static async Task<bool> showMaxFoulQuestion()
        {
            object question, areyousure, yes, no;
            App.AppResources.TryGetValue("Question", out question);
            App.AppResources.TryGetValue("maxfoulquestion", out areyousure);
            App.AppResources.TryGetValue("Yes", out yes);
            App.AppResources.TryGetValue("No", out no);

            return await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(question.ToString(), areyousure.ToString(), yes.ToString(), no.ToString());
        }

        /// <summary>
        /// True only for NetworkAccess.Internet; local, constrained, unknown or no access all
        /// return false.
        /// </summary>
        public static bool getIsInternetAccessAvailable()
        {
            var current = Connectivity.NetworkAccess;

            return current == NetworkAccess.Internet;
        }
    }
}
