    /*
     * A popup form for entering a game: two team pickers, an ID field and date and time pickers.
     * Its getters read the controls live, and Save raises SaveClicked so a subscriber can collect
     * them before every popup is closed.
     */
    using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;

namespace ZenneBex.Modals
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddGame : Grid
    {
        /// <summary>
        /// The `as string` cast gives null when nothing is selected.
        /// </summary>
        public string HomeTeam
        {
            get { return homeTeam.SelectedItem as string; }
        }
        public string AwayTeam
        {
            get { return awayTeam.SelectedItem as string; }
        }
        public string ID
        {
            get { return id_text.Text; }
        }

        public DateTime Date { get { return date_text.Date; } }
        public TimeSpan Time { get { return time_text.Time; } }
        public event EventHandler SaveClicked;
        public AddGame()
        {
            InitializeComponent();
            // The XAML bindings resolve against App.cleague.
            BindingContext = App.cleague;
        }

        private void Handle_Cancel(object sender, EventArgs e)
        {
            Xamarin.Forms.Application.Current.MainPage.Navigation.PopAllPopupAsync(); // közvetlenül bezárás ellenében animacio

            return;
        }

        private void Handle_Add(object sender, EventArgs e)
        {
            // Subscribers run before the pop, so the controls still hold the entered values.
            this.SaveClicked.Invoke(this, e);
            // The pop is not awaited, so the handler returns before the popup has closed.
            Xamarin.Forms.Application.Current.MainPage.Navigation.PopAllPopupAsync(); // közvetlenül bezárás ellenében animacio

            return;
        }
        
    }
}
