/*
 * Builds the game-editing page's whole layout in code, stacking five rows in InitializeComponent:
 * status bar, score header, game info, event area and player area, each made by its own Create
 * method. Those methods store in fields the controls that the rest of the partial class updates,
 * such as the status message, live checkbox, badge rows, period labels and controllers. Most
 * visible values come from bindings by property name against the page's BindingContext, and fixed
 * captions come from dynamic resources. Taps are wired through AddTap to handlers of the class.
 * These fields stay null until InitializeComponent has run.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using System.Net.Http;
using ZenneBex.Views;
using ZenneBex.Elements;
using IntelliAbb.Xamarin.Controls;
using System.Resources;
using ZenneBex.Helpers;
namespace ZenneBex.Pages
{
	public partial class GameEdit : ContentPage
	{
        /// <summary>
        /// Shared by the status bar and the header, so the two top rows read as one grey band.
        /// </summary>
        private static readonly Color HeaderBackground = Color.FromRgb(238, 238, 238);
        /// <summary>
        /// Used for tappable text (Sheet, Exit, the period and minute arrows, Start, CloseGame), so
        /// it marks which labels act as links.
        /// </summary>
        private static readonly Color LinkColor = Color.FromRgb(0, 122, 255);

        /// <summary>
        /// These controls are assigned during layout building and kept so other parts of the class
        /// can change their text, state or contents later.
        /// </summary>
        private Checkbox liveCB;
        private Label statusMsg, startFinish_label, currentQuarter_text, currentQuarter_short_text;
        private Circles homeTimeouts, homeFouls, awayTimeouts, awayFouls;
        /// <summary>
        /// The player row is the one root row kept in a field, so other code can reach it directly.
        /// </summary>
        private RowDefinition playersRow;
        private EventController eventController;
        private PlayerController homePlayerController, awayPlayerController;

        /// <summary>
        /// Takes the place of a XAML-generated method of the same name: it hooks Appearing and
        /// Disappearing, then builds a root grid whose rows are 30, 50, 70, star and 140 units
        /// high. The star row gives the event area whatever height remains; for example, on a
        /// 700-unit page on iOS, 700 minus 20 of top padding minus 290 of fixed rows leaves 390.
        /// The 20-unit top padding keeps content below the iOS status bar.
        /// </summary>
        private void InitializeComponent()
        {
            Appearing += ViewAppearing;
            Disappearing += ViewDisappear;

            var root = new Grid
            {
                RowSpacing = 0,
                Padding = Device.RuntimePlatform == Device.iOS ? new Thickness(0, 20, 0, 0) : new Thickness(0)
            };
            playersRow = FixedRow(140);
            root.RowDefinitions.Add(FixedRow(30));
            root.RowDefinitions.Add(FixedRow(50));
            root.RowDefinitions.Add(FixedRow(70));
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            root.RowDefinitions.Add(playersRow);

            root.Children.Add(CreateStatusBar(), 0, 0);
            root.Children.Add(CreateHeader(), 0, 1);
            root.Children.Add(CreateGameInfo(), 0, 2);
            root.Children.Add(CreateEventArea(), 0, 3);
            root.Children.Add(CreatePlayerArea(), 0, 4);

            Content = root;
        }

        /// <summary>
        /// Creates the status row with three star columns weighted 50:35:12. Out of 97 parts, that
        /// gives roughly 52%, 36% and 12% of the width to the message, send counter and live
        /// toggle.
        /// </summary>
        private Grid CreateStatusBar()
        {
            var bar = new Grid
            {
                HeightRequest = 30,
                Margin = 0,
                Padding = 0,
                BackgroundColor = HeaderBackground
            };
            bar.ColumnDefinitions.Add(StarColumn(50));
            bar.ColumnDefinitions.Add(StarColumn(35));
            bar.ColumnDefinitions.Add(StarColumn(12));

            // Starts empty; the message is filled in from elsewhere through this field.
            statusMsg = CenteredBlackLabel();
            statusMsg.Text = "";
            bar.Children.Add(statusMsg, 0, 0);

            var sendTitle = CenteredBlackLabel();
            sendTitle.Text = "Online adatküldés (elküldött/összes):";
            var sendValue = CenteredBlackLabel();
            // Resolved against the inherited BindingContext. A missing property leaves the label
            // blank instead of throwing.
            sendValue.SetBinding(Label.TextProperty, "sendStatistic");
            var sendStack = new StackLayout { Orientation = StackOrientation.Horizontal };
            sendStack.Children.Add(sendTitle);
            sendStack.Children.Add(sendValue);
            bar.Children.Add(sendStack, 1, 0);

            var liveTitle = CenteredBlackLabel();
            liveTitle.Text = "Élő";
            liveCB = new Checkbox
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            liveCB.SetValue(Checkbox.DesignProperty, IntelliAbb.Xamarin.Controls.Design.Unified);
            liveCB.SetValue(Checkbox.ShapeProperty, IntelliAbb.Xamarin.Controls.Shape.Circle);
            // TwoWay means tapping the checkbox writes back to "live", not just reflects it.
            liveCB.SetBinding(Checkbox.IsCheckedProperty, "live", BindingMode.TwoWay);
            var liveStack = new StackLayout { Orientation = StackOrientation.Horizontal };
            liveStack.Children.Add(liveTitle);
            liveStack.Children.Add(liveCB);
            bar.Children.Add(liveStack, 2, 0);

            return bar;
        }

        /// <summary>
        /// Creates the header row with five symmetric columns weighted 12:35:10:35:12: Sheet link,
        /// home name, score, away name and Exit link.
        /// </summary>
        private Grid CreateHeader()
        {
            var header = new Grid
            {
                HeightRequest = 50,
                Margin = 0,
                Padding = 0,
                BackgroundColor = HeaderBackground
            };
            header.ColumnDefinitions.Add(StarColumn(12));
            header.ColumnDefinitions.Add(StarColumn(35));
            header.ColumnDefinitions.Add(StarColumn(10));
            header.ColumnDefinitions.Add(StarColumn(35));
            header.ColumnDefinitions.Add(StarColumn(12));

            var sheetLabel = new Label
            {
                TextColor = LinkColor,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(5, 0, 0, 0)
            };
            // A dynamic resource re-reads the "Sheet" key whenever the resource dictionary entry
            // changes, so the caption follows resource updates without rebuilding the page.
            sheetLabel.SetDynamicResource(Label.TextProperty, "Sheet");
            AddTap(sheetLabel, ShowSheet);
            header.Children.Add(sheetLabel, 0, 0);

            var homeName = CenteredTextLabel(NamedSize.Medium);
            homeName.SetBinding(Label.TextProperty, "home_name");
            // The name's colour comes from homeTitleColor, and tapping the name runs
            // homePossessionClicked; the away name below mirrors this.
            homeName.SetBinding(Label.TextColorProperty, "homeTitleColor");
            AddTap(homeName, homePossessionClicked);
            header.Children.Add(homeName, 1, 0);

            var score = CenteredTextLabel(NamedSize.Large);
            score.SetBinding(Label.TextProperty, "scoreString");
            header.Children.Add(score, 2, 0);

            var awayName = CenteredTextLabel(NamedSize.Medium);
            awayName.SetBinding(Label.TextProperty, "away_name");
            awayName.SetBinding(Label.TextColorProperty, "awayTitleColor");
            AddTap(awayName, awayPossessionClicked);
            header.Children.Add(awayName, 3, 0);

            var exitLabel = new Label
            {
                Margin = new Thickness(0, 0, 10, 0),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = LinkColor,
                HorizontalOptions = LayoutOptions.End,
                VerticalTextAlignment = TextAlignment.Center
            };
            exitLabel.SetDynamicResource(Label.TextProperty, "Exit");
            AddTap(exitLabel, ExitGame);
            header.Children.Add(exitLabel, 4, 0);

            // Added last into the first cell with a five-column span, so it draws on top across
            // the full width. VerticalOptions End pins it to the bottom edge.
            var bottomLine = HorizontalLine();
            Grid.SetColumnSpan(bottomLine, 5);
            header.Children.Add(bottomLine, 0, 0);

            return header;
        }

        /// <summary>
        /// Creates the three-column info strip (home panel, period panel, away panel) over a
        /// 60-unit content row and a 1-unit row holding the divider.
        /// </summary>
        private Grid CreateGameInfo()
        {
            var info = new Grid { Margin = new Thickness(5, 0, 5, 0) };
            info.ColumnDefinitions.Add(StarColumn(33));
            info.ColumnDefinitions.Add(StarColumn(33));
            info.ColumnDefinitions.Add(StarColumn(33));
            info.RowDefinitions.Add(FixedRow(60));
            info.RowDefinitions.Add(FixedRow(1));

            // The badge controls are stored in fields before being handed to the team panel, so
            // code elsewhere can update the counts.
            homeTimeouts = CreateBadges();
            homeFouls = CreateBadges();
            info.Children.Add(CreateTeamPanel(true, homeTimeouts, homeFouls), 0, 0);

            info.Children.Add(CreatePeriodPanel(), 1, 0);

            awayTimeouts = CreateBadges();
            awayFouls = CreateBadges();
            info.Children.Add(CreateTeamPanel(false, awayTimeouts, awayFouls), 2, 0);

            var bottomLine = HorizontalLine();
            Grid.SetColumnSpan(bottomLine, 3);
            info.Children.Add(bottomLine, 0, 1);

            return info;
        }

        /// <summary>
        /// Creates one team's timeouts and fouls block; the home flag mirrors it. Home puts the
        /// 1-unit grey side line at the End edge, which faces the centre column, and away puts it
        /// at Start. Away titles get a 5-unit left margin, and away adds an extra 1-unit row.
        /// </summary>
        private Grid CreateTeamPanel(bool home, Circles timeouts, Circles fouls)
        {
            var panel = new Grid
            {
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            panel.ColumnDefinitions.Add(StarColumn(60));
            panel.ColumnDefinitions.Add(StarColumn(40));
            panel.RowDefinitions.Add(FixedRow(30));
            panel.RowDefinitions.Add(FixedRow(30));
            // Nothing in this method is placed in the extra away row.
            if (!home)
                panel.RowDefinitions.Add(FixedRow(1));

            var titleMargin = home ? new Thickness(0) : new Thickness(5, 0, 0, 0);

            var timeoutsTitle = new Label
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = titleMargin
            };
            // The timeouts caption is bound to a view-model property, while the fouls caption
            // below comes from a resource key, so the two update from different sources.
            timeoutsTitle.SetBinding(Label.TextProperty, "TimeoutsTitle");
            panel.Children.Add(timeoutsTitle, 0, 0);

            var foulsTitle = new Label
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = titleMargin
            };
            foulsTitle.SetDynamicResource(Label.TextProperty, "FaultsInQuarter");
            panel.Children.Add(foulsTitle, 0, 1);

            panel.Children.Add(timeouts, 1, 0);
            panel.Children.Add(fouls, 1, 1);

            var sideLine = new Grid
            {
                BackgroundColor = Color.Gray,
                WidthRequest = 1,
                HorizontalOptions = home ? LayoutOptions.End : LayoutOptions.Start,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // Spanning both rows and both columns lets one line run the full height of the block
            // along its chosen edge.
            Grid.SetColumnSpan(sideLine, 2);
            Grid.SetRowSpan(sideLine, 2);
            panel.Children.Add(sideLine, 0, 0);

            return panel;
        }

        /// <summary>
        /// Creates the centre panel from two 30-unit rows. The top row holds the previous-period
        /// arrow, quarter name and Start link. The bottom row holds the minute stepper and the
        /// Close link.
        /// </summary>
        private Grid CreatePeriodPanel()
        {
            var panel = new Grid
            {
                RowSpacing = 0,
                HeightRequest = 60
            };
            panel.RowDefinitions.Add(FixedRow(30));
            panel.RowDefinitions.Add(FixedRow(30));

            var quarterRow = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 30
            };
            // Weights 1:2:1 give the quarter name the middle half of the width.
            quarterRow.ColumnDefinitions.Add(StarColumn(1));
            quarterRow.ColumnDefinitions.Add(StarColumn(2));
            quarterRow.ColumnDefinitions.Add(StarColumn(1));

            var periodBack = new Label
            {
                TextColor = LinkColor,
                Text = "<",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            };
            AddTap(periodBack, PeriodBack_Tapped);
            quarterRow.Children.Add(periodBack, 0, 0);

            currentQuarter_text = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center
            };
            currentQuarter_text.SetBinding(Label.TextProperty, "quarterName");
            quarterRow.Children.Add(currentQuarter_text, 1, 0);

            startFinish_label = new Label
            {
                TextColor = LinkColor,
                HorizontalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center
            };
            // The caption starts from the "Start" resource. The field lets other code change this
            // label later.
            startFinish_label.SetDynamicResource(Label.TextProperty, "Start");
            AddTap(startFinish_label, startFinish_Tapped);
            quarterRow.Children.Add(startFinish_label, 2, 0);

            panel.Children.Add(quarterRow, 0, 0);

            var minuteRow = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 30
            };
            // Three equal columns put the minute stepper in the middle third and the close link in
            // the right third.
            minuteRow.ColumnDefinitions.Add(StarColumn(1));
            minuteRow.ColumnDefinitions.Add(StarColumn(1));
            minuteRow.ColumnDefinitions.Add(StarColumn(1));

            var minuteStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center
            };

            minuteStack.Children.Add(CreateMinuteStep("<", MinuteBack_Tapped));

            currentQuarter_short_text = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center
            };
            currentQuarter_short_text.SetBinding(Label.TextProperty, "minuteString");
            // The minute text and both arrow steps bind IsVisible to the same "isActivePeriod"
            // path, so all three show or hide together.
            currentQuarter_short_text.SetBinding(VisualElement.IsVisibleProperty, "isActivePeriod");
            minuteStack.Children.Add(currentQuarter_short_text);

            minuteStack.Children.Add(CreateMinuteStep(">", MinuteNext_Tapped));

            minuteRow.Children.Add(minuteStack, 1, 0);

            var closeLabel = new Label
            {
                TextColor = LinkColor,
                HorizontalOptions = LayoutOptions.End,
                VerticalTextAlignment = TextAlignment.Center
            };
            closeLabel.SetDynamicResource(Label.TextProperty, "CloseGame");
            AddTap(closeLabel, close_Tapped);
            minuteRow.Children.Add(closeLabel, 2, 0);

            panel.Children.Add(minuteRow, 0, 1);

            return panel;
        }

        /// <summary>
        /// Wraps an arrow label in a grid that carries both the tap and the isActivePeriod
        /// visibility binding. Because hidden elements take no input, a step can only be tapped
        /// while the period is active.
        /// </summary>
        private static Grid CreateMinuteStep(string arrow, EventHandler handler)
        {
            var step = new Grid();
            step.SetBinding(VisualElement.IsVisibleProperty, "isActivePeriod");
            AddTap(step, handler);
            step.Children.Add(new Label
            {
                TextColor = LinkColor,
                Text = arrow,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                VerticalOptions = LayoutOptions.Center
            });
            return step;
        }

        /// <summary>
        /// Places the event controller and a divider in the same single cell. The line is added
        /// second, so it draws over the controller's bottom edge. MinimumHeightRequest 80 asks for
        /// space even when the star row is squeezed.
        /// </summary>
        private Grid CreateEventArea()
        {
            var area = new Grid
            {
                Margin = new Thickness(5, 0, 5, 0),
                MinimumHeightRequest = 80
            };

            eventController = new EventController
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            area.Children.Add(eventController);
            area.Children.Add(HorizontalLine());

            return area;
        }

        /// <summary>
        /// Creates two equal 50:50 columns, home player controller on the left and away on the
        /// right; both fields are set here.
        /// </summary>
        private Grid CreatePlayerArea()
        {
            var area = new Grid { Margin = new Thickness(5, 0, 5, 0) };
            area.ColumnDefinitions.Add(StarColumn(50));
            area.ColumnDefinitions.Add(StarColumn(50));

            homePlayerController = new PlayerController { VerticalOptions = LayoutOptions.FillAndExpand };
            area.Children.Add(homePlayerController, 0, 0);

            awayPlayerController = new PlayerController { VerticalOptions = LayoutOptions.FillAndExpand };
            area.Children.Add(awayPlayerController, 1, 0);

            return area;
        }

        /// <summary>
        /// Every badge row starts with 4 empty, non-red circles. Height and radius are set as plain
        /// members, while count, filled and colour flag go through their bindable properties.
        /// </summary>
        private static Circles CreateBadges()
        {
            var circles = new Circles
            {
                height = 30,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            circles.SetValue(Circles.badgeCountProperty, 4);
            circles.SetValue(Circles.filledBadgesProperty, 0);
            circles.SetValue(Circles.isRedProperty, false);
            // Android and UWP get a 9-unit radius; every other platform gets 15.
            circles.circleRadius = Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.UWP ? 9 : 15;
            return circles;
        }

        /// <summary>
        /// Centres the label element itself within its cell through layout options, not its text,
        /// so the label shrinks to fit its content.
        /// </summary>
        private static Label CenteredBlackLabel()
        {
            return new Label
            {
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
        }

        /// <summary>
        /// Centres the text inside the label instead, so the label can fill its grid cell. The font
        /// size comes from the platform's named size.
        /// </summary>
        private static Label CenteredTextLabel(NamedSize size)
        {
            return new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(size, typeof(Label))
            };
        }

        /// <summary>
        /// Creates a 1-unit grey bar pinned to the bottom of whatever cell it lands in; callers set
        /// any column span.
        /// </summary>
        private static Grid HorizontalLine()
        {
            return new Grid
            {
                BackgroundColor = Color.Gray,
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            };
        }

        /// <summary>
        /// Star weights are relative: 50 and 50 give equal halves, and three 33s give equal thirds,
        /// since only the ratio matters.
        /// </summary>
        private static ColumnDefinition StarColumn(double weight)
        {
            return new ColumnDefinition { Width = new GridLength(weight, GridUnitType.Star) };
        }

        /// <summary>
        /// The height is in absolute device-independent units, not a proportion.
        /// </summary>
        private static RowDefinition FixedRow(double height)
        {
            return new RowDefinition { Height = new GridLength(height) };
        }

        /// <summary>
        /// Adds a new single-tap recognizer on each call, so calling it twice on one view makes a
        /// tap run the handler twice.
        /// </summary>
        private static void AddTap(View view, EventHandler handler)
        {
            var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tap.Tapped += handler;
            view.GestureRecognizers.Add(tap);
        }
    }
}
