/*
 * A page lists the app's leagues, and a menu-item selection fetches games for the chosen league
 * through the game service.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Forms9Patch;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Shapes;
using Plugin.DeviceOrientation;
using ZenneBex.Helpers;

namespace ZenneBex.Modals
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DownloadLeague : Xamarin.Forms.ContentPage
    {
        public DownloadLeague()
        {
            InitializeComponent();
        }

        async void ViewAppearing(object sender, EventArgs e)
        {
            // Rebinds on each call, so the list reflects App.leagues as it stands then.
            leagueList.ItemsSource = App.leagues;
        }

        

        async void OnSelect(object sender, EventArgs e)
        {
            Xamarin.Forms.MenuItem mi = ((Xamarin.Forms.MenuItem)sender);
            Classes.RPLeague rpl = (Classes.RPLeague)mi.CommandParameter;
            // A null CommandParameter falls back to the first league; First throws if App.leagues
            // is empty.
            bool gd = await Services.GameService.getGames(rpl ?? App.leagues.First(), false);
        }
    }
}
