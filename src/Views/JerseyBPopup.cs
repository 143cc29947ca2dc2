/*
 * Shows a bubble popup beside a player's element that lists the jersey numbers nobody on that
 * player's side currently wears, and reports the chosen number through resp. The side comes from
 * the target's BindingContext, and the in-game players for that side are read from App.cGame.
 * Selecting an item raises resp with the number as a string and closes the popup. If the popup
 * disappears, resp is raised with an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Forms9Patch;
using ZenneBex.Classes;
using Xamarin.Forms;

namespace ZenneBex.Views
{
    public class JerseyBPopup
    {
        public BubblePopup cpopup;
        public TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
        public delegate void Response(string ret, EventArgs e);
        public event Response resp;

        public void show(VisualElement target)
        {
            cpopup = new BubblePopup(target);

            cpopup.Disappearing += Cpopup_Disappearing;
            cpopup.Padding = new Thickness(10, 10);
            cpopup.PreferredPointerDirection = PointerDirection.Left;
            cpopup.PointerCornerRadius = 10.0f;

            var stack = new ListView();
            stack.WidthRequest = 60;
            stack.HeightRequest = 250;
            stack.HorizontalOptions = LayoutOptions.Center;

            List<RPPlayer> cplayers = new List<RPPlayer>();

            // When BindingContext is not an RPPlayer, cplayers stays empty and every number is
            // offered.
            if (target.BindingContext is RPPlayer playerinfo && playerinfo.isHome)
            {
                cplayers = App.cGame.homePlayersInGame.ToList();
            }
            else if (target.BindingContext is RPPlayer playerinfo2 && !playerinfo2.isHome)
            {
                cplayers = App.cGame.awayPlayersInGame.ToList();
            }
            List<string> names = new List<string>();

            // There are 101 candidates: i = -1 stands for "00", followed by 0 to 99. Matching uses
            // string equality, so if the home players wear "00" and "7", the list is 0 to 6 and
            // then 8 to 99.
            for (int i = -1; i <= 99; i++)
            {
                string jerseyNumber = i == -1 ? "00" : i.ToString();
                int c = cplayers.FindIndex(a => a.jersey.Equals(jerseyNumber));
                if (c == -1)
                {
                    if (i == -1)
                    {
                        names.Add("00");
                    }
                    else
                    {
                        names.Add(i.ToString());
                    }

                }

            }

            stack.ItemsSource = names;
            stack.ItemSelected += Stack_ItemSelected;

            cpopup.Content = stack;
            cpopup.IsAnimationEnabled = false;
            cpopup.IsVisible = true;
        }

        private void Cpopup_Disappearing(object sender, EventArgs e)
        {
            resp?.Invoke("", e);
            cpopup = null;
        }

        void Stack_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The selected string is passed on unchanged, for example "00" or "23"; the popup is
            // then hidden, disposed and released.
            resp?.Invoke(e.SelectedItem.ToString(), e);

            cpopup.IsVisible = false;
            cpopup.Dispose();
            cpopup = null;


        }
    }
}
