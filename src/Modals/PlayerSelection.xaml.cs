/*
 * Shows a popup grid listing either the home or the away players of a game, titled from an app
 * resource chosen by the same flag. Tapping a player stores it in selectedPlayer and closes every
 * open popup, while the close handlers dismiss without changing it.
 */
using System;
using System.Collections.Generic;

using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZenneBex.Classes;
namespace ZenneBex.Modals {
	[global::Xamarin.Forms.Xaml.XamlCompilationAttribute (global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class PlayerSelection : global::Xamarin.Forms.Grid {
		RPGame game;
		public System.Collections.Generic.List<RPPlayer> players;
		public RPPlayer selectedPlayer;
		bool isHome = true;
		/// <summary>
		/// Leaves game and players null and the list without items.
		/// </summary>
		public PlayerSelection ()
		{
			InitializeComponent ();
		}

		public PlayerSelection (RPGame _game, bool _isHome = true)
		{
			game = _game;
			isHome = _isHome;
			players = isHome ? game.homePlayersInGame : game.awayPlayersInGame;
			InitializeComponent ();
			// Must follow InitializeComponent, which creates playrList.
			playrList.ItemsSource = players;
		}

		async void ViewAppearing (object sender, System.EventArgs e)
		{
			if (isHome) {
				object obj;
				App.AppResources.TryGetValue ("HomePlayers", out obj);
				modalTitle.Text = obj.ToString ();
			} else {
				object obj;
				App.AppResources.TryGetValue ("AwayPlayers", out obj);
				modalTitle.Text = obj.ToString ();
			}
		}
		void Handle_ItemSelected (object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
		{
			// The as cast leaves selectedPlayer null if the selected item is not an RPPlayer.
			selectedPlayer = playrList.SelectedItem as RPPlayer;
			Application.Current.MainPage.Navigation.PopAllPopupAsync ();
		}

		void Close (object sender, System.EventArgs e)
		{
			Application.Current.MainPage.Navigation.PopAllPopupAsync ();

		}

		void Handle_Clicked (object sender, System.EventArgs e)
		{
			Application.Current.MainPage.Navigation.PopAllPopupAsync ();
		}
	}
}
