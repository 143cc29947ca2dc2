/*
 * A popup grid that lets the user pick a type for an existing event and copies the chosen
 * template's ids and values onto that event. The constructor fills the list with six labels read
 * from the app resources, in a fixed order that the selection handler's index switch relies on.
 * Picking the first label swaps the list for the choices "-", "1", "2" and, for some match types,
 * "3"; a second pick then maps that choice to a template. Once a template is cloned, its fields
 * are written onto the input event and the popup closes, while the second label opens the fault
 * selector instead.
 */
using System;
using System.Collections.Generic;
using IntelliAbb.Xamarin.Controls;
using ZenneBex.Classes;
using ZenneBex.Views;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static ZenneBex.Classes.RPConst;

namespace ZenneBex.Modals
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EventSelector : Grid
	{

        public TYPES eventType;
        public RPEvent selectedEvent;
        public RPEvent inputEvent;
        public List<string> eventTypes = new List<string>();
        public bool eventSelected = false;
        public object oldSender;

        public EventSelector ()
		{
            InitializeComponent();
        }

        /// <summary>
        /// The order of the Add calls fixes each label's index: score 0, fault 1, field 2, fight 3,
        /// tossing 4, timeout 5, matching the cases in eventSelect.
        /// </summary>
        public EventSelector(string title, RPEvent _inputEvent)
        {
            inputEvent = _inputEvent;
            App.AppResources.TryGetValue(TYPES.SCORE.ToString(), out object score);
            eventTypes.Add(score.ToString());
            App.AppResources.TryGetValue(TYPES.FAULT.ToString(), out object fault);
            eventTypes.Add(fault.ToString());
            App.AppResources.TryGetValue(TYPES.FIELD.ToString(), out object field);
            eventTypes.Add(field.ToString());
            App.AppResources.TryGetValue(TYPES.FIGHT.ToString(), out object fight);
            eventTypes.Add(fight.ToString());
            App.AppResources.TryGetValue(TYPES.TOSSING.ToString(), out object toss);
            eventTypes.Add(toss.ToString());
            App.AppResources.TryGetValue(TYPES.TIMEOUT.ToString(), out object o2);
            eventTypes.Add(o2.ToString());

            InitializeComponent();

            BindingContext = this;
            eventList.ItemsSource = eventTypes;
        }

        private async void ViewAppearing(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Runs on every selection, and selectedEvent and eventSelected keep their values between
        /// calls.
        /// </summary>
        void eventSelect(object sender, EventArgs e)
        {
            if (eventList.SelectedItem is string)
            {
                string selected = eventList.SelectedItem as string;

                // The index is taken from whichever list is currently shown, so after the swap it
                // only matters for labels other than the numeric choices handled below.
                int eventIndex = eventTypes.IndexOf(selected);

                // The numeric choices map to the templates in reverse order, for example "3" gives
                // events[0] and "-" gives events[3].
                if (selected == "-")
                {
                    selectedEvent = (RPEvent)RPConst.events[3].Clone();
                }
                else if(selected == "1")
                {
                    selectedEvent = (RPEvent)RPConst.events[2].Clone();
                }
                else if(selected == "2")
                {
                    selectedEvent = (RPEvent)RPConst.events[1].Clone();
                }
                else if(selected == "3")
                {
                    selectedEvent = (RPEvent)RPConst.events[0].Clone();
                }
                else
                {
                    switch (eventIndex)
                    {
                        // Leaves selectedEvent null, so nothing is copied and the popup stays open
                        // for a second pick. NORMAL, U20 and U14 matches get the extra "3" choice.
                        case 0:
                            if (App.cGame.matchType == RPConst.MATCH_TYPE.NORMAL || App.cGame.matchType == RPConst.MATCH_TYPE.U20 || App.cGame.matchType == RPConst.MATCH_TYPE.U14)
                            {
                                this.eventTypes = new List<string>() { "-", "1", "2", "3" };
                            }
                            else
                            {
                                this.eventTypes = new List<string>() { "-", "1", "2" };
                            }
                            eventList.ItemsSource = null;
                            eventList.ItemsSource = eventTypes;
                            break;
                        // Sets only the flag, so with no template chosen the fault selector opens
                        // below.
                        case 1:
                            eventSelected = true;
                            break;
                        case 2:
                            selectedEvent = (RPEvent)RPConst.events[18].Clone();
                            break;
                        case 3:
                            selectedEvent = (RPEvent)RPConst.events[19].Clone();
                            break;
                        case 4:
                            selectedEvent = (RPEvent)RPConst.events[21].Clone();
                            break;
                        case 5:
                            selectedEvent = (RPEvent)RPConst.events[20].Clone();
                            break;
                    }
                }
            }
            

            // Only the type, subtype, value and subvalue are overwritten; the player and any other
            // fields of inputEvent keep their values.
            if(selectedEvent != null)
            {
                inputEvent.type_id = selectedEvent.type_id;
                inputEvent.subType_id = selectedEvent.subType_id;
                inputEvent.value = selectedEvent.value;
                inputEvent.subValue = selectedEvent.subValue;
                // The pop is not awaited, so the handler returns before the popup has closed.
                Application.Current.MainPage.Navigation.PopPopupAsync();
            }
            else
            {
                if (eventSelected)
                {
                    RPPlayer player = inputEvent.player;
                    // The fault selector receives the same event, so it can fill in the event
                    // itself.
                    PlayerController.showFaultSelector(sender, player, false, inputEvent);
                }
            }
        }

        /// <summary>
        /// Closes every open popup, leaving inputEvent as it was unless a template was already
        /// copied onto it.
        /// </summary>
        void Handle_Clicked(object sender, EventArgs e)
        {
            Application.Current.MainPage.Navigation.PopAllPopupAsync();
        }

    }
}
