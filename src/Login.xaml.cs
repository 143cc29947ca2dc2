/*
 * Login page code-behind: the button handler sends the typed username and password to a login
 * service, then on success replaces this page with the game list.
 */
using ZenneBex.Pages;
using ZenneBex.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenneBex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Login : ContentPage
    {
        LoginService loginService = new LoginService();

        public Login()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        private async void OnLoginButtonClicked(object sender, EventArgs e)
        {
            IsBusy = true;
            bool success = await loginService.loginWithPassword(usernameEntry.Text, passwordEntry.Text, false);
            IsBusy = false;
            if (success)
            {
                // Inserting the game list beneath this page and then popping it removes the login
                // page from the stack, so Back cannot return to it.
                Navigation.InsertPageBefore(new GameListPage(), this);
                await Navigation.PopAsync();
            }
            else
            {
                messageLabel.Text = "Belépési hiba";
                // On failure the password is cleared but the username is kept.
                passwordEntry.Text = string.Empty;
            }
        }
    }
}
