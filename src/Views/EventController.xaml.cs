/*
 * Shows a game's event list in a grid and keeps it in sync with app-wide messages. Either
 * constructor subscribes to an "updateEvents" message that re-raises the game's event-section
 * binding, and to a "reorder" message that moves one event to a new sort position. init attaches
 * the game, sets the cell template and binding context, and scrolls to the newest entry.
 * Subscriptions are removed when the view disappears.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;

using ZenneBex.Modals;
using ZenneBex.Classes;
using ZenneBex.Elements;

namespace ZenneBex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EventController : Grid
    {
        public PopupModal cPopupPage;
        public RPEvent selectedEvent;
        public RPPlayer selectedPlayer;
        public RPGame game { get; set; }

        public EventController()
        {
            InitializeComponent();

            // Any sender can post "updateEvents" to make this list refresh.
            MessagingCenter.Subscribe<object>(this, "updateEvents", (se) => {
                reloadEvents();
            });

            // The "reorder" payload is a "from-to" pair of sort numbers, sent only by the App
            // instance.
            MessagingCenter.Subscribe<App, string>(Application.Current, "reorder", (sender, arg) => {
                reorderEvents(arg);
            });
        }

        /// <summary>
        /// Same subscriptions as the parameterless constructor, then binds the given game at once.
        /// </summary>
        public EventController(RPGame _game)
        {
            InitializeComponent();

            MessagingCenter.Subscribe<object>(this, "updateEvents", (se) => {
                reloadEvents();
            });

            MessagingCenter.Subscribe<App, string>(Application.Current, "reorder", (sender, arg) => {
                reorderEvents(arg);
            });

            init(_game);
        }

        /// <summary>
        /// Must run before reloadEvents or scrollDown, since both dereference game.
        /// </summary>
        public async void init(RPGame _game)
        {
            game = _game;
            this.eventList.ItemTemplate = new DataTemplate(typeof(EventCell));
            this.BindingContext = game;

            game.cSectionEvents.CollectionChanged += Events_CollectionChanged;

            scrollDown();
        }

        private void reorderEvents(string data)
        {
            // Any payload that does not split into exactly two parts is ignored.
            string[] splitted = data.Split('-');
            if (splitted.Length != 2)
                return;

            int from_index = 0;
            int to_index = 0;
            // An unparsable part leaves its index at 0, so no event matches and only renumbering
            // runs.
            int.TryParse(splitted[0], out from_index);
            int.TryParse(splitted[1], out to_index);

            RPEvent neededEvent = this.game.events.FirstOrDefault(a => a.sort == from_index);
            if (neededEvent != null)
            {
                // Example "2-5": events sorted 3, 4 and 5 become 2, 3 and 4, and event 2 takes
                // sort 5.
                if (from_index < to_index)
                {
                    var tmpList = this.game.events.Where(a => a.sort >= (from_index + 1) && a.sort <= to_index).ToList();
                    foreach(var e in tmpList)
                    {
                        e.sort -= 1;
                    }
                }
                else if(to_index < from_index)
                {
                    var tmpList = this.game.events.Where(a => a.sort >= to_index && a.sort <= (from_index - 1)).ToList();
                    foreach (var e in tmpList)
                    {
                        e.sort += 1;
                    }
                }

                neededEvent.sort = to_index;
            }

            // Renumbers every event 1..n in sort order, closing gaps and duplicates.
            int i = 1;
            foreach(var e in this.game.events.OrderBy(a => a.sort).ToList())
            {
                e.sort = i;
                i++;
            }

            reloadEvents();
        }

        private void Events_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            IList addedItems = e.NewItems;
            int newStartingIndex = e.NewStartingIndex;

            IList removedItems = e.OldItems;
            int oldStartingIndex = e.OldStartingIndex;
        }

        public async void reloadEvents()
        {
            // The handler is detached while the property change is raised and reattached after
            // scrolling.
            game.cSectionEvents.CollectionChanged -= Events_CollectionChanged;
            this.game.OnPropertyChanged("cSectionEvents");
            scrollDown();
            game.cSectionEvents.CollectionChanged += Events_CollectionChanged;
        }

        public void scrollDown()
        {
            // An empty section does nothing.
            var cnt = this.game.cSectionEvents.Count;
            if (cnt > 0)
            {
                var obj = this.game.cSectionEvents[cnt - 1];
                // Scrolls once to the last item after 25 ms; returning false stops the timer
                // repeating.
                Device.StartTimer(TimeSpan.FromMilliseconds(25), () =>
                {
                    this.eventList.ScrollTo(obj, ScrollToPosition.End, false);
                    return false;
                });
            }
        }

        async void ViewAppearing(object sender, EventArgs e)
        {
            // Rebinds the view to the control itself, replacing the game set in init.
            this.BindingContext = this;
        }

        async void ViewDisappear(object sender, EventArgs e)
        {
            MessagingCenter.Unsubscribe<object>(this, "updateEvents");
            MessagingCenter.Unsubscribe<App, string>(Application.Current, "reorder");
            game.events.CollectionChanged -= Events_CollectionChanged;
        }

        private void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection means tapping a row leaves no item highlighted.
            this.eventList.SelectedItem = null;
        }
    }
}
