/*
 * Shows a popup of fault choices anchored to a visual element and reports the chosen fault to
 * subscribers of resp. show picks one builder method from the player's flags, the fault subtype
 * and the section. Each builder returns a StackLayout of small labels whose BindingContext is an
 * RPEvent from RPConst, often a Clone() with subValue or subType_id changed. Every label carries
 * the one shared tapGestureRecognizer, so each tap ends in TapGestureRecognizer_Tapped, which
 * passes the label's RPEvent to resp and, when secondPopup is true, closes and disposes the popup.
 * cpopup and secondPopup are overwritten by each show call, and resp fires with null when the
 * popup disappears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Forms9Patch;
using ZenneBex.Classes;
using Xamarin.Forms;

namespace ZenneBex.Views
{
    public class FaultSelector
    {
        /// <summary>
        /// Signature of resp: ret is the RPEvent bound to the tapped label, or null when the popup
        /// disappears or the tapped label's context is not an RPEvent.
        /// </summary>
        public delegate void Response2(RPEvent ret, EventArgs e);
        public event Response2 resp;
        /// <summary>
        /// The popup currently shown. Each show call replaces it, and it is set to null by the
        /// disappearing handler or after a closing tap, so code reading it must allow null.
        /// </summary>
        public BubblePopup cpopup;
        /// <summary>
        /// One recognizer instance is shared by every label of every layout this object builds, so
        /// a single Tapped handler serves them all.
        /// </summary>
        public TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
        /// <summary>
        /// Set by each show call for the layout it shows: true closes the popup after a tap.
        /// </summary>
        bool secondPopup = false;
        /// <summary>
        /// The label last tapped. It is assigned before resp is raised, so a subscriber can read it
        /// inside the callback, and it keeps its value after the popup closes.
        /// </summary>
        public Label senderLabel;
        public FaultSelector()
        {

        }



        /// <summary>
        /// Builds a new popup anchored to target and fills its content from the player's kind. The
        /// player block runs first and the coach block second, so when both isPlayer and
        /// isCoachType are true, the coach layout replaces the player one. When neither flag is
        /// set, no content is assigned before the popup is made visible.
        /// </summary>
        public void show(VisualElement target, RPPlayer player = null, RPConst.SUBTYPES stype = 0, int section = 0)
        {
            cpopup = new BubblePopup(target);
            // Subscribed on the new popup each call, so the null notification in
            // Cpopup_Disappearing comes from the popup this call made.
            cpopup.Disappearing += Cpopup_Disappearing;
            cpopup.PointerCornerRadius = 12;
            cpopup.Padding = new Thickness(5);
            Grid g = new Grid();
            g.Padding = new Thickness(10, 5);
            if (player.isPlayer)
            {
                // Subtype 0, the parameter's default, selects the full fault grid.
                if (stype == 0)
                {
                    secondPopup = false;
                    cpopup.Content = addNormalFaultLayout();

                }
                else if (stype == RPConst.SUBTYPES.DOUBLE_FAULT)
                {
                    // These sub-choice layouts close the popup after the first tap. The normal
                    // layout sets secondPopup false, so the popup stays open after a choice.
                    secondPopup = true;
                    cpopup.Content = addDoubleFaultLayout();

                }
                else if (stype == RPConst.SUBTYPES.DISQUALIFYING_FAULT)
                {
                    secondPopup = true;
                    cpopup.Content = addDisqualifyingFaultLayout();

                }
                else if (stype == RPConst.SUBTYPES.UNSPORTSMANLIKE_FAULT)
                {
                    secondPopup = true;
                    cpopup.Content = addUnsportsmanlikeFaultLayout();

                }
                else if (stype == RPConst.SUBTYPES.PERSONAL_FAULT)
                {
                    secondPopup = true;
                    cpopup.Content = addPersonalFaultLayout();
                }

            }
            if (player.isCoachType)
            {
                // Section 0 shows the top-level coach choices, unless a disqualifying subtype was
                // passed; in that case the coach disqualifying sub-choices appear directly.
                if (section == 0)
                {
                    if (stype == RPConst.SUBTYPES.DISQUALIFYING_FAULT)
                    {
                        secondPopup = true;
                        cpopup.Content = addCoachDisqualifyingFaultSubLayout();

                    }
                    else
                    {
                        secondPopup = true;
                        cpopup.Content = addCoachFaultLayout();

                    }
                }
                else
                {

                    // Outside section 0, GD_FAULT and V_FAULT build nothing here. This block then
                    // leaves cpopup.Content unset and secondPopup at whatever value it already
                    // had. Every other subtype shows a coach sub-layout.
                    switch (stype)
                    {
                        case RPConst.SUBTYPES.GD_FAULT:
                        case RPConst.SUBTYPES.V_FAULT:
                            break;

                        default:
                            if (stype == RPConst.SUBTYPES.DISQUALIFYING_FAULT)
                            {
                                secondPopup = true;
                                cpopup.Content = addCoachDisqualifyingFaultSubLayout();

                            }
                            else
                            {
                                secondPopup = true;
                                cpopup.Content = addCoachFaultSubLayout();

                            }
                            break;

                    }
                }
            }



            // The same recognizer is attached to every label; the handler is taken off before it
            // is added, so after two calls on one instance one tap still raises resp once.
            tapGestureRecognizer.Tapped -= TapGestureRecognizer_Tapped;
            tapGestureRecognizer.Tapped += TapGestureRecognizer_Tapped;
            // Setting IsVisible is what displays the popup. The content and tap wiring above are
            // done first, because a tap can arrive once it shows.
            cpopup.IsVisible = true;
        }

        /// <summary>
        /// Top-level coach choices. The loop takes only the first three entries of rpEvents, the
        /// clones of [10], [11] and [8]. Then F, [9] and [12] follow, and [13] is added only for
        /// KANGO, U11 or U14 matches.
        /// </summary>
        private StackLayout addCoachFaultLayout()
        {
            RPEvent ev1 = (RPEvent)RPConst.faultEvents[10].Clone();
            RPEvent ev2 = (RPEvent)RPConst.faultEvents[11].Clone();
            RPEvent ev3 = (RPEvent)RPConst.faultEvents[8].Clone();
            RPEvent ev4 = (RPEvent)RPConst.faultEvents[13].Clone();

            List<RPEvent> rpEvents = new List<RPEvent>()
            {
                ev1,ev2,ev3,ev4
            };
            StackLayout sta = new StackLayout()
            {
                Orientation = StackOrientation.Vertical
            };

            for (int i = 0; i < 3; i++)
            {
                Label l = new Label()
                {
                    Text = rpEvents[i].getShort,

                    TextColor = Color.FromHex("#007aff"),
                    FontSize = 14
                };
                l.Margin = 5;
                l.HorizontalTextAlignment = TextAlignment.Center;
                l.VerticalTextAlignment = TextAlignment.Center;
                l.WidthRequest = 30;
                l.HeightRequest = 30;
                l.BindingContext = rpEvents[i];
                l.GestureRecognizers.Add(tapGestureRecognizer);
                sta.Children.Add(l);
            }

            // The F label and the [9], [12] and [13] labels below are bound to the RPConst entries
            // themselves, not to Clone() results, so a subscriber receives the shared object.
            Label fl = new Label()
            {
                Text = "F",
                TextColor = Color.FromHex("#007aff"),
                FontSize = 14
            };
            fl.Margin = 5;
            fl.HorizontalTextAlignment = TextAlignment.Center;
            fl.VerticalTextAlignment = TextAlignment.Center;
            fl.WidthRequest = 30;
            fl.HeightRequest = 30;
            fl.BindingContext = RPConst.otherEvents[1];
            fl.GestureRecognizers.Add(tapGestureRecognizer);
            sta.Children.Add(fl);
            Label vl = new Label()
            {
                Text = RPConst.faultEvents[9].getShort,
                TextColor = Color.FromHex("#007aff"),
                FontSize = 14
            };
            vl.Margin = 5;
            vl.HorizontalTextAlignment = TextAlignment.Center;
            vl.VerticalTextAlignment = TextAlignment.Center;
            vl.WidthRequest = 30;
            vl.HeightRequest = 30;
            vl.BindingContext = RPConst.faultEvents[9];
            vl.GestureRecognizers.Add(tapGestureRecognizer);
            sta.Children.Add(vl);
            Label gdl = new Label()
            {
                Text = RPConst.faultEvents[12].getShort,
                TextColor = Color.FromHex("#007aff"),
                FontSize = 14
            };
            gdl.Margin = 5;
            gdl.HorizontalTextAlignment = TextAlignment.Center;
            gdl.VerticalTextAlignment = TextAlignment.Center;
            gdl.WidthRequest = 30;
            gdl.HeightRequest = 30;
            gdl.BindingContext = RPConst.faultEvents[12];
            gdl.GestureRecognizers.Add(tapGestureRecognizer);
            sta.Children.Add(gdl);



            // App.cGame is read here, so a current game must be set before this layout is built.
            if (App.cGame.matchType == RPConst.MATCH_TYPE.KANGO || App.cGame.matchType == RPConst.MATCH_TYPE.U11 || App.cGame.matchType == RPConst.MATCH_TYPE.U14)
            {

                Label al = new Label()
                {
                    Text = RPConst.faultEvents[13].getShort,
                    TextColor = Color.FromHex("#007aff"),
                    FontSize = 14
                };
                al.Margin = 5;
                al.HorizontalTextAlignment = TextAlignment.Center;
                al.VerticalTextAlignment = TextAlignment.Center;
                al.WidthRequest = 30;
                al.HeightRequest = 30;
                al.BindingContext = RPConst.faultEvents[13];
                al.GestureRecognizers.Add(tapGestureRecognizer);
                sta.Children.Add(al);
            }
            sta.BackgroundColor = Color.White;
            return sta;
        }
        /// <summary>
        /// Coach sub-choices in display order: [10] with subType_id -1 and value and subValue 0,
        /// then [11] with subValue 1, [8] with subValue 2, and [10] again with subValue -1. The two
        /// [10] clones differ in subType_id, value and subValue, so a subscriber can tell them
        /// apart by those fields.
        /// </summary>
        private StackLayout addCoachFaultSubLayout()
        {
            RPEvent ev1 = (RPEvent)RPConst.faultEvents[10].Clone();
            ev1.subType_id = (RPConst.SUBTYPES)(-1);
            ev1.value = 0;
            ev1.subValue = 0;
            RPEvent ev2 = (RPEvent)RPConst.faultEvents[11].Clone();
            ev2.subValue = 1;
            RPEvent ev3 = (RPEvent)RPConst.faultEvents[8].Clone();
            ev3.subValue = 2;
            RPEvent ev4 = (RPEvent)RPConst.faultEvents[10].Clone();
            ev4.subValue = -1;
            List<RPEvent> rpEvents = new List<RPEvent>()
            {
                ev1,ev2,ev3,ev4
            };
            StackLayout sta = new StackLayout()
            {
                Orientation = StackOrientation.Vertical
            };

            for (int i = 0; i < 4; i++)
            {
                Label l = new Label()
                {
                    Text = rpEvents[i].getShort,

                    TextColor = Color.FromHex("#007aff"),
                    FontSize = 14
                };
                l.Margin = 5;
                l.HorizontalTextAlignment = TextAlignment.Center;
                l.VerticalTextAlignment = TextAlignment.Center;
                l.WidthRequest = 30;
                l.HeightRequest = 30;
                l.BindingContext = rpEvents[i];
                l.GestureRecognizers.Add(tapGestureRecognizer);
                sta.Children.Add(l);
            }

            sta.BackgroundColor = Color.White;
            return sta;
        }
        /// <summary>
        /// Five clones of fault [8] that differ only in subValue, shown in the order 1, 2, 3, -1,
        /// 0. The player version below has the same entries without -1.
        /// </summary>
        private StackLayout addCoachDisqualifyingFaultSubLayout()
        {
            RPEvent ev1 = (RPEvent)RPConst.faultEvents[8].Clone();
            ev1.subValue = 1;
            RPEvent ev2 = (RPEvent)RPConst.faultEvents[8].Clone();
            ev2.subValue = 2;
            RPEvent ev3 = (RPEvent)RPConst.faultEvents[8].Clone();
            ev3.subValue = 3;
            RPEvent ev4 = (RPEvent)RPConst.faultEvents[8].Clone();
            ev4.subValue = -1;
            RPEvent ev5 = (RPEvent)RPConst.faultEvents[8].Clone();
            ev5.subValue = 0;
            List<RPEvent> rpEvents = new List<RPEvent>()
            {
                ev1,ev2,ev3,ev4,ev5
            };
            StackLayout sta = new StackLayout()
            {
                Orientation = StackOrientation.Vertical
            };

            for (int i = 0; i < 5; i++)
            {
                Label l = new Label()
                {
                    Text = rpEvents[i].getShort,

                    TextColor = Color.FromHex("#007aff"),
                    FontSize = 14
                };
                l.Margin = 5;
                l.HorizontalTextAlignment = TextAlignment.Center;
                l.VerticalTextAlignment = TextAlignment.Center;
                l.WidthRequest = 30;
                l.HeightRequest = 30;
                l.BindingContext = rpEvents[i];
                l.GestureRecognizers.Add(tapGestureRecognizer);
                sta.Children.Add(l);
            }

            sta.BackgroundColor = Color.White;
            return sta;
        }

        /// <summary>
        /// Player disqualifying choices: clones of [8] with subValue 1, 2, 3 and 0, in that order.
        /// </summary>
        private StackLayout addDisqualifyingFaultLayout()
        {
            RPEvent ev1 = (RPEvent)RPConst.faultEvents[8].Clone();
            ev1.subValue = 1;
            RPEvent ev2 = (RPEvent)RPConst.faultEvents[8].Clone();
            ev2.subValue = 2;
            RPEvent ev3 = (RPEvent)RPConst.faultEvents[8].Clone();
            ev3.subValue = 3;
            RPEvent ev4 = (RPEvent)RPConst.faultEvents[8].Clone();
            ev4.subValue = 0;
            List<RPEvent> rpEvents = new List<RPEvent>()
            {
                ev1,ev2,ev3,ev4
            };
            StackLayout sta = new StackLayout()
            {
                Orientation = StackOrientation.Vertical
            };

            for (int i = 0; i < 4; i++)
            {
                Label l = new Label()
                {
                    Text = rpEvents[i].getShort,

                    TextColor = Color.FromHex("#007aff"),
                    FontSize = 14
                };
                l.Margin = 5;
                l.HorizontalTextAlignment = TextAlignment.Center;
                l.VerticalTextAlignment = TextAlignment.Center;
                l.WidthRequest = 30;
                l.HeightRequest = 30;
                l.BindingContext = rpEvents[i];
                l.GestureRecognizers.Add(tapGestureRecognizer);
                sta.Children.Add(l);
            }

            sta.BackgroundColor = Color.White;
            return sta;
        }
        /// <summary>
        /// Clones of the first four fault events, left unchanged. The loop bound i &lt;= 3 covers
        /// indexes 0 to 3, all four entries.
        /// </summary>
        private StackLayout addPersonalFaultLayout()
        {

            RPEvent ev1 = (RPEvent)RPConst.faultEvents[0].Clone();
            RPEvent ev2 = (RPEvent)RPConst.faultEvents[1].Clone();
            RPEvent ev3 = (RPEvent)RPConst.faultEvents[2].Clone();
            RPEvent ev4 = (RPEvent)RPConst.faultEvents[3].Clone();

            List<RPEvent> rpEvents = new List<RPEvent>()
            {
                ev1,ev2,ev3,ev4
            };


            StackLayout sta = new StackLayout()
            {
                Orientation = StackOrientation.Vertical
            };

            for (int i = 0; i <= 3; i++)
            {
                Label l = new Label()
                {
                    Text = rpEvents[i].getShort,

                    TextColor = Color.FromHex("#007aff"),
                    FontSize = 14
                };
                l.Margin = 5;
                l.HorizontalTextAlignment = TextAlignment.Center;
                l.VerticalTextAlignment = TextAlignment.Center;
                l.WidthRequest = 30;
                l.HeightRequest = 30;
                l.BindingContext = rpEvents[i];
                l.GestureRecognizers.Add(tapGestureRecognizer);
                sta.Children.Add(l);
            }

            sta.BackgroundColor = Color.White;
            return sta;

        }
        /// <summary>
        /// Three clones of fault [6] with subValue 1, 2 and 3.
        /// </summary>
        private StackLayout addUnsportsmanlikeFaultLayout()
        {
            RPEvent ev1 = (RPEvent)RPConst.faultEvents[6].Clone();
            ev1.subValue = 1;
            RPEvent ev2 = (RPEvent)RPConst.faultEvents[6].Clone();
            ev2.subValue = 2;
            RPEvent ev3 = (RPEvent)RPConst.faultEvents[6].Clone();
            ev3.subValue = 3;


            List<RPEvent> rpEvents = new List<RPEvent>()
                {ev1,ev2,ev3 };
            StackLayout sta = new StackLayout()
            {
                Orientation = StackOrientation.Vertical
            };

            for (int i = 0; i < 3; i++)
            {
                Label l = new Label()
                {
                    Text = rpEvents[i].getShort,

                    TextColor = Color.FromHex("#007aff"),
                    FontSize = 14
                };
                l.Margin = 5;
                l.HorizontalTextAlignment = TextAlignment.Center;
                l.VerticalTextAlignment = TextAlignment.Center;
                l.WidthRequest = 30;
                l.HeightRequest = 30;
                l.BindingContext = rpEvents[i];
                l.GestureRecognizers.Add(tapGestureRecognizer);
                sta.Children.Add(l);
            }

            sta.BackgroundColor = Color.White;
            return sta;
        }

        /// <summary>
        /// Four clones of fault [7]. The first has subType_id -1 and subValue 0; the rest keep the
        /// source subType_id and carry subValue 1, 2 and 3.
        /// </summary>
        private StackLayout addDoubleFaultLayout()
        {
            RPEvent ev1 = (RPEvent)RPConst.faultEvents[7].Clone();
            ev1.subType_id = (RPConst.SUBTYPES)(-1);
            ev1.subValue = 0;
            RPEvent ev2 = (RPEvent)RPConst.faultEvents[7].Clone();
            ev2.subValue = 1;
            RPEvent ev3 = (RPEvent)RPConst.faultEvents[7].Clone();
            ev3.subValue = 2;
            RPEvent ev4 = (RPEvent)RPConst.faultEvents[7].Clone();
            ev4.subValue = 3;
            List<RPEvent> rpEvents = new List<RPEvent>()
                {ev1,ev2,ev3,ev4 };
            StackLayout sta = new StackLayout()
            {
                Orientation = StackOrientation.Vertical
            };

            for (int i = 0; i < 4; i++)
            {
                Label l = new Label()
                {
                    Text = rpEvents[i].getShort,

                    TextColor = Color.FromHex("#007aff"),
                    FontSize = 14
                };
                l.Margin = 5;
                l.HorizontalTextAlignment = TextAlignment.Center;
                l.VerticalTextAlignment = TextAlignment.Center;
                l.WidthRequest = 30;
                l.HeightRequest = 30;
                l.BindingContext = rpEvents[i];
                l.GestureRecognizers.Add(tapGestureRecognizer);
                sta.Children.Add(l);
            }

            sta.BackgroundColor = Color.White;
            return sta;
        }

        /// <summary>
        /// Lays out the fault events, sorted by applicationOrder, across three coloured vertical
        /// groups of four positions each. The index i counts positions in the sorted list, not in
        /// RPConst.faultEvents, so applicationOrder decides which events are skipped and where each
        /// one lands.
        /// </summary>
        private StackLayout addNormalFaultLayout()
        {
            StackLayout content = new StackLayout();
            List<StackLayout> lists = new List<StackLayout>
            {
                new StackLayout()
                {
                    Orientation = StackOrientation.Vertical,
                    BackgroundColor=Color.FromHex("#d5e7ff")
                },
                new StackLayout()
                {
                    Orientation=StackOrientation.Vertical,
                    BackgroundColor=Color.White
                },
                new StackLayout() {
                    Orientation=StackOrientation.Vertical,
                    BackgroundColor = Color.FromHex("#e6e6e6")
                },
            };
            int y = 0;
            int row = 0;
            int col = 4;
            // OrderBy is stable, so events with equal applicationOrder keep their RPConst order.
            // The sorted list holds the shared entries, not clones, and those are what the labels
            // bind to.
            List<RPEvent> sortedList = RPConst.faultEvents.OrderBy(a => a.applicationOrder).ToList();
            for (int i = 0; i < sortedList.Count; i++)
            {
                // Positions 10 to 13 of the sorted list get no label.
                if (i == 10 || i == 11 || i == 12 || i == 13) continue;
                // The extra F label, bound to RPConst.otherEvents[1], goes into the third group
                // just before the event at position 9. That group then reads: position 8, F,
                // position 9. With fewer than ten events the F label is never added.
                if (i == 9)
                {
                    Label fl = new Label()
                    {
                        Text = "F",
                        TextColor = Color.FromHex("#007aff"),
                        FontSize = 14
                    };
                    fl.Margin = 5;
                    fl.HorizontalTextAlignment = TextAlignment.Center;
                    fl.VerticalTextAlignment = TextAlignment.Center;
                    fl.WidthRequest = 30;
                    fl.HeightRequest = 30;
                    fl.BindingContext = RPConst.otherEvents[1];
                    fl.GestureRecognizers.Add(tapGestureRecognizer);
                    lists[2].Children.Add(fl);
                }
                // The group index is i / 4 rounded down: positions 0-3 go to group 0, 4-7 to group
                // 1, and 8-9 to group 2. Position 14 or higher would give index 3, past the three
                // groups, so the sorted list must hold at most 14 events.
                row = (int)Math.Floor((double)i / col);
                Label l = new Label()
                {
                    Text = sortedList[i].getShort,

                    TextColor = Color.FromHex("#007aff"),
                    FontSize = 14
                };
                l.Margin = 5;
                l.HorizontalTextAlignment = TextAlignment.Center;
                l.VerticalTextAlignment = TextAlignment.Center;
                l.WidthRequest = 30;
                l.HeightRequest = 30;
                l.BindingContext = sortedList[i];
                l.GestureRecognizers.Add(tapGestureRecognizer);
                lists[row].Children.Add(l);


            }



            // The outer StackLayout keeps its default vertical orientation, so the three groups
            // stack top to bottom in order 0, 1, 2.
            content.Children.Add(lists[0]);
            content.Children.Add(lists[1]);
            content.Children.Add(lists[2]);
            return content;
        }

        /// <summary>
        /// Runs when the popup goes away. A subscriber receives null here rather than an event.
        /// Clearing cpopup makes the tap handler skip its close step for any later tap.
        /// </summary>
        private void Cpopup_Disappearing(object sender, EventArgs e)
        {
            resp?.Invoke(null, e);
            cpopup = null;
        }

        /// <summary>
        /// Runs for every label tap through the shared recognizer. It ignores taps from anything
        /// but a label, and from a label without a BindingContext.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (!(sender is Label l))
            {
                return;
            }
            if (l.BindingContext == null)
            {
                return;
            }
            senderLabel = l;
            // The as-cast yields null when the context is not an RPEvent, which a subscriber
            // cannot tell apart from the disappearing notification.
            resp?.Invoke((l.BindingContext as RPEvent), e);
            // Closes only when the shown layout set secondPopup. The null check covers a tap that
            // arrives after cpopup was already cleared; otherwise the popup is hidden, disposed
            // and released.
            if (cpopup != null && secondPopup)
            {
                cpopup.IsVisible = false;
                cpopup.Dispose();
                cpopup = null;

            }


        }
    }
}
