// The start that stands in for the phone platform: what the screen shows, as text, and what on it can be touched.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using PanCardView;
using Xamarin.Forms;

namespace LandeVel.Host
{
    /// <summary>Something on the screen that a finger can tap.</summary>
    sealed class Target
    {
        /// <summary>
        /// The text shown for the target: label or button text, an image file name, or the joined
        /// line of a list row.
        /// </summary>
        public string Name;
        /// <summary>
        /// The 1-based number of the list row the target sits in, or 0 when it is outside any row.
        /// </summary>
        public int Row;
        /// <summary>
        /// True only for the whole-row target that WalkList adds after the row's contents.
        /// </summary>
        public bool IsRow;
        /// <summary>
        /// Performs the touch: a button click, a toolbar activation, the view's tap gestures, or a
        /// row tap sent to its list.
        /// </summary>
        public Action Tap;
    }

    /// <summary>A list row in sight.</summary>
    sealed class Row
    {
        public ListView List;
        /// <summary>
        /// Position in the list's TemplatedItems, passed back to the list when the row is tapped.
        /// </summary>
        public int Index;
        public Cell Cell;
    }

    /// <summary>
    /// One look at the screen: the page shown (title, tabs, toolbar, content, list rows in sight),
    /// the top popup, and what can be tapped, typed into, toggled, tabbed or swiped.
    /// </summary>
    sealed class Snapshot
    {
        /// <summary>List rows in sight at once, as on a phone screen.</summary>
        public const int RowsInSight = 10;

        /// <summary>
        /// The printed screen, one element per line.
        /// </summary>
        readonly StringBuilder _text = new StringBuilder();
        /// <summary>
        /// Gives the index of the first row in sight for a list; WalkList clamps the value to the
        /// list's range.
        /// </summary>
        readonly Func<ListView, int> _scroll;
        /// <summary>
        /// Non-null while a list row is being walked; Line then collects into it, so the whole row
        /// prints as one joined line.
        /// </summary>
        List<string> _row;

        /// <summary>
        /// Touchable things in screen order, including rows and the buttons inside them.
        /// </summary>
        public readonly List<Target> Targets = new List<Target>();
        /// <summary>Entries, editors, search bars and sliders, in screen order, with the name shown.</summary>
        public readonly List<Tuple<View, string>> Inputs = new List<Tuple<View, string>>();
        /// <summary>
        /// Each switch paired with its label text, or with its StyleId when no label is found.
        /// </summary>
        public readonly List<Tuple<Switch, string>> Switches = new List<Tuple<Switch, string>>();
        /// <summary>
        /// One entry per tab across every tabbed page in the chain; a tab's position here, counted
        /// from 1, is the number printed before its title.
        /// </summary>
        public readonly List<Tuple<MultiPage<Page>, Page>> Tabs = new List<Tuple<MultiPage<Page>, Page>>();
        /// <summary>
        /// Each cards view's position, counted from 1, is the number printed in its "&lt;cards n:
        /// …&gt;" line.
        /// </summary>
        public readonly List<CardsView> Cards = new List<CardsView>();
        public readonly List<ListView> Lists = new List<ListView>();
        /// <summary>
        /// Numbered, touchable rows; unlike RowsInView, this list is cleared when a popup is open.
        /// </summary>
        public readonly List<Row> Rows = new List<Row>();

        /// <summary>Every row in sight, also under a popup (they are sent ItemAppearing).</summary>
        public readonly List<Row> RowsInView = new List<Row>();

        public Snapshot(IReadOnlyList<Page> chain, Page popup, Func<ListView, int> scroll)
        {
            _scroll = scroll;
            // The top page of the chain is the one shown; the title comes from the navigation
            // bar's current page if it shows a bar, otherwise from the top page, giving, for
            // example, "=== MainPage: Home ===".
            var page = chain.Last();
            var nav = chain.OfType<NavigationPage>().LastOrDefault();
            var barPage = nav?.CurrentPage;
            var title = barPage != null && NavigationPage.GetHasNavigationBar(barPage) ? barPage.Title : page.Title;
            Line($"=== {page.GetType().Name}{(string.IsNullOrWhiteSpace(title) ? "" : ": " + title)} ===");

            foreach (var tabbed in chain.OfType<MultiPage<Page>>())
            {
                // Select is lazy; the ToList below runs it, so the Tabs entries are added and
                // numbered as the line is built.
                var tabs = tabbed.Children.Select(child =>
                {
                    Tabs.Add(Tuple.Create(tabbed, child));
                    var name = $"{Tabs.Count} {child.Title}";
                    return child == tabbed.CurrentPage ? $"[{name}]" : name;
                });
                Line("tabs: " + string.Join("  ", tabs.ToList()));
            }

            // Toolbar items come from the bar's current page and every page after it; with no
            // NavigationPage in the chain, SkipWhile skips every page and no toolbar prints.
            var items = chain.SkipWhile(p => p != barPage).SelectMany(p => p.ToolbarItems).ToList();
            if (items.Count > 0 && (barPage == null || NavigationPage.GetHasNavigationBar(barPage)))
                Line("toolbar: " + string.Join(" ", items.Select(item =>
                {
                    // An item without text is named after its icon file, which may be null.
                    var name = string.IsNullOrWhiteSpace(item.Text) ? ImageName(item.IconImageSource) : item.Text;
                    // Activate runs the item's Clicked handlers and Command, as a tap on the item
                    // would.
                    Targets.Add(new Target { Name = name, Tap = ((IMenuItemController)item).Activate });
                    return $"[{name}]";
                }).ToList()));

            // The title view prints before the page content, as it sits above it.
            if (barPage != null && NavigationPage.GetTitleView(barPage) is View titleView)
                Walk(titleView, null, 0);
            // Only a ContentPage has its content walked; other page kinds show only their title,
            // tabs and toolbar.
            if (page is ContentPage content && content.Content != null)
                Walk(content.Content, null, 0);

            if (popup != null)
            {
                // The popup covers the page: only what it shows can be touched.
                Targets.Clear();
                Inputs.Clear();
                Switches.Clear();
                Tabs.Clear();
                Cards.Clear();
                Lists.Clear();
                Rows.Clear();
                // The page's text stays printed above this line; only the lists of things to touch
                // were reset.
                Line($"--- popup {popup.GetType().Name}{(string.IsNullOrWhiteSpace(popup.Title) ? "" : ": " + popup.Title)} ---");
                if (popup is ContentPage popupContent && popupContent.Content != null)
                    Walk(popupContent.Content, null, 0);
            }
        }

        public string Text => _text.ToString();

        void Line(string text)
        {
            // Inside a row the text is collected for joining; otherwise it goes straight to the
            // screen text.
            if (_row != null)
                _row.Add(text);
            else
                _text.AppendLine(text);
        }

        /// <summary>Prints a visible element and notes what on it can be touched; tapOwner is the nearest view with a tap gesture.</summary>
        void Walk(Element element, View tapOwner, int row)
        {
            // An invisible element is skipped together with everything inside it.
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
            {
                // Every element below this view takes it as the tap owner, so a label inside it
                // becomes a target that fires this view's gestures.
                tapOwner = view;
                if (!(view is Label) && !HasText(view))
                {
                    // A tappable view with no visible text prints as one target, named after its
                    // image, its first image inside, its StyleId or its type name, and its
                    // children are not walked.
                    var name = view is Image image ? ImageName(image.Source) : FirstImageName(view) ?? view.StyleId ?? view.GetType().Name;
                    Tappable(name, view, row);
                    return;
                }
            }

            switch (element)
            {
                case Label label:
                    var text = LabelText(label);
                    // The label of a switch or a field is printed with it.
                    if (string.IsNullOrWhiteSpace(text) || label.Parent is Layout<View> parent
                        && (parent.Children.OfType<Switch>().Any(s => SwitchLabel(s) == label) || parent.Children.Any(v => FieldLabel(v) == label)))
                        return;
                    // Under a tap owner the label becomes a target; otherwise it is plain text.
                    if (tapOwner != null)
                        Tappable(text, tapOwner, row);
                    else
                        Line(text);
                    return;
                case Button button:
                    // Named by its text, else by its image file, else by its StyleId, so the name
                    // can be null.
                    var buttonName = string.IsNullOrWhiteSpace(button.Text) ? ImageName(button.ImageSource) ?? button.StyleId : button.Text;
                    Line($"[{buttonName}]{(button.IsEnabled ? "" : " (disabled)")}");
                    // A disabled button is still listed as a target; Tap calls SendClicked on it
                    // as for any other button.
                    Targets.Add(new Target { Name = buttonName, Row = row, Tap = button.SendClicked });
                    return;
                case ImageButton imageButton:
                    var imageName = ImageName(imageButton.Source) ?? imageButton.StyleId;
                    Line($"[{imageName}]");
                    Targets.Add(new Target { Name = imageName, Row = row, Tap = imageButton.SendClicked });
                    return;
                case InputView input when input is Entry || input is Editor || input is SearchBar:
                    // A password shows one asterisk per character, so "abc" prints as "***".
                    var shown = input is Entry entry && entry.IsPassword ? new string('*', input.Text?.Length ?? 0) : input.Text;
                    // Field numbers the input, giving, for example, "<1 Email: text>".
                    Line($"<{Field(input)}: {shown}>");
                    return;
                case Switch toggle:
                    var switchLabel = SwitchLabel(toggle) is Label near ? LabelText(near) : toggle.StyleId;
                    Switches.Add(Tuple.Create(toggle, switchLabel));
                    Line($"({(toggle.IsToggled ? "on" : "off")}) {switchLabel}");
                    return;
                case Slider slider:
                    // With the "0.#" format a value of 7.04 prints as "7", and 2.5 of 10 as "2.5
                    // of 10".
                    Line($"<{Field(slider)}: {slider.Value:0.#} of {slider.Maximum:0.#}>");
                    return;
                case ProgressBar progress:
                    // Progress runs from 0 to 1, so 0.456 prints as "46%".
                    Line($"<progress {progress.Progress * 100:0}%>");
                    return;
                case ActivityIndicator indicator:
                    // A stopped indicator prints nothing.
                    if (indicator.IsRunning)
                        Line("(loading)");
                    return;
                case WebView web:
                    Line("<web> " + WebText(web.Source));
                    return;
                case ListView list:
                    WalkList(list, row);
                    return;
                case CardsView cards:
                    Cards.Add(cards);
                    // A null ItemsSource counts as 0 cards, and SelectedIndex is shown from 1, as
                    // in "<cards 1: 3 of 5>".
                    var count = cards.ItemsSource?.Cast<object>().Count() ?? 0;
                    Line($"<cards {Cards.Count}: {cards.SelectedIndex + 1} of {count}>");
                    if (cards.Content != null)
                        Walk(cards.Content, tapOwner, row);
                    return;
            }

            // Layouts and other containers recurse into a copy of their logical children.
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                Walk(child, tapOwner, row);
        }

        void WalkList(ListView list, int row)
        {
            Lists.Add(list);
            var items = list.TemplatedItems;
            // For 25 items and a scroll of 30, the first row is 24; an empty list gives Min(x,
            // -1), which Max raises to 0, so first and end are both 0.
            var first = Math.Max(0, Math.Min(_scroll(list), items.Count - 1));
            // end is exclusive, so at most RowsInSight rows are shown.
            var end = Math.Min(items.Count, first + RowsInSight);
            // The header shows only at the top, and the footer only once the last row is in sight.
            if (first == 0 && list.Header is View header)
                Walk(header, null, row);
            for (int i = first; i < end; i++)
            {
                var cell = items[i];
                var entry = new Row { List = list, Index = i, Cell = cell };
                RowsInView.Add(entry);
                Rows.Add(entry);
                // Numbers run on across every list on the screen, so a second list continues after
                // the first one's rows.
                var number = Rows.Count;
                // Saving the outer buffer lets a list nested inside a row collect its own lines
                // and then hand its joined line back.
                var outer = _row;
                _row = new List<string>();
                WalkCell(cell, number);
                var line = string.Join(" | ", _row);
                _row = outer;
                // Prints, for example, "3. Title | 01/02/2020".
                Line($"{number}. {line}");
                // The tap sends the row's index and cell to the list.
                Targets.Add(new Target { Name = line, Row = number, IsRow = true, Tap = () => list.NotifyRowTapped(entry.Index, entry.Cell) });
            }
            if (items.Count > RowsInSight)
                Line($"(rows {first + 1}-{end} of {items.Count}{(end < items.Count ? "; scroll for more" : "")})");
            if (end == items.Count && list.Footer is View footer)
                Walk(footer, null, row);
        }

        void WalkCell(Cell cell, int row)
        {
            switch (cell)
            {
                // A ViewCell without a View, or any cell other than a TextCell, adds nothing,
                // leaving the row line as just its number.
                case ViewCell viewCell when viewCell.View != null:
                    Walk(viewCell.View, null, row);
                    break;
                case TextCell textCell:
                    Line(textCell.Text);
                    if (!string.IsNullOrWhiteSpace(textCell.Detail))
                        Line(textCell.Detail);
                    break;
            }
        }

        void Tappable(string name, View owner, int row)
        {
            Line($"[{name}]");
            Targets.Add(new Target
            {
                Name = name,
                Row = row,
                Tap = () =>
                {
                    // Every tap gesture on the owner is fired, over a copy of the list, so a
                    // handler that changes the gestures does not break the loop.
                    foreach (var gesture in owner.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        gesture.SendTapped(owner);
                }
            });
        }

        /// <summary>
        /// True when a visible label with non-blank text lies anywhere inside; invisible branches
        /// count as empty.
        /// </summary>
        static bool HasText(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return false;
            if (element is Label label)
                return !string.IsNullOrWhiteSpace(LabelText(label));
            return ((IElementController)element).LogicalChildren.Any(HasText);
        }

        /// <summary>
        /// Depth-first search for the first Image whose source has a name; visibility is not
        /// checked here.
        /// </summary>
        static string FirstImageName(Element element)
        {
            if (element is Image image)
                return ImageName(image.Source);
            return ((IElementController)element).LogicalChildren.Select(FirstImageName).FirstOrDefault(n => n != null);
        }

        /// <summary>
        /// When FormattedText is set, its spans are joined and Text is ignored.
        /// </summary>
        public static string LabelText(Label label) =>
            label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;

        /// <summary>
        /// A file source gives its file name and a URI source its last path segment, such as
        /// "logo.png"; any other source gives null.
        /// </summary>
        public static string ImageName(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file:
                    return file.File;
                case UriImageSource uri:
                    return uri.Uri?.Segments.LastOrDefault();
                default:
                    return null;
            }
        }

        /// <summary>Notes a field and returns how it is shown: its number, then its placeholder, label or x:Name.</summary>
        string Field(View field)
        {
            // The placeholder of an Entry, an Editor or a SearchBar comes first.
            var placeholder = (field as Entry)?.Placeholder ?? (field as Editor)?.Placeholder ?? (field as SearchBar)?.Placeholder;
            // A blank placeholder gives way to the label just above the field, and then to its
            // StyleId.
            var name = !string.IsNullOrWhiteSpace(placeholder) ? placeholder : FieldLabel(field) is Label label ? LabelText(label) : field.StyleId;
            Inputs.Add(Tuple.Create(field, name));
            // The field's number is its position in Inputs, so a nameless field prints as just
            // "2", and a named one as "2 Password".
            return name == null ? Inputs.Count.ToString() : $"{Inputs.Count} {name}";
        }

        /// <summary>The label just above a field in its layout.</summary>
        static Label FieldLabel(View field)
        {
            // Only input views and sliders directly inside a Layout<View> can have a label.
            if (!(field is InputView || field is Slider) || !(field.Parent is Layout<View> layout))
                return null;
            var index = layout.Children.IndexOf(field);
            // The label must sit directly before the field, be visible and have non-blank text.
            return index > 0 && layout.Children[index - 1] is Label label && label.IsVisible && !string.IsNullOrWhiteSpace(LabelText(label)) ? label : null;
        }

        /// <summary>The label beside a switch: the nearest Label before it in its layout, else any Label there.</summary>
        static Label SwitchLabel(Switch toggle)
        {
            if (!(toggle.Parent is Layout<View> layout))
                return null;
            var index = layout.Children.IndexOf(toggle);
            // The children before the switch are read nearest first, and then those after it, so
            // in [Label A, Label B, Switch, Label C] the label is B; visibility is not checked.
            return layout.Children.Take(index).Reverse().Concat(layout.Children.Skip(index + 1)).OfType<Label>().FirstOrDefault();
        }

        /// <summary>The text a web page shows: the HTML without its head and tags.</summary>
        public static string WebText(WebViewSource source)
        {
            switch (source)
            {
                case HtmlWebViewSource html when html.Html != null:
                    // Head, script and style blocks are removed across lines, with the shortest
                    // match, each replaced by a space.
                    var text = Regex.Replace(html.Html, "<head.*?</head>|<script.*?</script>|<style.*?</style>", " ", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    // Tags are stripped before entities are decoded, so "&lt;b&gt;" survives as
                    // the text "<b>" and "&amp;" becomes "&".
                    text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", " "));
                    // Runs of whitespace, including those left by removed tags, collapse to single
                    // spaces.
                    return Regex.Replace(text, @"\s+", " ").Trim();
                case UrlWebViewSource url:
                    return url.Url;
                default:
                    // A null Html, or any other source, gives empty text.
                    return "";
            }
        }
    }
}
