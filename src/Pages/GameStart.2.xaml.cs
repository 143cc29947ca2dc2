/*
 * Fills the players area of the game start page. When a league is set, it places a home Players
 * view and an away Players view side by side and listens for messages that close the page.
 */
using System;
using ZenneBex.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;

namespace ZenneBex.Pages
{
    public partial class GameStart : ContentPage
    {
        /// <summary>
        /// Both close handlers ignore the message sender and run the back-button logic, so closing
        /// from a message behaves like pressing back.
        /// </summary>
        private void CloseSelector(object se)
        {
            OnBackButtonPressed();
        }
        private void CloseGameDetails(object se)
        {
            OnBackButtonPressed();
        }
        public async void DesignPlayers()
        {
            if (App.cleague != null)
            {
                MessagingCenter.Subscribe<object>(this, "closeSelector", CloseSelector);
                MessagingCenter.Subscribe<object>(this, "closeGameDetails", CloseGameDetails);

                homePlayersElement = new Players(game, true);
                Grid.SetColumn(homePlayersElement, 0);

                awayPlayersElement = new Players(game, false);
                Grid.SetColumn(awayPlayersElement, 1);

                playersStack.Children.Add(homePlayersElement);
                playersStack.Children.Add(awayPlayersElement);
            }
        }
    }
}
