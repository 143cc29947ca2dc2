// Stand-in for the Android head project: starts App as the head does, raises Appearing and
// Disappearing as the platform does, and turns typed commands into the touches a person makes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using dotMorten.Xamarin.Forms;
using IntelliAbb.Xamarin.Controls;
using Rg.Plugins.Popup.Services;
using SignaturePad.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ZenneBex.Services;

namespace ZenneBex.Host
{
    public class Tablet
    {
        public const string DefaultServer = "http://127.0.0.1:5080";

        /// <summary>
        /// When set, a command that cannot be carried out throws instead of being reported.
        /// </summary>
        public static bool Strict;

        public readonly UiThread Main = new UiThread();
        public App App;
        private readonly List<object> dialogs = new List<object>();
        private Page shown;

        /// <summary>
        /// Points every service address of the app at the given scheme, host and port, keeping
        /// their paths.
        /// </summary>
        public static void SetServer(string server)
        {
            LoginService.serviceUrl = Moved(LoginService.serviceUrl, server);
            LeagueService.serviceUrl = Moved(LeagueService.serviceUrl, server);
            GameService.serviceUrl = Moved(GameService.serviceUrl, server);
            GameService.uploadUrl = Moved(GameService.uploadUrl, server);
            DataSenderPool.url = Moved(DataSenderPool.url, server);
        }

        private static string Moved(string address, string server)
        {
            var old = new Uri(address);
            return server.TrimEnd('/') + old.PathAndQuery;
        }

        /// <summary>
        /// The head's start: the platform services, then a new App and its start, on the calling
        /// thread, which becomes the main thread.
        /// </summary>
        public static Tablet Start(string server = DefaultServer)
        {
            var tablet = new Tablet();
            // The league's tablets run in Budapest time.
            Environment.SetEnvironmentVariable("TZ", "Europe/Budapest");
            TimeZoneInfo.ClearCachedData();
            // The phone's documents folder; off a phone .NET names it only when it exists.
            Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Documents"));
            tablet.Main.Enter();
            Device.PlatformServices = new HostPlatformServices(tablet.Main);
            Device.Info = new HostDeviceInfo();
            Device.SetIdiom(TargetIdiom.Tablet);
            // The XAML loader's dependency service is found only in assemblies already loaded.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Xamarin.Forms.Xaml.Extensions).TypeHandle);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.Register<IPDF, HostPdf>();
            DependencyService.Register<Pages.Signature.ISign, HostSign>();
            SetServer(server);
            foreach (var popup in PopupNavigation.Instance.PopupStack.ToList())
            {
                PopupNavigation.Instance.RemovePageAsync(popup, false);
            }
            MessagingCenter.Subscribe<Page, AlertArguments>(tablet, Page.AlertSignalName, (page, alert) => tablet.dialogs.Add(alert));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(tablet, Page.ActionSheetSignalName, (page, sheet) => tablet.dialogs.Add(sheet));
            tablet.App = new App();
            tablet.App.SendStart();
            tablet.Settle();
            return tablet;
        }

        /// <summary>
        /// Lets queued work run until the app is quiet, then brings the pages up to date as a
        /// platform does after a change.
        /// </summary>
        public void Settle(int quiet = 300)
        {
            var busyUntil = DateTime.UtcNow.AddSeconds(20);
            for (int i = 0; i < 40; i++)
            {
                Main.RunUntilQuiet(quiet, 20000);
                foreach (var page in Screen.AllPages())
                {
                    page.IsPlatformEnabled = true;
                }
                Page now = Screen.Underneath();
                if (now == shown)
                {
                    // A page marked busy, or a running activity indicator, is still waiting for
                    // work off the main thread; it is given a while.
                    if (DateTime.UtcNow < busyUntil && Busy())
                    {
                        continue;
                    }
                    return;
                }
                shown?.SendDisappearing();
                shown = now;
                now?.SendAppearing();
            }
        }

        private static bool Busy()
        {
            return Screen.AllPages().Any(p => p.IsBusy)
                || Screen.Elements(Screen.Visible()).Any(s => s.Element is ActivityIndicator indicator && indicator.IsRunning);
        }

        public string Show()
        {
            return Screen.Render(Screen.Visible(), dialogs);
        }

        /// <summary>
        /// Carries out one command line and returns the screen after it.
        /// </summary>
        public string Do(string line)
        {
            string said;
            try
            {
                said = Execute(Words(line));
            }
            catch (Exception ex) when (!Strict)
            {
                said = "! " + ex.GetType().Name + ": " + ex.Message;
            }
            Settle();
            return (said == null ? "" : said + Environment.NewLine) + Show();
        }

        public static List<string> Words(string line)
        {
            return Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToList();
        }

        private string Execute(List<string> words)
        {
            if (words.Count == 0)
            {
                return null;
            }
            string rest = words.Count > 2 ? string.Join(" ", words.Skip(2)) : "";
            switch (words[0])
            {
                case "show":
                    return null;
                case "wait":
                    Main.RunFor(int.Parse(words[1]));
                    return null;
                case "network":
                    Xamarin.Essentials.Connectivity.NetworkAccess = words[1] == "off" ? Xamarin.Essentials.NetworkAccess.None : Xamarin.Essentials.NetworkAccess.Internet;
                    return "network " + words[1];
                case "answer":
                    return Answer(string.Join(" ", words.Skip(1)));
                case "back":
                    return Back();
                case "tap":
                    return Tap(Find(words[1]));
                case "menu":
                    return Menu(words[1], rest);
                case "type":
                    return Type(Find(words[1]), rest);
                case "pick":
                    return Pick(Find(words[1]), rest);
                case "check":
                    return Check(Find(words[1]));
                case "draw":
                    return Draw(Find(words[1]));
                default:
                    throw new InvalidOperationException("unknown command: " + words[0]);
            }
        }

        /// <summary>
        /// The visible element with this x:Name, else the one showing this text (a text row of a list
        /// too); TARGET#N is the N-th of them, TARGET@TEXT one in the list row showing TEXT.
        /// </summary>
        private Shown Find(string target)
        {
            if (dialogs.Count > 0)
            {
                throw new InvalidOperationException("an alert is open: answer it first");
            }
            var match = Regex.Match(target, "^(.+)#([0-9]+)$");
            int skip = match.Success ? int.Parse(match.Groups[2].Value) - 1 : 0;
            target = match.Success ? match.Groups[1].Value : target;
            var shown = Screen.Elements(Screen.Visible()).Where(s => !(s.Element is Cell) || !s.Text.StartsWith("row ")).ToList();
            var row = Regex.Match(target, "^(.+)@(.+)$");
            if (row.Success)
            {
                target = row.Groups[1].Value;
                var cells = shown.Where(s => s.Cell != null && Plain(s.Text) == row.Groups[2].Value).Select(s => s.Cell).ToList();
                shown = shown.Where(s => cells.Contains(s.Cell)).ToList();
            }
            return shown.Where(s => s.Name == target).Skip(skip).FirstOrDefault()
                ?? shown.Where(s => Plain(s.Text) == target).Skip(skip).FirstOrDefault()
                ?? shown.Where(s => s.Text != null && s.Text.Contains(target)).Skip(skip).FirstOrDefault()
                ?? throw new InvalidOperationException("nothing on the screen is called " + target);
        }

        private static string Plain(string text)
        {
            return text?.Replace(" (tap)", "").Trim('"', '[', ']');
        }

        private string Tap(Shown shown)
        {
            switch (shown.Element)
            {
                // A button or image button gets only Clicked here, while a touch on Android first
                // raises Pressed and then Released.
                case Button button:
                    ((IButtonController)button).SendClicked();
                    return null;
                case ImageButton imageButton:
                    ((IButtonController)imageButton).SendClicked();
                    return null;
            }
            for (Element element = shown.Element; element != null && element != shown.Cell && !(element is Page); element = element.Parent)
            {
                if (element is View view)
                {
                    var tap = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                    if (tap != null)
                    {
                        tap.SendTapped(view);
                        return null;
                    }
                }
            }
            if (shown.List != null)
            {
                shown.List.NotifyRowTapped(shown.Row, shown.Cell);
                return null;
            }
            throw new InvalidOperationException("nothing happens on a tap there");
        }

        private string Menu(string row, string action)
        {
            if (dialogs.Count > 0)
            {
                throw new InvalidOperationException("an alert is open: answer it first");
            }
            var shown = Screen.Elements(Screen.Visible());
            Shown target = shown.FirstOrDefault(s => s.Cell != null && !(s.Element is Cell) && s.Text != null && s.Text.Contains(row))
                ?? shown.FirstOrDefault(s => s.Element is Cell && s.Row.ToString() == row);
            // The context action is activated directly, while on Android it is reached only by a
            // long press on the row.
            var item = target?.Cell.ContextActions.FirstOrDefault(a => a.Text == action);
            if (item == null)
            {
                throw new InvalidOperationException("no row " + row + " with the action " + action);
            }
            ((IMenuItemController)item).Activate();
            return null;
        }

        private string Type(Shown shown, string text)
        {
            switch (shown.Element)
            {
                case Entry entry:
                    // The whole text is set at once, so TextChanged comes once, Completed never
                    // comes and no focus is given; typing on a phone raises TextChanged for each
                    // key and Completed on the keyboard's done key.
                    entry.Text = text;
                    return null;
                case Editor editor:
                    editor.Text = text;
                    return null;
                case AutoSuggestBox suggest:
                    suggest.TypeText(text);
                    return null;
            }
            throw new InvalidOperationException("nothing to type into there");
        }

        private string Pick(Shown shown, string item)
        {
            switch (shown.Element)
            {
                case Picker picker:
                    int index = picker.Items.IndexOf(item);
                    if (index < 0)
                    {
                        index = picker.Items.ToList().FindIndex(i => i.Contains(item));
                    }
                    if (index < 0)
                    {
                        throw new InvalidOperationException("no item " + item);
                    }
                    picker.SelectedIndex = index;
                    return null;
                case DatePicker date:
                    date.Date = DateTime.ParseExact(item, "yyyy-MM-dd", null);
                    return null;
                case TimePicker time:
                    time.Time = TimeSpan.ParseExact(item, @"hh\:mm", null);
                    return null;
                case AutoSuggestBox suggest:
                    var chosen = suggest.ItemsSource?.Cast<object>().FirstOrDefault(i => i.ToString() == item);
                    if (chosen == null)
                    {
                        throw new InvalidOperationException("no suggestion " + item);
                    }
                    suggest.ChooseSuggestion(chosen);
                    return null;
            }
            throw new InvalidOperationException("nothing to pick from there");
        }

        private string Check(Shown shown)
        {
            switch (shown.Element)
            {
                case Checkbox checkbox:
                    checkbox.IsChecked = !checkbox.IsChecked;
                    return null;
                case Switch toggle:
                    toggle.IsToggled = !toggle.IsToggled;
                    return null;
            }
            throw new InvalidOperationException("nothing to check there");
        }

        private string Draw(Shown shown)
        {
            if (!(shown.Element is SignaturePadView pad))
            {
                throw new InvalidOperationException("nothing to draw on there");
            }
            // A fixed five-point stroke stands for any signature, so every signature drawn here
            // has the same shape, while on a phone the stroke follows the finger.
            pad.AddStroke(new[] { new Point(20, 60), new Point(60, 20), new Point(100, 70), new Point(140, 25), new Point(180, 60) });
            return null;
        }

        private string Answer(string button)
        {
            var dialog = dialogs.FirstOrDefault();
            switch (dialog)
            {
                case AlertArguments alert when button == alert.Accept || button == alert.Cancel:
                    dialogs.Remove(alert);
                    alert.SetResult(button == alert.Accept && alert.Accept != null);
                    return null;
                case ActionSheetArguments sheet when button == sheet.Cancel || button == sheet.Destruction || (sheet.Buttons?.Contains(button) ?? false):
                    dialogs.Remove(sheet);
                    sheet.SetResult(button);
                    return null;
                case null:
                    throw new InvalidOperationException("no alert is open");
            }
            throw new InvalidOperationException("the alert has no button " + button);
        }

        /// <summary>
        /// The hardware back button: an open dialog is dismissed, a popup closes unless it
        /// handles it, then the modal and navigation pages are asked; at the root the app would
        /// go to the background.
        /// </summary>
        private string Back()
        {
            // An open dialog is dismissed as if cancelled: an alert answers false, an action
            // sheet null.
            switch (dialogs.FirstOrDefault())
            {
                case AlertArguments alert:
                    dialogs.Remove(alert);
                    alert.SetResult(false);
                    return null;
                case ActionSheetArguments sheet:
                    dialogs.Remove(sheet);
                    sheet.SetResult(null);
                    return null;
            }
            var popups = PopupNavigation.Instance.PopupStack;
            if (popups.Count > 0)
            {
                var popup = popups[popups.Count - 1];
                if (!popup.SendBackButtonPressed())
                {
                    PopupNavigation.Instance.RemovePageAsync(popup);
                }
                return null;
            }
            Page main = Application.Current.MainPage;
            if (main.Navigation.ModalStack.Count > 0)
            {
                var modal = main.Navigation.ModalStack.Last();
                if (!modal.SendBackButtonPressed())
                {
                    main.Navigation.PopModalAsync();
                }
                return null;
            }
            return main.SendBackButtonPressed() ? null : "(the app goes to the background)";
        }
    }
}
