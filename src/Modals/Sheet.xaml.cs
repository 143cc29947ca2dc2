/*
 * Turns one RPGame into a filled score sheet. createPDF reads the embedded sheet.html template and
 * swaps each #name# placeholder for a game value. It then builds the player and coach foul rows as
 * HTML text, parses the text with AngleSharp, and writes team fouls, HCC cells, timeouts and the
 * running score into elements found by class name or id. The string steps must run before parsing
 * and the DOM steps after it. The finished HTML goes to the IPDF service, whose result is stored
 * in game.pdfLocation, and is also returned for display. The Sheet grid starts this from its
 * two-argument constructor, shows the HTML in pdfView, and its buttons close the popups, share or
 * open the stored PDF, or raise NextClicked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using AngleSharp;
using AngleSharp.Dom;
using AngleSharp.Html.Dom;
using AngleSharp.Html.Parser;
using ZenneBex.Classes;
using ZenneBex.Elements;
using ZenneBex.Misc;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace ZenneBex.Modals
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Sheet : Grid
    {
        /// <summary>
        /// The game whose sheet is shown. Only the two-argument constructor sets it, so it stays
        /// null when the parameterless constructor is used, and OpenPDF_Clicked reads
        /// game.pdfLocation from it.
        /// </summary>
        private RPGame game;
        /// <summary>
        /// Shared by all instances. Every createPDF call replaces it with a parser from a fresh
        /// AngleSharp browsing context before parsing.
        /// </summary>
        public static IHtmlParser parser;

        /// <summary>
        /// Raised by NextPage with the event arguments of the control that fired it.
        /// </summary>
        public event EventHandler NextClicked;

        /// <summary>
        /// Only loads the XAML. No game is attached and no sheet is generated.
        /// </summary>
        public Sheet()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The game is stored before generateSheetImage runs because createPDF reads it.
        /// starterValue and pdfValue only choose which of startView and sheetView is visible.
        /// </summary>
        public Sheet(RPGame _game, bool starterValue, bool pdfValue)
        {
            game = _game;
            InitializeComponent();
            // generateSheetImage is async void, so the constructor does not wait for it. It sets
            // the two views' visibility while the sheet is still being built.
            generateSheetImage();
            startView.IsVisible = starterValue;
            sheetView.IsVisible = pdfValue;
        }

        /// <summary>
        /// Empty appearing handler; it does nothing.
        /// </summary>
        async void ViewAppearing(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Returns the filled HTML. As a side effect it writes a PDF named from the game's year and
        /// id through IPDF and stores the returned location in game.pdfLocation.
        /// </summary>
        public static async Task<string> createPDF(RPGame game)
        {
            var assembly = typeof(App).GetTypeInfo().Assembly;
            var resourceID = "ZenneBex.Droid.Resources.";
            // The resource name is the fixed prefix plus sheet.html. If no resource has that name,
            // the stream is null and the StreamReader constructor throws ArgumentNullException
            // before any substitution takes place.
            Stream stream = assembly.GetManifestResourceStream(resourceID + "sheet.html");

            string temphtml = "";
            using (var reader = new System.IO.StreamReader(stream))
            {
                temphtml = reader.ReadToEnd();
            }
            //búzvando kell cerélni ami tartalmaz #..# annyitot lecseréjük a game propertyjéből
            string[] matches = Regex.Matches(temphtml, @"#(.+?)#").Cast<Match>().Select(s => s.Groups[1].Value).ToArray();
            // Each captured name is handled once per occurrence. A name that appears twice is
            // harmless, because string.Replace swaps all copies on the first pass and later passes
            // find nothing left to replace.
            foreach (var match in matches)
            {
                // An exception from the indexer, from ToString or from the base64 helper skips
                // only this name. Its placeholder stays in the HTML unchanged and the loop goes
                // on.
                try
                {
                    // Names containing _players or Faults, such as home_players or
                    // homeCoachFaults, are left for printPlayers and printCoachFaults, which
                    // replace those placeholders with generated rows.
                    if (!match.Contains("_players") && !match.Contains("Faults"))
                    {
                        // A null value clears the placeholder. For a name ending in _64, this test
                        // uses the full suffixed name, so the image branch below is reached only
                        // when game[match] is non-null as well.
                        if (game[match] == null)
                        {
                            temphtml = temphtml.Replace("#" + match + "#", "");
                            continue;
                        }

                        // In offline mode a _64 name does not take this branch. It falls through
                        // to the plain replacement below and receives the encoded string value of
                        // game[match].
                        if (match.Contains("_64") && !game.offlineMode)
                        {
                            // Strips the suffix: for example logo_64 looks up game["logo"], and
                            // the string form of that value is what gets converted.
                            var tempM = match.Replace("_64", "");
                            if (game[tempM] != null)
                            {
                                // An empty result from FileManager.toBase64String clears the
                                // placeholder. Any other result becomes a JPEG data URI that the
                                // template can use directly as an image source.
                                var fStr = FileManager.toBase64String(game[tempM].ToString());
                                if (fStr != "")
                                {
                                    temphtml = temphtml.Replace("#" + match + "#", "data:image/jpeg;base64," + fStr);
                                }
                                else
                                {
                                    temphtml = temphtml.Replace("#" + match + "#", "");
                                }
                                fStr = null;
                                continue;
                            }
                            // The base value without the suffix is null, so the image placeholder
                            // is simply removed.
                            temphtml = temphtml.Replace("#" + match + "#", "");
                            continue;
                        }

                        // Every remaining placeholder gets the HTML-encoded string form of its
                        // value. A value such as A & B becomes A &amp; B and cannot break the
                        // surrounding markup.
                        temphtml = temphtml.Replace("#" + match + "#", WebUtility.HtmlEncode(game[match].ToString()));
                    }
                }
                catch (Exception)
                {
                }
            }

            //nyélázzuk
            var config = Configuration.Default;
            // Uses the default AngleSharp configuration. The browsing context only supplies the
            // HTML parser kept in the static field.
            var context = BrowsingContext.New(config);
            parser = context.GetService<IHtmlParser>();

            //nyélázzuk
            temphtml = printPlayers(temphtml, game);
            // Both helpers work on raw text and replace their own placeholders, so they must run
            // after the generic loop above and before the text is parsed into a document.
            temphtml = printCoachFaults(temphtml, game);

            //parse
            var document = parser.ParseDocument(temphtml);

            //nyomtatás
            printCoachHCC(ref document, game);
            // These fillers write into elements found by class name or id in the parsed document,
            // so the template must contain them. Each one touches its own set of elements, and
            // none reads what another wrote.
            printTimeouts(ref document, game);
            printFaults(ref document, game);
            printEvents(ref document, game);

            //nyélázzuk vissza
            temphtml = document.ToHtml();

            //pdf készítés
            game.pdfLocation = await DependencyService.Get<IPDF>().toPDF(temphtml, game.date.Year + "_" + game.id + ".pdf");
            // The result is returned only after the PDF call has finished, pdfLocation has been
            // set, and a further fixed 2000 ms pause.
            await Task.Delay(2000);
            return temphtml;
        }

        /// <summary>
        /// Builds one table cell for a single player foul. The main span holds the minute, or D. An
        /// optional small two-line stack holds extraField on top and extraFieldStr below.
        /// lastPeriod and hasExtraField are passed by reference so that state carries across the
        /// cells of one player row. Example: an unsportsmanlike foul at minute 7 with subValue 0
        /// gives 7, with C above U.
        /// </summary>
        private static string faultEvent(RPEvent fault, ref int lastPeriod, ref bool hasExtraField)
        {
            string retval = "";
            var value = fault.getMinute;
            var extraField = "";
            var extraFieldStr = "";
            List<string> classes = new List<string>();
            // A positive subValue puts its number on top with a non-breaking space below, so the
            // stack keeps two lines. The subtype branches below may override either part.
            if (fault.subValue > 0)
            {
                extraField = fault.subValue.ToString();
                extraFieldStr = "&nbsp;";
            }

            if (fault.subType_id == RPConst.SUBTYPES.DISQUALIFYING_FAULT) //diszkvalifikáló faul
            {
                if (fault.subValue != 0)
                {
                    extraFieldStr = "D";
                }
                else
                {
                    value = "D";
                    hasExtraField = true;
                }
            }
            else if (fault.subType_id == RPConst.SUBTYPES.UNSPORTSMANLIKE_FAULT) //sportszerűtlen faul
            {
                // Unsportsmanlike: U below, and C on top unless a positive subValue already set a
                // number there.
                extraField = extraField == "" ? "C" : extraField;
                extraFieldStr = "U";
            }
            else if (fault.subType_id == RPConst.SUBTYPES.TECHNICAL_FAULT) //technikai faul
            {
                // Technical: T below, with 1 on top unless a positive subValue already set a
                // number there.
                extraField = extraField == "" ? "1" : extraField;
                extraFieldStr = "T";
            }
            else if (fault.subType_id == RPConst.SUBTYPES.OFFENSIVE_FAULT) //offenzív faul
            {
                // Offensive: both lines are cleared, so no stack is drawn; the cell is circled
                // instead.
                extraField = "";
                extraFieldStr = "";
                classes.Add("circle-border");
            }
            else if (fault.subType_id == RPConst.SUBTYPES.DOUBLE_FAULT) //ketős technikai faul
            {
                // Double foul: C is always on top. The bottom letter is T, U or D for subValue 1,
                // 2 or 3; any other subValue leaves it empty, but the stack still shows because C
                // is set.
                extraField = "C";
                if (fault.subValue == 1)
                {
                    extraFieldStr = "T";
                }
                else if (fault.subValue == 2)
                {
                    extraFieldStr = "U";
                }
                else if (fault.subValue == 3)
                {
                    extraFieldStr = "D";
                }
            }

            // Only overtime sections (above 4) get a left border, and only on the first foul of
            // each new section in this row, because lastPeriod starts at 0 per row. For sections
            // 4, 5, 5 and 6, the first 5 and the 6 get the border.
            if (lastPeriod != fault.sectionIndex && fault.sectionIndex > 4)
            {
                lastPeriod = fault.sectionIndex;
                classes.Add("black-border-left");
            }

            retval += "<td>";
            // The colour class comes from sectionIndex2. The extra classes are joined with spaces;
            // with none, only a trailing space is added.
            retval += "<div class=\"flex-center period" + fault.sectionIndex2 + " " + String.Join(' ', classes) + "\" >";
            retval += "<span >" + value + "</span>";
            if (!String.IsNullOrEmpty(extraFieldStr) || !String.IsNullOrEmpty(extraField))
            {
                retval += "<div class=\"flex-column\" style=\"font-size: 9px;line-height:10px;\">";
                retval += "<div>" + extraField + "</div>";
                retval += "<div>" + extraFieldStr + "</div>";
                retval += "</div>";
            }
            retval += "</div>";
            retval += "</td>";
            return retval;
        }

        /// <summary>
        /// Builds the foul cells of one player row. Five slots are filled from the player's fouls
        /// in list order. A slot takes a foul only when that foul is neither a FIGHT event nor a
        /// GD_FAULT; otherwise the slot shows a GD or F marker, a struck-out cell once the game has
        /// ended, or a blank. A sixth cell may follow.
        /// </summary>
        private static string printPlayerFaults(RPGame game, RPPlayer player, List<RPEvent> faults)
        {
            string retval = "";
            bool hasExtra = false;
            int lastPeriod = 0;
            for (int i = 0; i <= 4; i++)
            {
                // A FIGHT or GD_FAULT entry at index i turns only that slot into a fallback. Fouls
                // at later indexes still fill their own slots.
                if (faults.Count > i && faults[i].type_id != RPConst.TYPES.FIGHT && faults[i].subType_id != RPConst.SUBTYPES.GD_FAULT)
                {
                    RPEvent fault = faults[i];
                    retval += faultEvent(fault, ref lastPeriod, ref hasExtra);
                }
                else
                {
                    // Fallback markers take their colour class from the last foul's sectionIndex2,
                    // or period0 when the player has no fouls.
                    int period = 0;
                    if (faults.Count > 0)
                    {
                        period = faults[faults.Count - 1].sectionIndex2;
                    }
                    // GD is written at most once, because hasExtra then stays true. The F branch
                    // does not test hasExtra, so a player with hasFight gets F in each remaining
                    // fallback slot.
                    if (!hasExtra && player.GD)
                    {
                        retval += "<td>";
                        retval += "<div class=\"flex-center period" + period + "\" >";
                        retval += "GD";
                        retval += "</div>";
                        retval += "</td>";
                        hasExtra = true;
                    }
                    else if (player.hasFight)
                    {
                        retval += "<td>";
                        retval += "<div class=\"flex-center period" + period + "\" >";
                        retval += "F";
                        retval += "</div>";
                        retval += "</td>";
                        hasExtra = true;
                    }
                    else if (game.IsEnd)
                    {
                        // Unused slots are struck out only after the game has ended; while it is
                        // running they stay blank for later fouls.
                        retval += "<td class=\"strikeout\"></td>";
                    }
                    else
                    {
                        retval += "<td ></td>";
                    }
                }
            }
            // The sixth cell appears only when no marker and no slot-ending D foul set hasExtra.
            // It shows GD, then F, then the sixth foul when there are more than five. When none of
            // these apply, no sixth cell is added.
            if (!hasExtra)
            {
                if (player.GD)
                {
                    int period = faults.Count > 0 ? faults[faults.Count - 1].sectionIndex2 : 0;
                    retval += "<td>";
                    retval += "<div class=\"flex-center period" + period + "\" >";
                    retval += "GD";
                    retval += "</div>";
                    retval += "</td>";
                }
                else if (player.hasFight)
                {
                    int period = faults.Count > 0 ? faults[faults.Count - 1].sectionIndex2 : 0;
                    retval += "<td>";
                    retval += "<div class=\"flex-center period" + period + "\" >";
                    retval += "F";
                    retval += "</div>";
                    retval += "</td>";
                }

                else if (faults.Count > 5)
                {
                    retval += faultEvent(faults[5], ref lastPeriod, ref hasExtra);
                }
            }

            return retval;
        }

        /// <summary>
        /// Builds exactly twelve rows per team, home then away, and swaps them into the
        /// #home_players# and #away_players# placeholders. Only the first twelve players of each
        /// in-game list are shown. Missing positions become rows of nine struck-out cells.
        /// </summary>
        private static string printPlayers(string html, RPGame game)
        {
            string home_temphtml = "";
            for (int i = 0; i < 12; i++)
            {
                if (game.homeRealPlayersInGame.Count > i)
                {
                    RPPlayer player = game.homeRealPlayersInGame[i];
                    // The foul collection is copied into a list so printPlayerFaults can index it
                    // and read its count.
                    List<RPEvent> faults = player.playerFauls.ToList();

                    // A player who did not appear keeps id, name and jersey, but all of these are
                    // struck out and followed by six empty struck-out cells.
                    if (player.isAppear)
                    {
                        home_temphtml += "<tr>";
                        // An overage player's number is circled in both the appearing and the
                        // non-appearing branch.
                        if (player.isOverage)
                        {
                            home_temphtml += "<td class=\"circle-border\">" + player.id + "</td>";
                        }
                        else
                        {
                            home_temphtml += "<td >" + player.id + "</td>";
                        }
                        // Name and jersey are HTML-encoded. startStatusHtml is inserted as
                        // ready-made markup.
                        home_temphtml += "<td class=\"left blue\"><div class=\"centerp\">" + WebUtility.HtmlEncode(player.playerName) + "</div></td>";
                        home_temphtml += "<td>" + WebUtility.HtmlEncode(player._jersey) + "</td>";
                        home_temphtml += player.startStatusHtml;
                        home_temphtml += printPlayerFaults(game, player, faults);
                    }
                    else
                    {
                        home_temphtml += "<tr>";
                        if (player.isOverage)
                        {
                            home_temphtml += "<td class=\"strikeout circle-border\">" + player.id + "</td>";
                        }
                        else
                        {
                            home_temphtml += "<td class=\"strikeout\">" + player.id + "</td>";
                        }

                        home_temphtml += "<td class=\"left blue strikeout\"><div class=\"centerp\">" + WebUtility.HtmlEncode(player.playerName) + "</div></td>";
                        home_temphtml += "<td class=\"strikeout\">" + WebUtility.HtmlEncode(player._jersey) + "</td>";
                        for (int k = 0; k < (6); k++)
                        {
                            home_temphtml += "<td class=\"strikeout\"></td>";
                        }
                    }
                    home_temphtml += "</tr>";
                }
                else
                {
                    home_temphtml += "<tr>";
                    // Nine struck-out cells fill the row for a position with no player.
                    for (int k = 0; k < (9); k++)
                    {
                        home_temphtml += "<td class=\"strikeout\"></td>";
                    }
                    home_temphtml += "</tr>";
                }
            }
            // Replace swaps every occurrence of the home placeholder, and the template is expected
            // to contain it once.
            html = html.Replace("#home_players#", home_temphtml);
            string away_temphtml = "";
            // Same row rules as the home loop, applied to awayRealPlayersInGame and the
            // #away_players# placeholder.
            for (int r = 0; r < 12; r++)
            {
                if (game.awayRealPlayersInGame.Count > r)
                {
                    RPPlayer player = game.awayRealPlayersInGame[r];
                    List<RPEvent> faults = player.playerFauls.ToList();
                    if (player.isAppear)
                    {
                        away_temphtml += "<tr>";
                        if (player.isOverage)
                        {
                            away_temphtml += "<td class=\"circle-border\">" + player.id + "</td>";
                        }
                        else
                        {
                            away_temphtml += "<td >" + player.id + "</td>";
                        }

                        away_temphtml += "<td class=\"left blue\"><div class=\"centerp\">" + WebUtility.HtmlEncode(player.playerName) + "</div></td>";
                        away_temphtml += "<td>" + WebUtility.HtmlEncode(player._jersey) + "</td>";
                        away_temphtml += player.startStatusHtml;
                        away_temphtml += printPlayerFaults(game, player, faults);
                    }
                    else
                    {
                        away_temphtml += "<tr>";
                        if (player.isOverage)
                        {
                            away_temphtml += "<td class=\"strikeout circle-border\">" + player.id + "</td>";
                        }
                        else
                        {
                            away_temphtml += "<td class=\"strikeout\">" + player.id + "</td>";
                        }
                        away_temphtml += "<td class=\"left blue strikeout\"><div class=\"centerp\">" + WebUtility.HtmlEncode(player.playerName) + "</div></td>";
                        away_temphtml += "<td class=\"strikeout\">" + WebUtility.HtmlEncode(player._jersey) + "</td>";
                        for (int k = 0; k < (6); k++)
                        {
                            away_temphtml += "<td class=\"strikeout\"></td>";
                        }
                    }
                    away_temphtml += "</tr>";
                }
                else
                {
                    away_temphtml += "<tr>";
                    for (int k = 0; k < (9); k++)
                    {
                        away_temphtml += "<td class=\"strikeout\"></td>";
                    }
                    away_temphtml += "</tr>";
                }
            }

            html = html.Replace("#away_players#", away_temphtml);

            return html;
        }

        /// <summary>
        /// Marks team fouls per period. Player fouls, meaning FAULT events whose player is set and
        /// isPlayer, are grouped into sections 1, 2, 3, and 4 or later, so every overtime foul
        /// counts with the fourth. Each period owns four qfault cells. A cell is marked X while its
        /// position within the period is below that period's foul count, so six fouls in period 2
        /// mark all four of its cells.
        /// </summary>
        private static void printFaults(ref IHtmlDocument document, RPGame game)
        {
            List<RPEvent> homeq1 = game.homeEvents.Where(a => a.sectionIndex == 1 && a.player != null && a.player.isPlayer && a.type_id == RPConst.TYPES.FAULT).ToList();
            List<RPEvent> homeq2 = game.homeEvents.Where(a => a.sectionIndex == 2 && a.player != null && a.player.isPlayer && a.type_id == RPConst.TYPES.FAULT).ToList();
            List<RPEvent> homeq3 = game.homeEvents.Where(a => a.sectionIndex == 3 && a.player != null && a.player.isPlayer && a.type_id == RPConst.TYPES.FAULT).ToList();
            // Uses >= 4, which merges every overtime section into the fourth group.
            List<RPEvent> homeq4 = game.homeEvents.Where(a => a.sectionIndex >= 4 && a.player != null && a.player.isPlayer && a.type_id == RPConst.TYPES.FAULT).ToList();

            List<RPEvent> awayq1 = game.awayEvents.Where(a => a.sectionIndex == 1 && a.player != null && a.player.isPlayer && a.type_id == RPConst.TYPES.FAULT).ToList();
            List<RPEvent> awayq2 = game.awayEvents.Where(a => a.sectionIndex == 2 && a.player != null && a.player.isPlayer && a.type_id == RPConst.TYPES.FAULT).ToList();
            List<RPEvent> awayq3 = game.awayEvents.Where(a => a.sectionIndex == 3 && a.player != null && a.player.isPlayer && a.type_id == RPConst.TYPES.FAULT).ToList();
            List<RPEvent> awayq4 = game.awayEvents.Where(a => a.sectionIndex >= 4 && a.player != null && a.player.isPlayer && a.type_id == RPConst.TYPES.FAULT).ToList();


            // All qfault elements in document order. The first sixteen belong to home and the next
            // sixteen to away. GetRange throws ArgumentException when the template has fewer than
            // thirty-two.
            List<IElement> homeFaults = document.GetElementsByClassName("qfault").ToList();
            List<IElement> homeFirstFaults = homeFaults.GetRange(0, 16);
            List<IElement> awayFaults = homeFaults.GetRange(16, 16);
            //HomeFaults
            for (int i = 0; i < homeFirstFaults.Count; i++)
            {
                // m is the period this cell belongs to: cells 0 to 3 give 1, 4 to 7 give 2, 8 to
                // 11 give 3, and 12 to 15 give 4.
                int m = (i / 4) + 1;
                if (i < 4 && homeq1.Count > i % 4)
                {
                    homeFirstFaults[i].InnerHtml = "X";
                }
                else if (i < 8 && i >= 4 && homeq2.Count > (i % 4))
                {
                    homeFirstFaults[i].InnerHtml = "X";
                }
                else if (i < 12 && i >= 8 && homeq3.Count > (i % 4))
                {
                    homeFirstFaults[i].InnerHtml = "X";
                }
                else if (i < 16 && i >= 12 && homeq4.Count > (i % 4))
                {
                    homeFirstFaults[i].InnerHtml = "X";
                }
                else if (game.IsEnd || m < game.cperiod)
                {
                    // Reached only by cells that got no X. They are struck out after the game ends
                    // or once play has moved past their period, for example a period-2 cell when
                    // cperiod is 3.
                    homeFirstFaults[i].ClassList.Add("strikeout");
                }
                // Every cell gets its period colour class, whether it holds an X, a strikeout or
                // nothing.
                homeFirstFaults[i].ClassList.Add("period" + m + "t");
            }

            //AwayFoults
            for (int i = 0; i < awayFaults.Count; i++)
            {
                // Same four-cells-per-period mapping, using the away groups and the second sixteen
                // qfault elements.
                int m = (i / 4) + 1;
                if (i < 4 && awayq1.Count > i % 4)
                {
                    awayFaults[i].InnerHtml = "X";
                }
                else if (i < 8 && i >= 4 && awayq2.Count > (i % 4))
                {
                    awayFaults[i].InnerHtml = "X";
                }
                else if (i < 12 && i >= 8 && awayq3.Count > (i % 4))
                {
                    awayFaults[i].InnerHtml = "X";
                }
                else if (i < 16 && i >= 12 && awayq4.Count > (i % 4))
                {
                    awayFaults[i].InnerHtml = "X";
                }
                else if (game.IsEnd || m < game.cperiod)
                {
                    awayFaults[i].ClassList.Add("strikeout");
                }
                awayFaults[i].ClassList.Add("period" + m + "t");
            }
        }

        /// <summary>
        /// Builds one coach row: three foul slots, then possibly a trailing GD or F cell. player
        /// comes from a name lookup and may be null; in that case only fouls and blank or struck
        /// cells are written. Unlike faultEvent, the number is shown for bench and coach fouls even
        /// when subValue is 0, so a COACH_FAULT with subValue 0 shows 0 above C.
        /// </summary>
        private static string printOneCoachFaults(RPGame game, RPPlayer player, List<RPEvent> faults)
        {
            string retval = "";
            bool hasExtra = false;

            // Slot rules match printPlayerFaults: a FIGHT or GD_FAULT entry at index i becomes a
            // fallback slot. Only three slots exist, so a fourth foul is not drawn.
            for (int i = 0; i <= 2; i++)
            {
                if (faults.Count > i && faults[i].type_id != RPConst.TYPES.FIGHT && faults[i].subType_id != RPConst.SUBTYPES.GD_FAULT)
                {
                    List<string> classes = new List<string>();
                    RPEvent fault = faults[i];
                    var value = fault.getMinute;
                    var extraField = "";
                    var extraFieldStr = "";
                    // A positive subValue puts its number on top and a non-breaking space below.
                    // The subtype branches may replace both.
                    if (fault.subValue > 0)
                    {
                        extraField = fault.subValue.ToString();
                        extraFieldStr = "&nbsp;";
                    }

                    // Bench and coach fouls always show subValue on top, even when it is 0 or
                    // negative, with B or C below.
                    if (fault.subType_id == RPConst.SUBTYPES.BENCH_FAULT)
                    {
                        extraField = fault.subValue.ToString();
                        extraFieldStr = "B";
                    }
                    else if (fault.subType_id == RPConst.SUBTYPES.COACH_FAULT)
                    {
                        extraField = fault.subValue.ToString();
                        extraFieldStr = "C";
                    }
                    else if (fault.subType_id == RPConst.SUBTYPES.DM_FAULT)
                    {
                        // The first assignment leaves extraField unchanged. Only subValue -1
                        // changes the top line, to a lowercase c; B goes below and the cell is
                        // circled.
                        extraField = extraField == "" ? "" : extraField;
                        extraField = fault.subValue == -1 ? "c" : extraField;
                        extraFieldStr = "B";
                        classes.Add("circle-border");
                    }
                    else if (fault.subType_id == RPConst.SUBTYPES.DISQUALIFYING_FAULT)
                    {
                        if (fault.subValue == 0)
                        {
                            value = "D";
                            hasExtra = true;
                        }
                        else if (fault.subValue == -1)
                        {
                            extraField = "C";
                        }
                        // D goes below only when something is on top. With subValue 0 the minute
                        // itself already reads D and no stack is drawn.
                        if (!String.IsNullOrEmpty(extraField))
                        {
                            extraFieldStr = "D";
                        }
                    }
                    else if (fault.subType_id == RPConst.SUBTYPES.V_FAULT)
                    {
                        // V on top with an empty bottom line.
                        extraField = "V";
                        extraFieldStr = "";
                    }

                    retval += "<td>";
                    retval += "<div class=\"flex-center period" + fault.sectionIndex2 + " " + String.Join(' ', classes) + "\" >";
                    retval += "<span >" + value + "</span>";
                    if (!String.IsNullOrEmpty(extraFieldStr) || !String.IsNullOrEmpty(extraField))
                    {
                        // Unlike faultEvent, the small stack here also carries the period colour
                        // class.
                        retval += "<div class=\"flex-column period" + fault.sectionIndex2 + "\" style=\"font-size: 9px;line-height:10px;\">";
                        retval += "<div>" + extraField + "</div>";
                        retval += "<div>" + extraFieldStr + "</div>";
                        retval += "</div>";
                    }
                    retval += "</div>";
                    retval += "</td>";
                }
                else
                {
                    int period = 0;
                    if (faults.Count > 0)
                    {
                        period = faults[faults.Count - 1].sectionIndex2;
                    }
                    // GD is written at most once per row. F does not test hasExtra, so it can
                    // repeat in each remaining fallback slot.
                    if (player != null && !hasExtra && player.GD)
                    {
                        retval += "<td>";
                        retval += "<div class=\"flex-center period" + period + "\" >";
                        retval += "GD";
                        retval += "</div>";
                        retval += "</td>";
                        hasExtra = true;
                    }
                    else if (player != null && player.hasFight)
                    {
                        // With no fouls the period is 0. The F cell then takes its colour from the
                        // first FIGHT event in playerOthers, when one exists.
                        if (period == 0)
                        {
                            RPEvent fightEvent = player.playerOthers.FirstOrDefault(a => a.type_id == RPConst.TYPES.FIGHT);
                            if (fightEvent != null)
                            {
                                period = fightEvent.sectionIndex2;
                            }
                        }

                        retval += "<td>";
                        retval += "<div class=\"flex-center period" + period + "\" >";
                        retval += "F";
                        retval += "</div>";
                        retval += "</td>";
                        hasExtra = true;
                    }
                    else if (game.IsEnd)
                    {
                        retval += "<td class=\"strikeout\"></td>";
                    }
                    else
                    {
                        retval += "<td ></td>";
                    }
                }
            }
            // The trailing cell only ever holds GD or F, drawn with border-none and border-left-4.
            // It is added only when no earlier marker or slot-ending D foul set hasExtra.
            if (!hasExtra)
            {
                if (player != null && player.GD)
                {
                    int period = faults.Count > 0 ? faults[faults.Count - 1].sectionIndex2 : 0;
                    retval += "<td>";
                    // When GD and hasFight are both set, GD wins.
                    retval += "<div class=\"flex-center border-none border-left-4 period" + period + "\" >";
                    retval += "GD";
                    retval += "</div>";
                    retval += "</td>";
                }
                else if (player != null && player.hasFight)
                {
                    int period = faults.Count > 0 ? faults[faults.Count - 1].sectionIndex2 : 0;
                    if (period == 0)
                    {
                        RPEvent fightEvent = player.playerOthers.FirstOrDefault(a => a.type_id == RPConst.TYPES.FIGHT);
                        if (fightEvent != null)
                        {
                            period = fightEvent.sectionIndex2;
                        }
                    }

                    retval += "<td>";
                    retval += "<div class=\"flex-center border-none border-left-4 period" + period + "\" >";
                    retval += "F";
                    retval += "</div>";
                    retval += "</td>";
                }
            }

            return retval;
        }

        private static string printCoachFaults(string html, RPGame game)
        {
            // Coach event ids are built from App.cGame.id rather than from the game argument, plus
            // the team id and .c for the coach or .ca for the assistant. For example, id 42 and
            // home team 7 give 42.7.c and 42.7.ca.
            string hid = App.cGame.id + "." + game.home_team_id + ".c";
            string haid = App.cGame.id + "." + game.home_team_id + ".ca";
            string aid = App.cGame.id + "." + game.away_team_id + ".c";
            string aaid = App.cGame.id + "." + game.away_team_id + ".ca";

            //home coach faults
            var homeCoach = game.players.FirstOrDefault(a => a.name == game.homeCoach);
            // The coach is found in game.players by matching name to the stored coach name and may
            // be null. Fouls are this team's FAULT events with the coach's id, kept in event-list
            // order.
            var homeCoachFaults = printOneCoachFaults(
                    game,
                    homeCoach,
                    game.homeEvents.Where(a => a.player_id == hid && a.type_id == RPConst.TYPES.FAULT).ToList()
                );
            html = html.Replace("#homeCoachFaults#", homeCoachFaults);

            //home assistant coach faults
            var homeAssistantCoach = game.players.FirstOrDefault(a => a.name == game.homeCoachAssistant);
            var homeAssistantCoachFaults = printOneCoachFaults(
                    game,
                    homeAssistantCoach,
                    game.homeEvents.Where(a => a.player_id == haid && a.type_id == RPConst.TYPES.FAULT).ToList()
                );
            html = html.Replace("#homeCoachAssistantFaults#", homeAssistantCoachFaults);

            //away coach faults
            var awayCoach = game.players.FirstOrDefault(a => a.name == game.awayCoach);
            var awayCoachFaults = printOneCoachFaults(
                    game,
                    awayCoach,
                    game.awayEvents.Where(a => a.player_id == aid && a.type_id == RPConst.TYPES.FAULT).ToList()
                );
            html = html.Replace("#awayCoachFaults#", awayCoachFaults);


            //away assistant coach faults
            var awayAssistantCoach = game.players.FirstOrDefault(a => a.name == game.awayCoachAssistant);
            var awayAssistantCoachFaults = printOneCoachFaults(
                    game,
                    awayAssistantCoach,
                    game.awayEvents.Where(a => a.player_id == aaid && a.type_id == RPConst.TYPES.FAULT).ToList()
                );
            html = html.Replace("#awayCoachAssistantFaults#", awayAssistantCoachFaults);

            return html;
        }

        /// <summary>
        /// Needs at least four hhcc elements: the first two for home and the next two for away,
        /// each pair holding a period label and a minute. Only the first HCC event of each team is
        /// shown.
        /// </summary>
        private static void printCoachHCC(ref IHtmlDocument document, RPGame game)
        {
            var homeHCC = game.homeEvents.Where(a => a.type_id == RPConst.TYPES.HCC).ToList();
            var awayHCC = game.awayEvents.Where(a => a.type_id == RPConst.TYPES.HCC).ToList();
            var ccIn = document.GetElementsByClassName("hhcc").ToList();
            // GetRange throws ArgumentException if the template has fewer than four hhcc elements.
            var ccInH = ccIn.GetRange(0, 2);
            var ccInA = ccIn.GetRange(2, 2);

            if (homeHCC.Count > 0)
            {
                var hcc = homeHCC.FirstOrDefault();
                // Periods above 4 are labelled OT and the rest Q plus the number, so period 3
                // gives Q3 and period 5 gives OT.
                ccInH[0].InnerHtml = hcc.period > 4 ? "OT" : "Q" + hcc.period;
                ccInH[1].InnerHtml = hcc.getMinute;
            }
            else
            {
                // With no HCC event for the team, both of its cells are struck out, whether or not
                // the game has ended.
                ccInH[0].ClassList.Add("strikeout");
                ccInH[1].ClassList.Add("strikeout");
            }


            if (awayHCC.Count > 0)
            {
                var hcc = awayHCC.FirstOrDefault();
                ccInA[0].InnerHtml = hcc.period > 4 ? "OT" : "Q" + hcc.period;
                ccInA[1].InnerHtml = hcc.getMinute;
            }
            else
            {
                ccInA[0].ClassList.Add("strikeout");
                ccInA[1].ClassList.Add("strikeout");
            }
        }

        /// <summary>
        /// Writes the event's minute into the cell with the given id, coloured by sectionIndex2.
        /// GetElementById returns null for a missing id, so the template must contain every id
        /// used.
        /// </summary>
        private static void setCellTimeout(ref IHtmlDocument document, string cellPath, RPEvent ev)
        {
            document.GetElementById(cellPath).InnerHtml = "<span class=\"period" + ev.sectionIndex2 + "\" style=\"margin: auto\">" + ev.minute + "</span>";
        }

        /// <summary>
        /// Fills three rows of timeout cells per team. Row 1 has two cells for sectionIndex2 1 or
        /// 2. Row 2 has three cells for sectionIndex2 3 or 4. Row 3 holds the first timeout of
        /// section 5, of section 6 and of any later section. An empty cell gets double-strikeout
        /// once the game has ended or cperiod has passed its range (above 2, 4, 5, 6 or 7).
        /// </summary>
        private static void printTimeouts(ref IHtmlDocument document, RPGame game)
        {
            // Timeouts are taken in event-list order; the first two fill row 1 and any further
            // ones in this range are not shown.
            var homeQ12Timeouts = game.homeEvents.Where(a => a.type_id == RPConst.TYPES.TIMEOUT && (a.sectionIndex2 == 1 || a.sectionIndex2 == 2)).ToList();

            //1.sor 1.cella
            if (homeQ12Timeouts.Count > 0)
            {
                setCellTimeout(ref document, "home-timeout-r1-c1", homeQ12Timeouts[0]);
            }
            else if (game.IsEnd || game.cperiod > 2)
            {
                document.GetElementById("home-timeout-r1-c1").ClassList.Add("double-strikeout");
            }

            //1.sor 2.cella
            if (homeQ12Timeouts.Count > 1)
            {
                setCellTimeout(ref document, "home-timeout-r1-c2", homeQ12Timeouts[1]);
            }
            else if (game.IsEnd || game.cperiod > 2)
            {
                document.GetElementById("home-timeout-r1-c2").ClassList.Add("double-strikeout");
            }

            // True when the team has no timeout in section 3 and none in section 4 before minute 4
            // × quarterMinute − 1. With quarterMinute 10 the limit is 39, so a timeout at minute
            // 39 or later does not count. It is also true when the team has no timeouts at all,
            // even early in the game.
            bool HasExtraAtQ34 = !game.homeEvents.Any(a => a.type_id == RPConst.TYPES.TIMEOUT &&

            (
                a.sectionIndex == 3 || (a.sectionIndex == 4 &&
                a.globalMinute < (4 * App.quarterMinute - 1)) //1 perccel a vége előtt, vagy előtt
            ));

            // The row-2 list is selected by sectionIndex2, while the flag above tests sectionIndex
            // and globalMinute.
            var homeQ34Timeouts = game.homeEvents.Where(a => a.type_id == RPConst.TYPES.TIMEOUT &&
            (
                a.sectionIndex2 == 3 || a.sectionIndex2 == 4
            )).ToList();

            //2.sor 1.cella
            if (homeQ34Timeouts.Count > 0 && !HasExtraAtQ34)
            {
                // When the flag is true this cell is never filled and is struck out at once. The
                // row-2 timeouts then shift one cell right: the first goes to c2 and the second to
                // c3.
                setCellTimeout(ref document, "home-timeout-r2-c1", homeQ34Timeouts[0]);
            }
            else if (game.IsEnd || game.cperiod > 4 || HasExtraAtQ34)
            {
                document.GetElementById("home-timeout-r2-c1").ClassList.Add("double-strikeout");
            }

            //2.sor 2.cella
            if (homeQ34Timeouts.Count > 1 || (HasExtraAtQ34 && homeQ34Timeouts.Count > 0))
            {
                // Without the flag, the second and third row-2 timeouts go to c2 and c3. With the
                // flag, the first and second go there instead.
                setCellTimeout(ref document, "home-timeout-r2-c2", HasExtraAtQ34 ? homeQ34Timeouts[0] : homeQ34Timeouts[1]);
            }
            else if (game.IsEnd || game.cperiod > 4)
            {
                document.GetElementById("home-timeout-r2-c2").ClassList.Add("double-strikeout");
            }

            //2.sor 3.cella
            if (homeQ34Timeouts.Count > 2 || (HasExtraAtQ34 && homeQ34Timeouts.Count > 1))
            {
                setCellTimeout(ref document, "home-timeout-r2-c3", HasExtraAtQ34 ? homeQ34Timeouts[1] : homeQ34Timeouts[2]);
            }
            else if (game.IsEnd || game.cperiod > 4)
            {
                document.GetElementById("home-timeout-r2-c3").ClassList.Add("double-strikeout");
            }

            // Only sectionIndex 5 counts here, and only its first timeout is shown. A later
            // timeout in that section is dropped.
            var homeOTT1Timeouts = game.homeEvents.Where(a => a.type_id == RPConst.TYPES.TIMEOUT && a.sectionIndex == 5).ToList();

            //3.sor 1.cella
            if (homeOTT1Timeouts.Count > 0)
            {
                setCellTimeout(ref document, "home-timeout-r3-c1", homeOTT1Timeouts[0]);
            }
            else if (game.IsEnd || game.cperiod > 5)
            {
                document.GetElementById("home-timeout-r3-c1").ClassList.Add("double-strikeout");
            }

            // Same single-cell rule for sectionIndex 6.
            var homeOTT2Timeouts = game.homeEvents.Where(a => a.type_id == RPConst.TYPES.TIMEOUT && a.sectionIndex == 6).ToList();

            //3.sor 2.cella
            if (homeOTT2Timeouts.Count > 0)
            {
                setCellTimeout(ref document, "home-timeout-r3-c2", homeOTT2Timeouts[0]);
            }
            else if (game.IsEnd || game.cperiod > 6)
            {
                document.GetElementById("home-timeout-r3-c2").ClassList.Add("double-strikeout");
            }

            // Every section after 6 shares this one cell, so only the first timeout of all later
            // sections appears.
            var homeOTTsTimeouts = game.homeEvents.Where(a => a.type_id == RPConst.TYPES.TIMEOUT && a.sectionIndex > 6).ToList();

            //3.sor 3.cella
            if (homeOTTsTimeouts.Count > 0)
            {
                setCellTimeout(ref document, "home-timeout-r3-c3", homeOTTsTimeouts[0]);
            }
            else if (game.IsEnd || game.cperiod > 7)
            {
                document.GetElementById("home-timeout-r3-c3").ClassList.Add("double-strikeout");
            }


            // The away rows follow the same rules and ids as the home rows, with the away- prefix.
            var awayQ12Timeouts = game.awayEvents.Where(a => a.type_id == RPConst.TYPES.TIMEOUT && (a.sectionIndex2 == 1 || a.sectionIndex2 == 2)).ToList();

            //1.sor 1.cella
            if (awayQ12Timeouts.Count > 0)
            {
                setCellTimeout(ref document, "away-timeout-r1-c1", awayQ12Timeouts[0]);
            }
            else if (game.IsEnd || game.cperiod > 2)
            {
                document.GetElementById("away-timeout-r1-c1").ClassList.Add("double-strikeout");
            }

            //1.sor 2.cella
            if (awayQ12Timeouts.Count > 1)
            {
                setCellTimeout(ref document, "away-timeout-r1-c2", awayQ12Timeouts[1]);
            }
            else if (game.IsEnd || game.cperiod > 2)
            {
                document.GetElementById("away-timeout-r1-c2").ClassList.Add("double-strikeout");
            }

            // Away version of the flag, with the same minute limit and the same shift of row-2
            // timeouts.
            bool HasExtraAtQ34_away = !game.awayEvents.Any(a => a.type_id == RPConst.TYPES.TIMEOUT &&

            (
                a.sectionIndex == 3 || (a.sectionIndex == 4 &&
                a.globalMinute < (4 * App.quarterMinute - 1)) //1 perccel a vége előtt, vagy előtt
            ));

            // As for home, the away row-2 list is selected by sectionIndex2.
            var awayQ34Timeouts = game.awayEvents.Where(a => a.type_id == RPConst.TYPES.TIMEOUT &&

            (
                a.sectionIndex2 == 3 || a.sectionIndex2 == 4
            )).ToList();

            //2.sor 1.cella
            if (awayQ34Timeouts.Count > 0 && !HasExtraAtQ34_away)
            {
                setCellTimeout(ref document, "away-timeout-r2-c1", awayQ34Timeouts[0]);
            }
            else if (game.IsEnd || game.cperiod > 4 || HasExtraAtQ34_away)
            {
                document.GetElementById("away-timeout-r2-c1").ClassList.Add("double-strikeout");
            }

            //2.sor 2.cella
            if (awayQ34Timeouts.Count > 1 || (HasExtraAtQ34_away && awayQ34Timeouts.Count > 0))
            {
                setCellTimeout(ref document, "away-timeout-r2-c2", HasExtraAtQ34_away ? awayQ34Timeouts[0] : awayQ34Timeouts[1]);
            }
            else if (game.IsEnd || game.cperiod > 4)
            {
                document.GetElementById("away-timeout-r2-c2").ClassList.Add("double-strikeout");
            }

            //2.sor 3.cella
            if (awayQ34Timeouts.Count > 2 || (HasExtraAtQ34_away && awayQ34Timeouts.Count > 1))
            {
                setCellTimeout(ref document, "away-timeout-r2-c3", HasExtraAtQ34_away ? awayQ34Timeouts[1] : awayQ34Timeouts[2]);
            }
            else if (game.IsEnd || game.cperiod > 4)
            {
                document.GetElementById("away-timeout-r2-c3").ClassList.Add("double-strikeout");
            }

            var awayOTT1Timeouts = game.awayEvents.Where(a => a.type_id == RPConst.TYPES.TIMEOUT && a.sectionIndex == 5).ToList();

            //3.sor 1.cella
            if (awayOTT1Timeouts.Count > 0)
            {
                setCellTimeout(ref document, "away-timeout-r3-c1", awayOTT1Timeouts[0]);
            }
            else if (game.IsEnd || game.cperiod > 5)
            {
                document.GetElementById("away-timeout-r3-c1").ClassList.Add("double-strikeout");
            }

            var awayOTT2Timeouts = game.awayEvents.Where(a => a.type_id == RPConst.TYPES.TIMEOUT && a.sectionIndex == 6).ToList();

            //3.sor 2.cella
            if (awayOTT2Timeouts.Count > 0)
            {
                setCellTimeout(ref document, "away-timeout-r3-c2", awayOTT2Timeouts[0]);
            }
            else if (game.IsEnd || game.cperiod > 6)
            {
                document.GetElementById("away-timeout-r3-c2").ClassList.Add("double-strikeout");
            }

            var awayOTTsTimeouts = game.awayEvents.Where(a => a.type_id == RPConst.TYPES.TIMEOUT && a.sectionIndex > 6).ToList();

            //3.sor 3.cella
            if (awayOTTsTimeouts.Count > 0)
            {
                setCellTimeout(ref document, "away-timeout-r3-c3", awayOTTsTimeouts[0]);
            }
            else if (game.IsEnd || game.cperiod > 7)
            {
                document.GetElementById("away-timeout-r3-c3").ClassList.Add("double-strikeout");
            }
        }

        /// <summary>
        /// Writes the running score. Each scoring event takes one row, found by class
        /// ev-{block}-{row}, and row cells 0 to 4 hold home jersey, home total, minute, away jersey
        /// and away total. The block is (section − 1) / 2 + 1, capped at 3, plus extraSectionAdd
        /// after a block runs out of rows. extraSection is the row number within the block. The
        /// totals p_home_value and p_away_value keep growing across all sections.
        /// </summary>
        private static void printEvents(ref IHtmlDocument document, RPGame game)
        {
            int max = 0;
            // With no events, max stays 0 and the section loop does not run.
            if (game.events.Count > 0)
            {
                max = game.events.Max(a => a.sectionIndex);
            }
            int p_home_value = 0;
            int p_away_value = 0;
            // Ordered by globalMinute, then sort, then date. This order decides which scoring
            // events count as the game's last.
            List<RPEvent> all = game.events.OrderBy(a => a.globalMinute).ThenBy(a => a.sort).ThenBy(a => a.date).ToList();
            // The game's last positive score for each team. Once the game has ended, that row's
            // total cell gets border-bottom.
            RPEvent lastHomeScore = all.LastOrDefault(a => a.type_id == RPConst.TYPES.SCORE && a.value > 0 && a.isHome);
            RPEvent lastAwayScore = all.LastOrDefault(a => a.type_id == RPConst.TYPES.SCORE && a.value > 0 && !a.isHome);

            // extraSection is the next free row in the current block, and extraSectionAdd is 1
            // after overflow into the next block. Both carry from one section to the next.
            int extraSection = 1;
            int extraSectionAdd = 0;
            for (int section = 1; section <= max; section++)
            {
                // At sections 1, 3 and 5 the row counter restarts at 1, unless the previous block
                // overflowed. Sections 1 and 5 also clear the overflow flag.
                if (section == 1 || section == 3 || section == 5)
                {
                    if (extraSectionAdd == 0)
                    {
                        extraSection = 1;
                    }
                    // At section 3 the flag is kept here so that an overflowed first half keeps
                    // counting rows. The half-time block below then clears it.
                    if (section != 3)
                    {
                        extraSectionAdd = 0;
                    }
                }

                if (section == 3)
                {
                    // The half-time summary goes into block 2 without the overflow offset. After a
                    // normal first half that is ev-2-1; after an overflow it is the next free row
                    // of block 2.
                    int sect = (section - 1) / 2 + 1;
                    if (sect > 3)
                    {
                        sect = 3;
                    }
                    // The summary row must exist with at least five cells, because cells 0, 1, 3
                    // and 4 are indexed directly.
                    var sectionEnds = document.GetElementsByClassName("ev-" + sect + "-" + extraSection).ToList();
                    sectionEnds.ForEach(a => a.ClassList.Add("period2"));
                    // Shows both totals at half-time, including any KANGO or U11 extra points
                    // added after section 2, with - in the jersey cells.
                    sectionEnds[1].InnerHtml = p_home_value.ToString();
                    sectionEnds[4].InnerHtml = p_away_value.ToString();
                    sectionEnds[0].InnerHtml = "-";
                    sectionEnds[3].InnerHtml = "-";
                    // Gives the summary row a 3 px bottom border; setting style replaces any
                    // inline style the cells had.
                    sectionEnds.ForEach(obj => obj.SetAttribute("style", "border-bottom: 3px solid black"));
                    extraSectionAdd = 0;
                    extraSection++;
                }

                // Regular events of this section only. HALF_EXTRA and AFTER_HALF_EXTRA events are
                // handled separately after section 2.
                List<RPEvent> _all = game.events.Where(a => a.sectionIndex == section &&
                a.section_index != RPConst.GAME_SECTION.HALF_EXTRA &&
                a.section_index != RPConst.GAME_SECTION.AFTER_HALF_EXTRA)
                .OrderBy(a => a.globalMinute).ThenBy(a => a.sort).ThenBy(a => a.date).ToList();

                // The team's last positive score in this section; its running total is drawn
                // circled.
                RPEvent _home2PointLast = _all.LastOrDefault(a => a.type_id == RPConst.TYPES.SCORE && a.value > 0 && a.isHome);
                RPEvent _away2PointLast = _all.LastOrDefault(a => a.type_id == RPConst.TYPES.SCORE && a.value > 0 && !a.isHome);

                // The team's last score event of any value in this section. IndexOf gives −1 when
                // there is none, and the larger of the two indexes marks the section's last
                // scoring row.
                RPEvent _homePointLast = _all.LastOrDefault(a => a.type_id == RPConst.TYPES.SCORE && a.isHome);
                RPEvent _awayPointLast = _all.LastOrDefault(a => a.type_id == RPConst.TYPES.SCORE && !a.isHome);


                var homeLastIndex = _all.IndexOf(_homePointLast);
                var awayLastIndex = _all.IndexOf(_awayPointLast);

                var last2pointIndex = homeLastIndex > awayLastIndex ? homeLastIndex : awayLastIndex;

                RPPlayer powerPlayer = null;
                int powerPlayerNumber = -1;

                bool powerPlayerisNew = false;
                // e counts from 1, so every access uses e − 1.
                for (int e = 1; e <= _all.Count; e++)
                {
                    // Non-score events take no row. They also end any one-point run, so the next
                    // score shows its jersey again.
                    if (_all[e - 1].type_id != RPConst.TYPES.SCORE)
                    {
                        //Event type not Score
                        powerPlayerisNew = false;
                        continue;
                    }

                    //pontszám(1,2,3 pont)
                    if (_all[e - 1].value > 1)
                    {
                        //2 és 3 PONTOS,
                        powerPlayerisNew = false;
                    }

                    // From here on, each score event fills one row and then advances extraSection.
                    var ev = _all[e - 1];

                    // Sections 1 and 2 use block 1, sections 3 and 4 use block 2, and every later
                    // section uses block 3.
                    int _index = ((section - 1) / 2 + 1);
                    if (_index > 3)
                    {
                        _index = 3;
                    }
                    var sp = document.GetElementsByClassName("ev-" + (_index + extraSectionAdd) + "-" + extraSection).ToList();

                    // When the current block has no free row, writing moves to the first row of
                    // the next block. For example, after block 1 is full, the next event goes to
                    // ev-2-1. That fallback row must exist, because the indexes below are not
                    // guarded.
                    if (sp.Count == 0)
                    {
                        extraSectionAdd = 1;
                        extraSection = 1;
                        sp = document.GetElementsByClassName("ev-" + (_index + extraSectionAdd) + "-" + extraSection).ToList();
                    }

                    // Colour class from the event's own sectionIndex2, added to every cell of the
                    // row.
                    sp.ForEach(a => a.ClassList.Add("period" + ev.sectionIndex2));
                    var _threeScore = _all[e - 1].subType_id == RPConst.SUBTYPES.THREE_SCORE;

                    var isLast = false;

                    // The minute cell is written only when the minute differs from the last one
                    // written, despite the name powerPlayerNumber. Two scores at minute 12 show 12
                    // only on the first row. A new minute also clears powerPlayer, so the jersey
                    // is shown again.
                    if (powerPlayerNumber != ev.minute)
                    {
                        // A row with fewer than three cells skips the minute without stopping the
                        // loop.
                        try
                        {
                            sp[2].InnerHtml = ev.minute.ToString();
                        }
                        catch (Exception exx)
                        {
                        }
                        powerPlayerNumber = ev.minute;
                        powerPlayer = null;
                    }

                    // Only positive values change the totals. A value of 0 adds nothing and shows
                    // - in the total cell.
                    if (ev.isHome && ev.value > 0)
                    {
                        p_home_value += ev.value;
                        if (_home2PointLast != null && _home2PointLast == ev)
                        {
                            isLast = true;
                        }
                    }
                    else if (ev.value > 0)
                    {
                        p_away_value += ev.value;
                        if (_away2PointLast != null && _away2PointLast == ev)
                        {
                            isLast = true;
                        }
                    }

                    // The jersey is left out only when the same player (same identifier and team)
                    // scores again in the same minute right after a one-point score. The second of
                    // two free throws shows no number. Every score event needs a player here.
                    if (powerPlayer == null || powerPlayer.identifier != ev.player.identifier || powerPlayer.team_id != ev.player.team_id || !powerPlayerisNew)
                    {
                        powerPlayer = ev.player;
                        if (_threeScore)
                        {
                            // Three-point scores show the jersey circled.
                            sp[ev.isHome ? 0 : 3].InnerHtml = "<div class=\"circle-border period" + ev.sectionIndex2 + "\">" + WebUtility.HtmlEncode(ev.player._jersey) + "</div>";
                        }
                        else
                        {
                            sp[ev.isHome ? 0 : 3].InnerHtml = WebUtility.HtmlEncode(ev.player._jersey);
                        }
                    }

                    // Marks the row as part of a one-point run, which the next event's jersey test
                    // reads, and adds the one-point class to the total cell.
                    if (ev.subType_id == RPConst.SUBTYPES.ONE_SCORE || ev.subType_id == RPConst.SUBTYPES.ONEPLUS_SCORE)
                    {
                        powerPlayerisNew = true;
                        sp[ev.isHome ? 1 : 4].ClassList.Add("one-point-stream-left");
                    }

                    //utolsó 2 pontos
                    if (isLast)
                    {
                        // The team's last positive score in the section shows its total circled.
                        // This takes precedence over the plain total and the - for zero.
                        sp[ev.isHome ? 1 : 4].InnerHtml = "<div class=\"circle-border period" + ev.sectionIndex2 + "\">" + (ev.isHome ? p_home_value : p_away_value) + "</div>";
                    }
                    else if (ev.value == 0)
                    {
                        // A zero-value score event shows - instead of a total.
                        sp[ev.isHome ? 1 : 4].InnerHtml = "-";
                    }
                    else
                    {
                        sp[ev.isHome ? 1 : 4].InnerHtml = (ev.isHome ? p_home_value : p_away_value).ToString();
                    }

                    // Only after the game has ended do the game's last scoring rows get
                    // border-bottom on their total cells.
                    if (game.IsEnd)
                    {
                        if (lastHomeScore == ev || lastAwayScore == ev)
                        {
                            sp[ev.isHome ? 1 : 4].ClassList.Add("border-bottom");
                        }
                    }

                    // The section's last scoring row gets a 3 px underline once the game's current
                    // section_index is past the event's. A section that is still being played is
                    // left open.
                    if (e - 1 == last2pointIndex && game.csection_index > ev.section_index)
                    {
                        sp.ForEach(obj => obj.SetAttribute("style", "border-bottom: 3px solid black"));
                    }

                    // Every score event uses up a row, including the jersey-less rows of a
                    // one-point run.
                    extraSection++;

                }

                // For KANGO and U11 matches, after the regular section-2 rows, the half-extra
                // events are written on. They continue in the current block, and their points
                // count toward the running totals.
                if (game.matchType == RPConst.MATCH_TYPE.KANGO || game.matchType == RPConst.MATCH_TYPE.U11)
                {
                    if (section == 2)
                    {
                        int _home_value = 0;
                        int _away_value = 0;
                        // All HALF_EXTRA and AFTER_HALF_EXTRA events, not only scores, are ordered
                        // by section_index, then sort, then date.
                        List<RPEvent> extrapp = game.events.Where(a => a.section_index == RPConst.GAME_SECTION.HALF_EXTRA || a.section_index == RPConst.GAME_SECTION.AFTER_HALF_EXTRA)
                    .OrderBy(a => a.section_index).ThenBy(a => a.sort).ThenBy(a => a.date).ToList();

                        // With section fixed at 2, this is always block 1; extraSectionAdd moves
                        // it to block 2 after an overflow.
                        int sect = (section - 1) / 2 + 1;

                        // Each extra event takes one row. There is no overflow fallback, so the
                        // rows must exist.
                        for (int e2 = 0; e2 < extrapp.Count; e2++)
                        {
                            RPEvent ev2 = extrapp[e2];


                            // No minute cell is written for extra events.
                            var sp = document.GetElementsByClassName("ev-" + (sect + extraSectionAdd) + "-" + extraSection).ToList();

                            // The jersey is written on every row, from jersey rather than _jersey,
                            // and the player must be set.
                            sp[ev2.isHome ? 0 : 3].InnerHtml = WebUtility.HtmlEncode(ev2.player.jersey);

                            if (ev2.isHome && ev2.value > 0)
                            {
                                p_home_value += ev2.value;
                                _home_value += ev2.value;
                            }
                            else if (ev2.value > 0)
                            {
                                p_away_value += ev2.value;
                                _away_value += ev2.value;
                            }

                            if (ev2.value == 0)
                            {
                                sp[ev2.isHome ? 1 : 4].InnerHtml = "-";
                            }
                            else
                            {
                                sp[ev2.isHome ? 1 : 4].InnerHtml = (ev2.isHome ? p_home_value : p_away_value).ToString();
                            }

                            // Only the last extra row gets the 3 px underline.
                            if ((e2 + 1) == extrapp.Count)
                            {
                                sp.ForEach(obj => obj.SetAttribute("style", "border-bottom: 3px solid black"));
                            }
                            // Advances to the next row so the extra-only totals row follows
                            // directly.
                            extraSection++;
                        }


                        //ext egyenlőség kiiratása
                        {
                            // The row after the extra scores, in the same block, shows each team's
                            // extra-only total, or "-" if it is zero, and the half-time summary
                            // follows it. It is skipped when that row is missing.
                            var _extra = document.GetElementsByClassName("ev-" + (sect + extraSectionAdd) + "-" + extraSection).ToList();
                            if (_extra.Count > 0)
                            {
                                _extra[1].InnerHtml = "<div class=\"circle-border period2\">" + (_home_value != 0 ? _home_value.ToString() : "-") + "</div>";
                                _extra[4].InnerHtml = "<div class=\"circle-border period2\">" + (_away_value != 0 ? _away_value.ToString() : "-") + "</div>";
                                extraSection++;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hides the web view and shows pBar while createPDF runs. After a further 1000 ms it loads
        /// the returned HTML, not the PDF file, into pdfView.
        /// </summary>
        private async void generateSheetImage()
        {
            pdfView.IsVisible = false;
            pBar.IsVisible = true;
            // Runs createPDF on the stored game, which also sets game.pdfLocation for
            // OpenPDF_Clicked.
            string ret = await createPDF(game);
            await Task.Delay(1000);
            pBar.IsVisible = false;
            pdfView.IsVisible = true;
            pdfView.Source = new HtmlWebViewSource { Html = ret };
        }

        /// <summary>
        /// Closes every open popup without awaiting it. Handle_Clicked below does the same.
        /// </summary>
        private void Close(object sender, EventArgs e)
        {
            Application.Current.MainPage.Navigation.PopAllPopupAsync(true);
        }

        private void Handle_Clicked(object sender, EventArgs e)
        {
            Application.Current.MainPage.Navigation.PopAllPopupAsync(true);
        }

        /// <summary>
        /// Closes the popups first, then hands over the PDF at game.pdfLocation, which is set only
        /// after createPDF finishes.
        /// </summary>
        private async void OpenPDF_Clicked(object sender, EventArgs e)
        {
            await Application.Current.MainPage.Navigation.PopAllPopupAsync(true);
            // Android shares the file through Xamarin.Essentials, but only when it exists;
            // otherwise nothing happens. Other platforms pass the path to IPDF.openPDF.
            if (Device.RuntimePlatform == Device.Android)
            {
                if (File.Exists(game.pdfLocation))
                {
                    await Share.RequestAsync(new ShareFileRequest
                    {
                        Title = "PDF",
                        File = new ShareFile(game.pdfLocation)
                    });
                }
            }
            else
            {
                DependencyService.Get<IPDF>().openPDF(game.pdfLocation);
            }
        }

        /// <summary>
        /// Raises NextClicked directly, so a handler must be attached before this control is used.
        /// </summary>
        private async void NextPage(object sender, EventArgs e)
        {
            NextClicked.Invoke(this, e);
        }
    }
}
