// Stand-in for the tablet's screen: what Xamarin.Forms' platform would draw, written as text, and
// the elements a touch would reach.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using dotMorten.Xamarin.Forms;
using IntelliAbb.Xamarin.Controls;
using Rg.Plugins.Popup.Services;
using SignaturePad.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZenneBex.Host
{
    /// <summary>
    /// One visible element with the text it shows; Row is set for an element inside a list row.
    /// </summary>
    public class Shown
    {
        public Element Element;
        public string Name;
        public string Text;
        public Cell Cell;
        public ListView List;
        public int Row = -1;
    }

    public static class Screen
    {
        /// <summary>
        /// The page the person sees: the top popup, else the top modal, else the navigation
        /// page's current page.
        /// </summary>
        public static Page Visible()
        {
            var popups = PopupNavigation.Instance.PopupStack;
            return popups.Count > 0 ? popups[popups.Count - 1] : Underneath();
        }

        /// <summary>
        /// The visible page leaving popups aside.
        /// </summary>
        public static Page Underneath()
        {
            Page main = Application.Current?.MainPage;
            if (main == null)
            {
                return null;
            }
            var modals = main.Navigation.ModalStack;
            return Leaf(modals.Count > 0 ? modals[modals.Count - 1] : main);
        }

        public static Page Leaf(Page page)
        {
            while (page is IPageContainer<Page> container && container.CurrentPage != null)
            {
                page = container.CurrentPage;
            }
            return page;
        }

        /// <summary>
        /// Every page that is on a stack, so that alerts raised from any of them reach the host.
        /// </summary>
        public static IEnumerable<Page> AllPages()
        {
            Page main = Application.Current?.MainPage;
            if (main == null)
            {
                yield break;
            }
            yield return main;
            foreach (var page in main.Navigation.NavigationStack.Concat(main.Navigation.ModalStack))
            {
                yield return page;
                foreach (var inner in page.Navigation.NavigationStack)
                {
                    yield return inner;
                }
            }
            foreach (var popup in PopupNavigation.Instance.PopupStack)
            {
                yield return popup;
            }
        }

        public static List<Shown> Elements(Page page)
        {
            var list = new List<Shown>();
            if (page != null)
            {
                Walk(page, list, null, null, -1);
            }
            return list;
        }

        private static void Walk(Element element, List<Shown> list, ListView inList, Cell cell, int row)
        {
            // Only IsVisible decides here, so an element is listed whatever its size, position or
            // scroll offset, while a phone shows only what lies in view.
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            string text = Describe(element);
            if (text != null || (!string.IsNullOrEmpty(element.StyleId) && (element is View || element is Cell)))
            {
                list.Add(new Shown { Element = element, Name = element.StyleId, Text = text, Cell = cell, List = inList, Row = row });
            }
            if (element is ListView listView)
            {
                int index = 0;
                foreach (var rowCell in Rows(listView))
                {
                    list.Add(new Shown { Element = rowCell, Text = "row " + index + ActionsOf(rowCell), Cell = rowCell, List = listView, Row = index });
                    Walk(rowCell, list, listView, rowCell, index);
                    index++;
                }
                return;
            }
            if (element is ViewCell viewCell)
            {
                if (viewCell.View != null)
                {
                    Walk(viewCell.View, list, inList, cell, row);
                }
                return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
            {
                Walk(child, list, inList, cell, row);
            }
        }

        /// <summary>
        /// Every row's cell is made and listed here, with no scrolling, while the Android list view
        /// makes cells only for the rows it brings into view.
        /// </summary>
        public static List<Cell> Rows(ListView listView)
        {
            var rows = new List<Cell>();
            var items = ((ITemplatedItemsView<Cell>)listView).TemplatedItems;
            if (listView.IsGroupingEnabled)
            {
                for (int g = 0; g < items.Count; g++)
                {
                    var group = items.GetGroup(g);
                    for (int i = 0; i < group.Count; i++)
                    {
                        rows.Add(group[i]);
                    }
                }
            }
            else
            {
                for (int i = 0; i < items.Count; i++)
                {
                    rows.Add(items[i]);
                }
            }
            return rows;
        }

        private static string ActionsOf(Cell cell)
        {
            return cell.ContextActions.Count == 0 ? "" : "  actions: " + string.Join(", ", cell.ContextActions.Select(a => a.Text));
        }

        /// <summary>
        /// The text an element shows, or null when it shows none of its own.
        /// </summary>
        public static string Describe(Element element)
        {
            switch (element)
            {
                case Label label:
                    return Quote(label.FormattedText != null ? label.FormattedText.ToString() : label.Text) + Tappable(label);
                case Button button:
                    return "[" + button.Text + "]";
                case Entry entry:
                    return "entry " + (string.IsNullOrEmpty(entry.Text) ? "(" + entry.Placeholder + ")" : Quote(entry.IsPassword ? new string('*', entry.Text.Length) : entry.Text));
                case Editor editor:
                    return "editor " + Quote(editor.Text);
                case Picker picker:
                    return "picker " + (picker.Title != null ? "(" + picker.Title + ") " : "") + "{" + string.Join(" | ", picker.Items) + "} selected: " + (picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "-");
                case DatePicker date:
                    return "date " + date.Date.ToString("yyyy-MM-dd");
                case TimePicker time:
                    return "time " + time.Time.ToString(@"hh\:mm");
                case Checkbox checkbox:
                    return checkbox.IsChecked ? "[x]" : "[ ]";
                case Switch toggle:
                    return toggle.IsToggled ? "switch on" : "switch off";
                case AutoSuggestBox suggest:
                    return "suggest " + (string.IsNullOrEmpty(suggest.Text) ? "(" + suggest.PlaceholderText + ")" : Quote(suggest.Text)) + (suggest.ItemsSource != null && suggest.ItemsSource.Count > 0 ? " {" + string.Join(" | ", suggest.ItemsSource.Cast<object>()) + "}" : "");
                case SignaturePadView pad:
                    return "signature pad" + (pad.IsBlank ? " (blank)" : " (signed)");
                case ActivityIndicator busy:
                    return busy.IsRunning ? "(working...)" : null;
                case Image image:
                    return "image " + SourceOf(image.Source) + Tappable(image);
                case WebView web:
                    return "web " + HtmlFile(web);
                case TextCell textCell:
                    return Quote(textCell.Text) + (string.IsNullOrEmpty(textCell.Detail) ? "" : " " + Quote(textCell.Detail));
                case View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().Any() && !string.IsNullOrEmpty(view.StyleId):
                    return "(tap)";
            }
            return null;
        }

        private static string Tappable(View view)
        {
            return view.GestureRecognizers.OfType<TapGestureRecognizer>().Any() ? " (tap)" : "";
        }

        private static string Quote(string text)
        {
            return "\"" + (text ?? "").Replace("\n", "\\n") + "\"";
        }

        private static string SourceOf(ImageSource source)
        {
            switch (source)
            {
                case null: return "(none)";
                case FileImageSource file: return file.File;
                case UriImageSource uri: return uri.Uri?.ToString();
                default: return "(" + source.GetType().Name + ")";
            }
        }

        /// <summary>
        /// A web view's HTML is written to a file, whose path stands for the page it shows.
        /// </summary>
        private static string HtmlFile(WebView web)
        {
            switch (web.Source)
            {
                case HtmlWebViewSource html:
                    string path = Path.Combine(Path.GetTempPath(), "ZenneBex", "web-" + (web.StyleId ?? "view") + ".html");
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllText(path, html.Html ?? "");
                    return path;
                case UrlWebViewSource url:
                    return url.Url;
                default:
                    return "(empty)";
            }
        }

        public static string Render(Page page, IEnumerable<object> dialogs)
        {
            var text = new StringBuilder();
            text.AppendLine("== " + (page == null ? "(no page)" : page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? "" : " \"" + page.Title + "\"")));
            foreach (var shown in Elements(page))
            {
                string indent = shown.Row >= 0 && !(shown.Element is Cell) ? "    " : "  ";
                text.AppendLine(indent + (string.IsNullOrEmpty(shown.Name) ? "" : shown.Name + ": ") + (shown.Text ?? ""));
            }
            foreach (var dialog in dialogs)
            {
                switch (dialog)
                {
                    case AlertArguments alert:
                        text.AppendLine("!! alert: " + alert.Title + " / " + alert.Message?.Replace("\n", " ") + "  buttons: " + string.Join(", ", new[] { alert.Accept, alert.Cancel }.Where(b => b != null)));
                        break;
                    case ActionSheetArguments sheet:
                        text.AppendLine("!! action sheet: " + sheet.Title + "  buttons: " + string.Join(", ", (sheet.Buttons ?? new string[0]).Concat(new[] { sheet.Destruction, sheet.Cancel }).Where(b => b != null)));
                        break;
                }
            }
            return text.ToString();
        }
    }
}
