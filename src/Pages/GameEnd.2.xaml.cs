/*
 * Builds the end-of-game page in code, with no XAML. It lays out a grid of a header showing both
 * team names and the score, a winning-team panel, three rows of tappable signature cells and a
 * footer holding an export label and a hidden activity indicator. InitializeComponent hooks the
 * Appearing and Disappearing handlers and then calls the Create and Add helpers in row order. It
 * keeps the winner label, export label, indicator and each signature image in fields. Text comes
 * from bindings on the page's BindingContext or from dynamic resources looked up by key, and
 * ByPlatform picks sizes per platform.
 */
using System;
using Xamarin.Forms;

namespace ZenneBex.Pages
{
    public partial class GameEnd : ContentPage
    {
        /// <summary>
        /// Shared background for the header and for signature images that have no source yet.
        /// </summary>
        private static readonly Color LightGray = new Color(0.9333333373069763, 0.9333333373069763, 0.9333333373069763, 1d);
        private static readonly Color LinkBlue = new Color(0d, 0.47843137383461, 1d, 1d);

        /// <summary>
        /// exportButton is a Label that acts as a button through a tap recognizer attached in
        /// CreateFooter.
        /// </summary>
        private Label wTeamName, exportButton;
        private ActivityIndicator uploadIndicator;
        /// <summary>
        /// Each field holds the Image returned by AddSignatureCell, whose Source is bound to a
        /// signature property named like the field.
        /// </summary>
        private Image ref1Signature, ref2Signature, ref3Signature, protSignature, skeeperSignature, skeeperAssSignature, tkeeperSignature, tkeeperAssSignature;

        /// <summary>
        /// Row heights and top padding differ by platform through ByPlatform, for example the
        /// signature rows are 150 high on iOS and 130 on Android and UWP. The last row is
        /// star-sized, so it takes whatever height is left.
        /// </summary>
        private void InitializeComponent()
        {
            Appearing += ViewAppearing;
            Disappearing += Handle_Disappearing;

            var root = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = ByPlatform(new Thickness(0, 20, 0, 0), new Thickness(0), new Thickness(0))
            };
            root.RowDefinitions.Add(new RowDefinition { Height = ByPlatform(new GridLength(50), new GridLength(50), new GridLength(50)) });
            root.RowDefinitions.Add(new RowDefinition { Height = ByPlatform(new GridLength(70), new GridLength(60), new GridLength(60)) });
            root.RowDefinitions.Add(new RowDefinition { Height = ByPlatform(new GridLength(150), new GridLength(130), new GridLength(130)) });
            root.RowDefinitions.Add(new RowDefinition { Height = ByPlatform(new GridLength(150), new GridLength(130), new GridLength(130)) });
            root.RowDefinitions.Add(new RowDefinition { Height = ByPlatform(GridLength.Star, GridLength.Star, GridLength.Star) });

            root.Children.Add(CreateHeader());
            root.Children.Add(CreateWinnerPanel());

            var refereeRow = CreateSignatureRow(2, 3);
            ref1Signature = AddSignatureCell(refereeRow, 0, "ref1Signature", "Referee1Signature", ref1Signature_Tapped);
            ref2Signature = AddSignatureCell(refereeRow, 1, "ref2Signature", "Referee2Signature", ref2Signature_Tapped);
            ref3Signature = AddSignatureCell(refereeRow, 2, "ref3Signature", "Referee3Signature", ref3Signature_Tapped);
            root.Children.Add(refereeRow);

            var scorerRow = CreateSignatureRow(3, 3);
            protSignature = AddSignatureCell(scorerRow, 0, "protSignature", "CaptainSignatureInProtest1", protSignature_Tapped);
            skeeperSignature = AddSignatureCell(scorerRow, 1, "skeeperSignature", "Scorekeeper", skeeperSignature_Tapped);
            skeeperAssSignature = AddSignatureCell(scorerRow, 2, "skeeperAssSignature", "ScorekeeperAssistant", skeeperAssSignature_Tapped);
            root.Children.Add(scorerRow);

            var timekeeperRow = CreateSignatureRow(4, 2);
            tkeeperSignature = AddSignatureCell(timekeeperRow, 0, "tkeeperSignature", "Timekeeper", tkeeperSignature_Tapped);
            tkeeperAssSignature = AddSignatureCell(timekeeperRow, 1, "tkeeperAssSignature", "Timekeeper24", tkeeperAssSignature_Tapped);
            root.Children.Add(timekeeperRow);

            root.Children.Add(CreateFooter());

            Content = root;
        }

        /// <summary>
        /// The fixed 120-wide outer columns hold the Sheet and Exit links. The middle three columns
        /// split the rest 35:10:35, so 800 units left over give 350, 100 and 350 for home name,
        /// score and away name.
        /// </summary>
        private Grid CreateHeader()
        {
            var header = new Grid
            {
                HeightRequest = 50,
                BackgroundColor = LightGray
            };
            Grid.SetRow(header, 0);
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(120) });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(35, GridUnitType.Star) });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(35, GridUnitType.Star) });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(120) });

            var sheetLabel = new Label
            {
                TextColor = LinkBlue,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(10, 0, 0, 0)
            };
            sheetLabel.SetDynamicResource(Label.TextProperty, "Sheet");
            Grid.SetColumn(sheetLabel, 0);
            // Tapping the Sheet text runs ShowSheet. Only one tap is needed, see AddTap.
            AddTap(sheetLabel, ShowSheet);
            header.Children.Add(sheetLabel);

            header.Children.Add(CreateHeaderValue("home_name", NamedSize.Medium, 1));
            header.Children.Add(CreateHeaderValue("scoreString", NamedSize.Large, 2));
            header.Children.Add(CreateHeaderValue("away_name", NamedSize.Medium, 3));

            var exitLabel = new Label
            {
                Margin = new Thickness(0, 0, 10, 0),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = LinkBlue,
                HorizontalOptions = LayoutOptions.End,
                VerticalTextAlignment = TextAlignment.Center
            };
            exitLabel.SetDynamicResource(Label.TextProperty, "Exit");
            Grid.SetColumn(exitLabel, 4);
            AddTap(exitLabel, ExitGame);
            header.Children.Add(exitLabel);

            // A one-unit gray strip pinned to the bottom and spanning all five columns draws the
            // header's divider line.
            var separator = new Grid
            {
                BackgroundColor = Color.Gray,
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            };
            Grid.SetColumn(separator, 0);
            Grid.SetColumnSpan(separator, 5);
            header.Children.Add(separator);

            return header;
        }

        /// <summary>
        /// The binding path is resolved against the BindingContext this label inherits from the
        /// page, so nothing shows until that context has the property.
        /// </summary>
        private static Label CreateHeaderValue(string path, NamedSize size, int column)
        {
            var label = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(size, typeof(Label))
            };
            label.SetBinding(Label.TextProperty, path);
            Grid.SetColumn(label, column);
            return label;
        }

        /// <summary>
        /// Goes in root row 1. The caption text comes from the WinningTeam resource, and the team
        /// name label starts empty.
        /// </summary>
        private StackLayout CreateWinnerPanel()
        {
            var panel = new StackLayout();
            Grid.SetRow(panel, 1);

            var winnerCaption = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalOptions = LayoutOptions.Center
            };
            winnerCaption.SetDynamicResource(Label.TextProperty, "WinningTeam");
            panel.Children.Add(winnerCaption);

            wTeamName = new Label
            {
                Text = "",
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                HorizontalOptions = LayoutOptions.Center
            };
            panel.Children.Add(wTeamName);

            return panel;
        }

        /// <summary>
        /// Every column gets the same 50-star width, so the columns share the width equally: three
        /// columns take a third each, and two take half each. The row's visibility is bound to
        /// notOfflineMode, so the whole row of signatures hides when that value is false.
        /// </summary>
        private static Grid CreateSignatureRow(int row, int columns)
        {
            var grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(grid, row);
            grid.SetBinding(VisualElement.IsVisibleProperty, "notOfflineMode");
            for (int i = 0; i < columns; i++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) });
            }
            return grid;
        }

        /// <summary>
        /// Builds one cell with a 110-high image row over a 30-high caption row. The tap recognizer
        /// sits on the whole cell, so a tap on the image or the caption both run the handler. The
        /// cell is added to the given row, and the image is returned so the caller can keep it in a
        /// field.
        /// </summary>
        private static Image AddSignatureCell(Grid row, int column, string signaturePath, string captionKey, EventHandler tapped)
        {
            var cell = new Grid
            {
                RowSpacing = 0,
                Margin = new Thickness(10, 10, 10, 0)
            };
            Grid.SetColumn(cell, column);
            AddTap(cell, tapped);
            cell.RowDefinitions.Add(new RowDefinition { Height = new GridLength(110) });
            cell.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });

            var image = new Image
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Aspect = Aspect.AspectFit,
                BackgroundColor = LightGray
            };
            image.SetBinding(Image.SourceProperty, signaturePath);
            Grid.SetRow(image, 0);
            cell.Children.Add(image);

            // Shares row 0 with the image but is aligned to End, so it draws as a signature line
            // along the bottom of the image area.
            var underline = new Grid
            {
                BackgroundColor = Color.Black,
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            };
            Grid.SetRow(underline, 0);
            cell.Children.Add(underline);

            var caption = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Start,
                TextColor = LinkBlue,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start
            };
            caption.SetDynamicResource(Label.TextProperty, captionKey);
            Grid.SetRow(caption, 1);
            cell.Children.Add(caption);

            row.Children.Add(cell);
            return image;
        }

        private Grid CreateFooter()
        {
            var footer = new Grid();
            Grid.SetRow(footer, 5);

            var buttons = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                Spacing = 140
            };

            exportButton = new Label
            {
                Text = "Mérkőzés exportálása",
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = LinkBlue,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetRow(exportButton, 1);
            AddTap(exportButton, exportGame);
            buttons.Children.Add(exportButton);
            footer.Children.Add(buttons);

            // Starts out running but hidden, so showing progress only takes a change to IsVisible.
            // It sits in the same footer cell as the button stack and overlaps it.
            uploadIndicator = new ActivityIndicator
            {
                IsRunning = true,
                IsVisible = false
            };
            footer.Children.Add(uploadIndicator);

            return footer;
        }

        /// <summary>
        /// Attaches a single-tap recognizer to the view. Calling it twice on the same view adds two
        /// recognizers.
        /// </summary>
        private static void AddTap(View view, EventHandler handler)
        {
            var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tap.Tapped += handler;
            view.GestureRecognizers.Add(tap);
        }

        /// <summary>
        /// Returns the argument for the current runtime platform. Any other platform gets
        /// default(T), which for Thickness or GridLength is an all-zero value.
        /// </summary>
        private static T ByPlatform<T>(T iOS, T android, T uwp)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    return iOS;
                case Device.Android:
                    return android;
                case Device.UWP:
                    return uwp;
                default:
                    return default(T);
            }
        }
    }
}
