/*
 * Code-behind for a Xamarin.Forms grid that edits a game's area and its officials through
 * auto-suggest boxes. The game constructor makes a working copy of the caller's game through a
 * JSON round trip, and all edits go to `game` while `orig_game` stays as passed in. Text-changed
 * handlers fill suggestion lists from the league's area and referee names, and suggestion-chosen
 * handlers turn a chosen name into an id on the copy and set `changed`. Handle_Clicked copies the
 * area and staff fields back to `orig_game` only when `gameDetailsValid` is true, then sends
 * "closeGameDetails" through MessagingCenter; Close sends the same message without copying
 * anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenneBex.Classes;
using Newtonsoft.Json;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenneBex.Modals
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class GameDetails : Grid
	{

		/// <summary>
		/// Working copy bound to the view; only the game constructor sets it, so the parameterless
		/// constructor leaves it null.
		/// </summary>
		public RPGame game { get; set; }
		/// <summary>
		/// Caller's instance; it changes only in the valid branch of Handle_Clicked.
		/// </summary>
		public RPGame orig_game { get; set; }
		/// <summary>
		/// Referee names captured at construction by ToList, so later additions to the league's
		/// referees do not show up in suggestions until a new GameDetails is built.
		/// </summary>
		public List<String> refs;

		/// <summary>
		/// Reads validity from the working copy, not from orig_game, so it reflects unsaved edits.
		/// </summary>
		public bool isValid
		{
			get { return game.gameDetailsValid; }
		}

		/// <summary>
		/// Case-insensitive prefix filter followed by a sort; for text "jo" and values {"John",
		/// "anna", "Joe"} it returns {"Joe", "John"}.
		/// </summary>
		public Func<string, ICollection<string>, ICollection<string>> SortingAlgorithm { get; } = (text, values) =>
			values.Where(x => x.ToLower().StartsWith(text.ToLower())).OrderBy(x => x).ToList();
		/// <summary>
		/// Builds the view and the referee list but sets neither game nor BindingContext.
		/// </summary>
		public GameDetails ()
		{
			refs = (from a in App.cleague.referees
					select a.ref_name).ToList();

			InitializeComponent();
		}

		public GameDetails(RPGame _game)
        {

			// The names are loaded before InitializeComponent, so refs is already filled when any
			// box can raise events.
			refs = (from a in App.cleague.referees
					select a.ref_name).ToList();

			InitializeComponent();
			this.orig_game = _game;
			// The serialize and deserialize round trip yields a separate RPGame, so typing in the
			// boxes never touches the caller's object; only members that Json.NET writes and can
			// set again carry over.
			string jsonstr = JsonConvert.SerializeObject(_game);
            
            this.game = JsonConvert.DeserializeObject<RPGame>(jsonstr);

			// Bindings in the XAML resolve against this object, so they reach the copy through the
			// game property.
			BindingContext = this;

            // Each box starts with no suggestion list and with its text prefilled from the copy's
            // display string; because this Text set is not user input, the TextChanged handlers
            // only clear suggestions and write no ids.
            area_cb.ItemsSource = null;
			area_cb.Text = game.area_string;

			pReferee_cb.ItemsSource = null;
			pReferee_cb.Text = game.ref1_s;

			sReferee_cb.ItemsSource = null;
			sReferee_cb.Text = game.ref2_s;

			tReferee_cb.ItemsSource = null;
			tReferee_cb.Text = game.ref3_s;

			Scorekeeper_cb.ItemsSource = null;
			Scorekeeper_cb.Text = game.scorekeeper_s;

			ScorekeeperAssistant_cb.ItemsSource = null;
			ScorekeeperAssistant_cb.Text = game.scorekeeperAssistant_s;

			Timekeeper_cb.ItemsSource = null;
			Timekeeper_cb.Text = game.timekeeper_s;

			Timekeeper24_cb.ItemsSource = null;
			Timekeeper24_cb.Text = game.timekeeper24_s;
			
			Conductor_cb.ItemsSource = null;
			Conductor_cb.Text = game.conductor_s;

			VideoReferee_cb.ItemsSource = null;
			VideoReferee_cb.Text = game.vidref_s;

			Statistician1_cb.ItemsSource = null;
			Statistician1_cb.Text = game.stat1_s;

			Statistician2_cb.ItemsSource = null;
			Statistician2_cb.Text = game.stat2_s;



		}

		/// <summary>
		/// Empty handler, so the appearing event changes nothing.
		/// </summary>
		async void ViewAppearing(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// On user input, suggests area names that start with the typed text in any case, so typing
		/// "ce" offers "Central" but not "Ice Rink". This handler never writes area_id; only
		/// choosing a suggestion does.
		/// </summary>
		void Area_TextChanged(object sender, dotMorten.Xamarin.Forms.AutoSuggestBoxTextChangedEventArgs e)
		{
			var clickedBox = sender as dotMorten.Xamarin.Forms.AutoSuggestBox;
			if (e.Reason == dotMorten.Xamarin.Forms.AutoSuggestionBoxTextChangeReason.UserInput)
			{
				// User is typing, let's get some suggestions
				var txt = clickedBox.Text.ToLower();
				// Empty or whitespace-only text clears the list instead of matching every name.
				if (String.IsNullOrWhiteSpace(txt))
				{
					clickedBox.ItemsSource = null;
				}
				else
				{
					clickedBox.ItemsSource = (from a in App.cleague.areas
											  where a.arename.ToLower().StartsWith(txt)
											  select a.arename).ToList();
				}
			}
			else
			{
				// Any non-typing reason, such as choosing a suggestion, clears the list.
				clickedBox.ItemsSource = null;
			}
		}

        /// <summary>
        /// Maps the chosen name to an area by exact case-insensitive comparison, and the first
        /// match wins when names repeat. When nothing matches, area_id goes back to 0, and changed
        /// is set only if area_id was not already 0, so repeated misses do not mark the game as
        /// edited.
        /// </summary>
        public void  Area_SelectedIndexChanged(object sender, dotMorten.Xamarin.Forms.AutoSuggestBoxSuggestionChosenEventArgs e) 
		{
			var clickedBox = sender as dotMorten.Xamarin.Forms.AutoSuggestBox;
			if (clickedBox == null)
            {
				return;

            }
			var txt = Convert.ToString(e.SelectedItem)?.ToLower();
			RPArea pall = (from a in App.cleague.areas
						   where a.arename.ToLower() == txt
						   select a).FirstOrDefault();
			if (pall != null)
			{
				game.area_id = pall.areid;
				game.changed = true;
				// Removes the ref_Unfocused subscription that ref_Focused added; removing a
				// handler that is not attached has no effect.
				clickedBox.Unfocused -= ref_Unfocused;
            }
            else
            {
				if (game.area_id != 0)
				{
					game.area_id = 0;
					game.changed = true;
				}
            }
		}



		/// <summary>
		/// One handler serves every staff box and picks the target field by AutomationId, so each
		/// box's AutomationId must match a case label. A box with any other id still gets
		/// suggestions but writes no field.
		/// </summary>
		void ref_TextChanged(object sender, dotMorten.Xamarin.Forms.AutoSuggestBoxTextChangedEventArgs e)
		{

			var clickedBox = sender as dotMorten.Xamarin.Forms.AutoSuggestBox;

			if (e.Reason == dotMorten.Xamarin.Forms.AutoSuggestionBoxTextChangeReason.UserInput)
			{
				// User is typing, let's get some suggestions
				var txt = clickedBox.Text.ToLower();
				if (String.IsNullOrWhiteSpace(txt))
				{
					clickedBox.ItemsSource = null;

				}
				else
				{
					// Suggestions come from the refs list, not from a new query of the league.
					clickedBox.ItemsSource = (from a in refs
											  where a.ToLower().StartsWith(txt)
											  select a).ToList();
				}
				// While the user types, the raw text with its original casing is stored in the id
				// field on each keystroke, with changed set as well. Choosing a suggestion later
				// replaces that text with the referee's id, and empty text stores an empty string.
				switch (clickedBox.AutomationId)
				{
					case "pReferee_cb":
						game.refid1 = clickedBox.Text;
						game.changed = true;
						break;
					case "sReferee_cb":
						game.refid2 = clickedBox.Text;
						game.changed = true;
						break;
					case "tReferee_cb":
						game.refid3 = clickedBox.Text;
						game.changed = true;
						break;
					case "Scorekeeper_cb":
						game.scorekeeperid = clickedBox.Text;
						game.changed = true;
						break;
					case "ScorekeeperAssistant_cb":
						game.scorekeeperAssistantid = clickedBox.Text;
						game.changed = true;
						break;
					case "Timekeeper_cb":
						game.timekeeperid = clickedBox.Text;
						game.changed = true;
						break;
					case "Timekeeper24_cb":
						game.timekeeper24id = clickedBox.Text;
						game.changed = true;
						break;
					case "Conductor_cb":
						game.conductorid = clickedBox.Text;
						game.changed = true;
						break;
					case "VideoReferee_cb":
						game.vidrefid = clickedBox.Text;
						game.changed = true;
						break;
					case "Statistician1_cb":
						game.statid1 = clickedBox.Text;
						game.changed = true;
						break;
					case "Statistician2_cb":
						game.statid2 = clickedBox.Text;
						game.changed = true;
						break;

				}
			}
			else
			{
				clickedBox.ItemsSource = null;
			}
		}

		/// <summary>
		/// Does nothing beyond the cast. Each focus adds one more subscription, and each successful
		/// suggestion choice removes one.
		/// </summary>
		void ref_Unfocused(object sender, object e)
		{
			var clickedBox = sender as dotMorten.Xamarin.Forms.AutoSuggestBox;
		}

		void ref_Focused(object sender, object e)
		{
			var clickedBox = sender as dotMorten.Xamarin.Forms.AutoSuggestBox;
			clickedBox.Unfocused += ref_Unfocused;
		}


		/// <summary>
		/// Same pattern as the area handler but over referees: the chosen name is matched to
		/// ref_name ignoring case and refereeid is written to refid1. On a miss the field is
		/// cleared to "" and changed is set only if the field held something, so a miss while
		/// refid1 is already "" leaves changed as it was. The handlers below repeat this and differ
		/// only in the field they write.
		/// </summary>
		public void pReferee_SelectedIndexChanged(object sender, dotMorten.Xamarin.Forms.AutoSuggestBoxSuggestionChosenEventArgs e)
        {
			var clickedBox = sender as dotMorten.Xamarin.Forms.AutoSuggestBox;
			if (clickedBox == null)
			{
				return;

			}
			var txt = Convert.ToString(e.SelectedItem)?.ToLower();
			RPReferee pall = (from a in App.cleague.referees
						   where a.ref_name.ToLower() == txt
						   select a).FirstOrDefault();
			if (pall != null)
			{
				game.refid1 = pall.refereeid;
				game.changed = true;
				clickedBox.Unfocused -= ref_Unfocused;
			}
			else
			{
				if (game.refid1 != "")
				{
					game.refid1 = "";
					game.changed = true;
				}
			}
		}
		/// <summary>
		/// Writes refid2; when names repeat, the first referee in the league list wins.
		/// </summary>
		public void sReferee_SelectedIndexChanged(object sender, dotMorten.Xamarin.Forms.AutoSuggestBoxSuggestionChosenEventArgs e)
		{
			var clickedBox = sender as dotMorten.Xamarin.Forms.AutoSuggestBox;
			if (clickedBox == null)
			{
				return;

			}
			var txt = Convert.ToString(e.SelectedItem)?.ToLower();
			RPReferee pall = (from a in App.cleague.referees
							  where a.ref_name.ToLower() == txt
							  select a).FirstOrDefault();
			if (pall != null)
			{
				game.refid2 = pall.refereeid;
				game.changed = true;
				clickedBox.Unfocused -= ref_Unfocused;
			}
			else
			{
				if (game.refid2 != "")
				{
					game.refid2 = "";
					game.changed = true;
				}
			}
		}
		/// <summary>
		/// Writes refid3 by the same match-or-clear rule.
		/// </summary>
		public void tReferee_SelectedIndexChanged(object sender, dotMorten.Xamarin.Forms.AutoSuggestBoxSuggestionChosenEventArgs e)
		{
			var clickedBox = sender as dotMorten.Xamarin.Forms.AutoSuggestBox;
			if (clickedBox == null)
			{
				return;

			}
			var txt = Convert.ToString(e.SelectedItem)?.ToLower();
			RPReferee pall = (from a in App.cleague.referees
							  where a.ref_name.ToLower() == txt
							  select a).FirstOrDefault();
			if (pall != null)
			{
				game.refid3 = pall.refereeid;
				game.changed = true;
				clickedBox.Unfocused -= ref_Unfocused;
			}
			else
			{
				if (game.refid3 != "")
				{
					game.refid3 = "";
					game.changed = true;
				}
			}
		}
		/// <summary>
		/// Writes scorekeeperid; candidates come from the league's referees like the other roles.
		/// </summary>
		public void Scorekeeper_SelectedIndexChanged(object sender, dotMorten.Xamarin.Forms.AutoSuggestBoxSuggestionChosenEventArgs e)
		{
			var clickedBox = sender as dotMorten.Xamarin.Forms.AutoSuggestBox;
			if (clickedBox == null)
			{
				return;

			}
			var txt = Convert.ToString(e.SelectedItem)?.ToLower();
			RPReferee pall = (from a in App.cleague.referees
							  where a.ref_name.ToLower() == txt
							  select a).FirstOrDefault();
			if (pall != null)
			{
				game.scorekeeperid = pall.refereeid;
				game.changed = true;
				clickedBox.Unfocused -= ref_Unfocused;
			}
			else
			{
				if (game.scorekeeperid != "")
				{
					game.scorekeeperid = "";
					game.changed = true;
				}
			}
		}
		/// <summary>
		/// Writes scorekeeperAssistantid by the same rule.
		/// </summary>
		public void ScorekeeperAssistant_SelectedIndexChanged(object sender, dotMorten.Xamarin.Forms.AutoSuggestBoxSuggestionChosenEventArgs e)
		{
			var clickedBox = sender as dotMorten.Xamarin.Forms.AutoSuggestBox;
			if (clickedBox == null)
			{
				return;

			}
			var txt = Convert.ToString(e.SelectedItem)?.ToLower();
			RPReferee pall = (from a in App.cleague.referees
							  where a.ref_name.ToLower() == txt
							  select a).FirstOrDefault();
			if (pall != null)
			{
				game.scorekeeperAssistantid = pall.refereeid;
				game.changed = true;
				clickedBox.Unfocused -= ref_Unfocused;
			}
			else
			{
				if (game.scorekeeperAssistantid != "")
				{
					game.scorekeeperAssistantid = "";
					game.changed = true;
				}
			}
		}
		/// <summary>
		/// Writes timekeeperid by the same rule.
		/// </summary>
		public void Timekeeper_SelectedIndexChanged(object sender, dotMorten.Xamarin.Forms.AutoSuggestBoxSuggestionChosenEventArgs e)
		{
			var clickedBox = sender as dotMorten.Xamarin.Forms.AutoSuggestBox;
			if (clickedBox == null)
			{
				return;

			}
			var txt = Convert.ToString(e.SelectedItem)?.ToLower();
			RPReferee pall = (from a in App.cleague.referees
							  where a.ref_name.ToLower() == txt
							  select a).FirstOrDefault();
			if (pall != null)
			{
				game.timekeeperid = pall.refereeid;
				game.changed = true;
				clickedBox.Unfocused -= ref_Unfocused;
			}
			else
			{
				if (game.timekeeperid != "")
				{
					game.timekeeperid = "";
					game.changed = true;
				}
			}
		}
		/// <summary>
		/// Writes timekeeper24id by the same rule.
		/// </summary>
		public void Timekeeper24_SelectedIndexChanged(object sender, dotMorten.Xamarin.Forms.AutoSuggestBoxSuggestionChosenEventArgs e)
		{
			var clickedBox = sender as dotMorten.Xamarin.Forms.AutoSuggestBox;
			if (clickedBox == null)
			{
				return;

			}
			var txt = Convert.ToString(e.SelectedItem)?.ToLower();
			RPReferee pall = (from a in App.cleague.referees
							  where a.ref_name.ToLower() == txt
							  select a).FirstOrDefault();
			if (pall != null)
			{
				game.timekeeper24id = pall.refereeid;
				game.changed = true;
				clickedBox.Unfocused -= ref_Unfocused;
			}
			else
			{
				if (game.timekeeper24id != "")
				{
					game.timekeeper24id = "";
					game.changed = true;
				}
			}
		}
		/// <summary>
		/// Writes conductorid by the same rule.
		/// </summary>
		public void Conductor_SelectedIndexChanged(object sender, dotMorten.Xamarin.Forms.AutoSuggestBoxSuggestionChosenEventArgs e)
		{
			var clickedBox = sender as dotMorten.Xamarin.Forms.AutoSuggestBox;
			if (clickedBox == null)
			{
				return;

			}
			var txt = Convert.ToString(e.SelectedItem)?.ToLower();
			RPReferee pall = (from a in App.cleague.referees
							  where a.ref_name.ToLower() == txt
							  select a).FirstOrDefault();
			if (pall != null)
			{
				game.conductorid = pall.refereeid;
				game.changed = true;
				clickedBox.Unfocused -= ref_Unfocused;
			}
			else
			{
				if (game.conductorid != "")
				{
					game.conductorid = "";
					game.changed = true;
				}
			}
		}
		/// <summary>
		/// Writes vidrefid by the same rule.
		/// </summary>
		public void VideoReferee_SelectedIndexChanged(object sender, dotMorten.Xamarin.Forms.AutoSuggestBoxSuggestionChosenEventArgs e)
		{
			var clickedBox = sender as dotMorten.Xamarin.Forms.AutoSuggestBox;
			if (clickedBox == null)
			{
				return;

			}
			var txt = Convert.ToString(e.SelectedItem)?.ToLower();
			RPReferee pall = (from a in App.cleague.referees
							  where a.ref_name.ToLower() == txt
							  select a).FirstOrDefault();
			if (pall != null)
			{
				game.vidrefid = pall.refereeid;
				game.changed = true;
				clickedBox.Unfocused -= ref_Unfocused;
			}
			else
			{
				if (game.vidrefid != "")
				{
					game.vidrefid = "";
					game.changed = true;
				}
			}
		}
		/// <summary>
		/// Writes statid1 by the same rule.
		/// </summary>
		public void Statistician1_SelectedIndexChanged(object sender, dotMorten.Xamarin.Forms.AutoSuggestBoxSuggestionChosenEventArgs e)
		{
			var clickedBox = sender as dotMorten.Xamarin.Forms.AutoSuggestBox;
			if (clickedBox == null)
			{
				return;

			}
			var txt = Convert.ToString(e.SelectedItem)?.ToLower();
			RPReferee pall = (from a in App.cleague.referees
							  where a.ref_name.ToLower() == txt
							  select a).FirstOrDefault();
			if (pall != null)
			{
				game.statid1 = pall.refereeid;
				game.changed = true;
				clickedBox.Unfocused -= ref_Unfocused;
			}
			else
			{
				if (game.statid1 != "")
				{
					game.statid1 = "";
					game.changed = true;
				}
			}
		}
		/// <summary>
		/// Writes statid2 by the same rule.
		/// </summary>
		public void Statistician2_SelectedIndexChanged(object sender, dotMorten.Xamarin.Forms.AutoSuggestBoxSuggestionChosenEventArgs e)
		{
			var clickedBox = sender as dotMorten.Xamarin.Forms.AutoSuggestBox;
			if (clickedBox == null)
			{
				return;

			}
			var txt = Convert.ToString(e.SelectedItem)?.ToLower();
			RPReferee pall = (from a in App.cleague.referees
							  where a.ref_name.ToLower() == txt
							  select a).FirstOrDefault();
			if (pall != null)
			{
				game.statid2 = pall.refereeid;
				game.changed = true;
				clickedBox.Unfocused -= ref_Unfocused;
			}
			else
			{
				if (game.statid2 != "")
				{
					game.statid2 = "";
					game.changed = true;
				}
			}
		}

		/// <summary>
		/// Raises a validity change on the copy and sends the close message without copying back,
		/// so unsaved edits stay only in the copy.
		/// </summary>
		void Close(System.Object sender, System.EventArgs e)
		{
			game.OnPropertyChanged("gameDetailsValid");
			MessagingCenter.Send<object>(this, "closeGameDetails");
		}

		/// <summary>
		/// Saves the edits only when the copy is valid; otherwise it shows an alert and keeps the
		/// view open.
		/// </summary>
		async void Handle_Clicked(System.Object sender, System.EventArgs e)
		{

		
			// Raising the change notification first lets bound elements re-read validity before it
			// is checked.
			game.OnPropertyChanged("gameDetailsValid");

			if (!game.gameDetailsValid)
			{
                // Title and message come from application resources by key; the alert needs both
                // keys to be present.
                App.AppResources.TryGetValue("GameDescriptionAllert",out object desc);
				App.AppResources.TryGetValue("Attention",out object atention);
				await Application.Current.MainPage.DisplayAlert(atention.ToString(), desc.ToString(), "Ok");

			}
			else
			{

				// changed is reset on the copy and is not copied to orig_game.
				game.changed = false;
				// Only area_id and the staff name and id fields are copied back; every other
				// member of orig_game keeps its old value.
				orig_game.area_id = game.area_id;
				orig_game.refid1 = game.refid1;
				orig_game.refid2 = game.refid2;
				orig_game.refid3 = game.refid3;
				orig_game.scorekeeper = game.scorekeeper;
				orig_game.scorekeeperid = game.scorekeeperid;
				orig_game.scorekeeperAssistant = game.scorekeeperAssistant;
				orig_game.scorekeeperAssistantid = game.scorekeeperAssistantid;
				orig_game.timekeeper = game.timekeeper;
				orig_game.timekeeperid = game.timekeeperid;
				orig_game.timekeeper24 = game.timekeeper24;
				orig_game.timekeeper24id = game.timekeeper24id;
				orig_game.conductor = game.conductor;
				orig_game.conductorid = game.conductorid;
				orig_game.vidref = game.vidref;
				orig_game.vidrefid = game.vidrefid;
				orig_game.stat1 = game.stat1;
				orig_game.statid1 = game.statid1;
				orig_game.stat2 = game.stat2;
				orig_game.statid2 = game.statid2;
				// Notifies orig_game's listeners, since its staff fields have just changed.
				orig_game.OnPropertyChanged("gameDetailsValid");

				// Same message as Close, sent with this grid as the sender.
				MessagingCenter.Send<object>(this, "closeGameDetails");

			}
		}
			


    }
}
