// The start that stands in for the phone platform: starts the app and takes the user's touches as typed commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using LandeVel.DependencyServices;
using LandeVel.Helpers;
using LandeVel.Interfaces;
using LandeVel.Models;
using Plugin.LocalNotification;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace LandeVel.Host
{
    /// <summary>
    /// The phone: platform services, the app, and a text screen. Start it, read Screen(), and
    /// Do("tap Next"): each command runs on the main thread, then the phone waits until the app
    /// is idle and returns the new screen. One phone runs at a time in a process.
    /// </summary>
    public sealed class Phone
    {
        /// <summary>
        /// Returned by Run for any verb it does not know, so a mistyped command shows the whole
        /// command list instead of doing nothing.
        /// </summary>
        public const string Usage = "commands: tap <text|row> | tap <row> <text> | type <field> <text> | enter | toggle <label> | tab <name|n> | "
            + "card <n> | swipe <+1|-1> | scroll [up] | answer <choice> | back | offline | online | token <t> | "
            + "push <blogId> <postLink> <title> | notification <id> | photo [file] | wait <seconds> | show | quit";

        /// <summary>
        /// The one phone of the process. Start stops it before building the next, because Device,
        /// DependencyService, MessagingCenter and the settings are static and can serve only one
        /// app at a time.
        /// </summary>
        static Phone _current;

        /// <summary>
        /// Each phone has its own main thread, started when the phone is constructed; every touch
        /// of the app goes through it.
        /// </summary>
        readonly MainLoop _loop = new MainLoop();
        /// <summary>
        /// Alerts, action sheets and prompts the app is waiting on, oldest first. Only the main
        /// thread changes it, and the first entry is the one shown and answered.
        /// </summary>
        readonly List<object> _dialogs = new List<object>();
        /// <summary>
        /// Filled by the crash handler on the main thread and by Do's catch on the caller's thread,
        /// so every access takes the lock.
        /// </summary>
        readonly List<Exception> _errors = new List<Exception>();
        /// <summary>
        /// For each list, the index of the first row in sight. GetOrCreateValue starts it at 0, and
        /// an entry goes away with its list.
        /// </summary>
        readonly ConditionalWeakTable<ListView, StrongBox<int>> _scroll = new ConditionalWeakTable<ListView, StrongBox<int>>();
        /// <summary>
        /// The source each web view was last loaded with, so LoadWebViews loads a view again only
        /// when it is given another source.
        /// </summary>
        readonly ConditionalWeakTable<WebView, WebViewSource> _loaded = new ConditionalWeakTable<WebView, WebViewSource>();
        /// <summary>
        /// For each list, the rows in sight at the last Render, keyed by item, so appearing and
        /// disappearing are sent only for rows that change.
        /// </summary>
        readonly ConditionalWeakTable<ListView, Dictionary<object, Cell>> _cellsInView = new ConditionalWeakTable<ListView, Dictionary<object, Cell>>();
        /// <summary>
        /// The page chain as of the last Render; comparing it with the new chain tells which pages
        /// appear and which disappear.
        /// </summary>
        List<Page> _shown = new List<Page>();
        /// <summary>
        /// The field typed into last; Enter sends its completion even if the field has left the
        /// screen since.
        /// </summary>
        View _typed;

        Phone()
        {
            // Runs on the main thread. The error is kept and printed, and the loop goes on with
            // the next action, where a phone would end the app.
            _loop.Crashed += ex =>
            {
                lock (_errors)
                    _errors.Add(ex);
                Console.Error.WriteLine("[crash] " + ex);
            };
        }

        /// <summary>
        /// Set inside Start on the main thread before the first Settle.
        /// </summary>
        public App App { get; private set; }

        /// <summary>Exceptions that reached the main loop (on a phone they would end the app).</summary>
        public IReadOnlyList<Exception> Errors
        {
            // Hands out a copy, so a caller can read it while the main thread adds more.
            get
            {
                lock (_errors)
                    return _errors.ToList();
            }
        }

        /// <summary>LANDEVEL_DATA, or LandeVel in the user's local application data.</summary>
        public static string DefaultDataFolder =>
            Environment.GetEnvironmentVariable("LANDEVEL_DATA") is string folder && folder.Length > 0
                ? folder
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LandeVel");

        /// <summary>
        /// Launches the app as the phone does: platform services, the app's platform classes,
        /// apiUrl (when given) into AppSettings.ApiUrl, new App(url), start, the first page shown.
        /// A phone already running in this process is stopped first, so a second Start on the
        /// same folder is a relaunch.
        /// </summary>
        public static Phone Start(string dataFolder, string apiUrl, string url = null)
        {
            // The old phone's subscriptions and player state are cleared, and its loop ended,
            // before this phone replaces the environment variable and the services.
            _current?.Stop();
            Directory.CreateDirectory(dataFolder);
            // The stand-ins (settings, downloads) find the data folder here.
            Environment.SetEnvironmentVariable("LANDEVEL_DATA", dataFolder);
            // Both listeners are process-wide and install themselves once; later Starts reuse
            // them.
            HttpWatch.Begin();
            DelayWatch.Begin();

            // Recorded before the app starts, so the next Start stops this phone even if startup
            // fails.
            var phone = _current = new Phone();
            // Everything below runs on the new main thread, so the ticker, the app's timers and
            // its awaits all take it as their UI thread.
            phone._loop.Invoke(() =>
            {
                Device.PlatformServices = new PlatformServices(phone._loop, dataFolder);
                Device.Info = new PhoneInfo();
                // A new process makes its own animation ticker on its main thread; the last one's loop is stopped.
                typeof(Ticker).GetProperty(nameof(Ticker.Default)).SetValue(null, null);
                Device.SetIdiom(TargetIdiom.Phone);
                Device.SetFlags(new string[0]);
                DependencyService.Register<ISystemResourcesProvider, SystemResources>();
                DependencyService.RegisterSingleton<IDbConfig>(new DbConfig(dataFolder));
                DependencyService.Register<IBaseUrl, BaseUrl>();
                DependencyService.Register<IStatusBarThemeService, StatusBarThemeService>();
                // Xamarin sends dialogs as messages for the platform to show. Here each is queued
                // until an answer or back command sets its result, which lets the app's awaiting
                // code continue.
                MessagingCenter.Subscribe<Page, AlertArguments>(phone, "Xamarin.SendAlert", (p, a) => phone.Pend(a));
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(phone, "Xamarin.ShowActionSheet", (p, a) => phone.Pend(a));
                MessagingCenter.Subscribe<Page, PromptArguments>(phone, "Xamarin.SendPrompt", (p, a) => phone.Pend(a));

                // A new process has a fresh media player and holds no episode from before.
                MediaManager.CrossMediaManager.Current = new MediaManager.MediaManagerImplementation();
                // The settings file is read afresh, as by a new process.
                AppSettings.Instance = User.Instance = Preferences.Instance = new Plugin.Settings.SettingsImplementation();
                // A blank or whitespace apiUrl keeps the ApiUrl already stored in the settings.
                if (!string.IsNullOrWhiteSpace(apiUrl))
                    AppSettings.ApiUrl = apiUrl;

                phone.App = new App(url);
                // SendStart runs the app's OnStart; the first page receives Appearing only in
                // Settle's Render.
                phone.App.SendStart();
            });
            // Called after Invoke returns so that Settle, which waits from outside the main
            // thread, can see startup's async work finish.
            phone.Settle();
            return phone;
        }

        /// <summary>A dialog the app asked for waits, on the main thread, for the user's answer.</summary>
        void Pend(object dialog)
        {
            // A message may arrive off the main thread; posting the add keeps _dialogs owned by
            // that thread alone.
            if (_loop.IsMainThread)
                _dialogs.Add(dialog);
            else
                _loop.Post(() => _dialogs.Add(dialog));
        }

        /// <summary>Stops the main loop; the app gets no more events.</summary>
        public void Stop()
        {
            // A second Stop returns here, since Invoke on a stopped loop would throw.
            if (_loop.Stopped)
                return;
            _loop.Invoke(() =>
            {
                MessagingCenter.Unsubscribe<Page, AlertArguments>(this, "Xamarin.SendAlert");
                MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, "Xamarin.ShowActionSheet");
                MessagingCenter.Unsubscribe<Page, PromptArguments>(this, "Xamarin.SendPrompt");
                // The app's process ends: its message subscriptions, the player's static state and event handlers go with it.
                typeof(MessagingCenter).GetMethod("ClearSubscribers", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, null);
                LandeVel.Services.PodcastService.Instance.ClearEventHandlers();
                LandeVel.Services.PodcastService.Podcast = null;
                // The service and the player are both put back to speed 1, as a fresh process
                // would start.
                LandeVel.Services.PodcastService.Instance.Speed = MediaManager.CrossMediaManager.Current.Speed = 1;
                MediaManager.CrossMediaManager.Current.Pause();
            });
            // The loop ends only after the cleanup above has run on it; later posts are dropped
            // and its timers disposed.
            _loop.Stop();
        }

        /// <summary>The screen as text: page, popup and a pending alert.</summary>
        public string Screen() => _loop.Invoke(() =>
        {
            // Runs through Invoke, so Screen can be called from any thread; on the main thread it
            // runs directly.
            var text = new StringBuilder(Look().Text);
            // Only the oldest pending dialog is shown, on its own line marked with three stars.
            var dialog = _dialogs.FirstOrDefault();
            if (dialog != null)
                text.AppendLine("*** " + DialogText(dialog));
            return text.ToString();
        });

        /// <summary>Runs one command, waits until the app is idle, and returns what it said and the new screen.</summary>
        public string Do(string command)
        {
            // Example: "Tap  3 Play" gives verb "tap" and rest "3 Play". A command with no space
            // is all verb and has an empty rest.
            command = command.Trim();
            var space = command.IndexOf(' ');
            var verb = (space < 0 ? command : command.Substring(0, space)).ToLowerInvariant();
            var rest = space < 0 ? "" : command.Substring(space + 1).Trim();
            string said;
            try
            {
                if (verb == "wait")
                {
                    // Sleeps on the caller's thread, so the main loop keeps running the app's
                    // timers and posts. A missing or unreadable number waits 1 second.
                    Thread.Sleep(TimeSpan.FromSeconds(double.TryParse(rest, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var s) ? s : 1));
                    said = null;
                }
                else if (verb == "quit")
                {
                    // Returns at once, without Settle or Screen, since Invoke on the stopped loop
                    // would throw.
                    Stop();
                    return "[quit]" + Environment.NewLine;
                }
                else
                    said = _loop.Invoke(() => Run(verb, rest));
            }
            catch (Exception ex)
            {
                // An exception from the command, rethrown by Invoke, is kept like a crash. Settle
                // and the screen still follow.
                lock (_errors)
                    _errors.Add(ex);
                said = "[crash] " + ex;
            }
            Settle();
            var screen = Screen();
            // A null result means the command had nothing to report, so only the screen is
            // returned.
            return said == null ? screen : said + Environment.NewLine + screen;
        }

        string Run(string verb, string rest)
        {
            // While a dialog is pending, only commands that answer it, show the screen or change
            // the network go through, as a modal dialog blocks the page on a phone.
            if (_dialogs.Count > 0 && verb != "answer" && verb != "back" && verb != "show" && verb != "offline" && verb != "online")
                return "answer first: " + DialogText(_dialogs[0]);
            switch (verb)
            {
                case "show":
                case "":
                    return null;
                case "tap":
                    return Tap(rest);
                case "type":
                    return Type(rest);
                case "enter":
                    return Enter();
                case "toggle":
                    // An exact label, trimmed and ignoring case, wins over a label that merely
                    // contains the text.
                    var toggle = Look().Switches.FirstOrDefault(s => Same(s.Item2, rest)) ?? Look().Switches.FirstOrDefault(s => Has(s.Item2, rest));
                    if (toggle == null)
                        return "no switch " + rest;
                    toggle.Item1.IsToggled = !toggle.Item1.IsToggled;
                    return null;
                case "tab":
                    var tabs = Look().Tabs;
                    // A number from 1 to the tab count picks by position. Anything else is matched
                    // by title, taking the last match, exact titles first.
                    var tab = int.TryParse(rest, out var t) && t >= 1 && t <= tabs.Count ? tabs[t - 1]
                        : tabs.LastOrDefault(x => Same(x.Item2.Title, rest)) ?? tabs.LastOrDefault(x => Has(x.Item2.Title, rest));
                    if (tab == null)
                        return "no tab " + rest;
                    tab.Item1.CurrentPage = tab.Item2;
                    return null;
                case "card":
                case "swipe":
                    var args = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    var cardsList = Look().Cards;
                    // The optional second number picks which carousel, counting from 1 (default
                    // 1). Card is absolute and swipe relative: with SelectedIndex 2, "card 1"
                    // swipes by 1-1-2 = -2.
                    var which = args.Length > 1 && int.TryParse(args[1], out var w) ? w : 1;
                    if (args.Length == 0 || !int.TryParse(args[0], out var n) || which < 1 || which > cardsList.Count)
                        return "usage: card <n> [cards] | swipe <+1|-1> [cards]";
                    var cards = cardsList[which - 1];
                    cards.Swipe(verb == "card" ? n - 1 - cards.SelectedIndex : n);
                    return null;
                case "scroll":
                    var list = Look().Lists.FirstOrDefault();
                    if (list == null)
                        return "no list to scroll";
                    var box = _scroll.GetOrCreateValue(list);
                    // Moves the first visible row by RowsInSight and clamps it to 0 through the
                    // last index. For an empty list, Min gives -1 and Max brings it back to 0.
                    box.Value = Math.Max(0, Math.Min(box.Value + (rest == "up" ? -1 : 1) * Snapshot.RowsInSight, list.TemplatedItems.Count - 1));
                    return null;
                case "answer":
                    return _dialogs.Count == 0 ? "nothing to answer" : Answer(rest);
                case "back":
                    return Back();
                case "offline":
                    // Only the value the app reads through Connectivity changes; requests already
                    // under way are not affected.
                    Connectivity.NetworkAccess = NetworkAccess.None;
                    return "[network] offline";
                case "online":
                    Connectivity.NetworkAccess = NetworkAccess.Internet;
                    return "[network] online";
                case "token":
                    App.Notification.TokenRefreshed(rest);
                    return null;
                case "push":
                    // Splits into at most three parts, so the title keeps its spaces. The title
                    // then serves as both title and body.
                    var push = rest.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
                    if (push.Length < 3)
                        return "usage: push <blogId> <postLink> <title>";
                    var data = new Dictionary<string, string> { ["BlogId"] = push[0], ["PostLink"] = push[1] };
                    App.Notification.ShowNotification(push[2], push[2], data);
                    return null;
                case "photo":
                    // The path applies to the next photo the app asks for; an empty rest clears
                    // it.
                    MediaPicker.PhotoPath = rest.Length > 0 ? rest : null;
                    return "[picker] next photo: " + (rest.Length > 0 ? rest : "none");
                case "notification":
                    if (!int.TryParse(rest, out var id))
                        return "usage: notification <id>";
                    NotificationCenter.Current.Tap(id);
                    return null;
                default:
                    return Usage;
            }
        }

        string Tap(string rest)
        {
            var look = Look();
            // "3" taps row 3, or failing that a target named "3". "3 Play" taps a control in row 3
            // named Play, or one whose name contains it.
            var match = Regex.Match(rest, @"^(\d+)(?:\s+(.+))?$");
            Target target;
            if (match.Success)
            {
                var row = int.Parse(match.Groups[1].Value);
                var inRow = look.Targets.Where(x => x.Row == row).ToList();
                target = match.Groups[2].Success
                    ? inRow.FirstOrDefault(x => !x.IsRow && Same(x.Name, match.Groups[2].Value)) ?? inRow.FirstOrDefault(x => !x.IsRow && Has(x.Name, match.Groups[2].Value))
                    : inRow.FirstOrDefault(x => x.IsRow) ?? look.Targets.FirstOrDefault(x => Same(x.Name, rest));
            }
            else
            {
                // With no row number, control names are tried exactly, then by containment, and
                // only then rows whose text contains the words.
                target = look.Targets.FirstOrDefault(x => !x.IsRow && Same(x.Name, rest))
                    ?? look.Targets.FirstOrDefault(x => !x.IsRow && Has(x.Name, rest))
                    ?? look.Targets.FirstOrDefault(x => x.IsRow && Has(x.Name, rest));
            }
            if (target == null)
                return "nothing to tap: " + rest;
            target.Tap();
            return null;
        }

        /// <summary>Types into the field named by placeholder, x:Name or number, a key at a time as the keyboard does.</summary>
        string Type(string rest)
        {
            var inputs = Look().Inputs;
            View field = null;
            string text = null;
            // A field can be named by its number from 1, its label or its StyleId. The key must
            // end the command or be followed by a space, and the longest key wins. With fields
            // "Password" and "Password again", "Password again x" picks the second and types "x".
            for (int i = 0; i < inputs.Count; i++)
            {
                var input = inputs[i].Item1;
                var keys = new[] { (i + 1).ToString(), inputs[i].Item2, input.StyleId };
                foreach (var key in keys.Where(k => !string.IsNullOrWhiteSpace(k)).OrderByDescending(k => k.Length))
                {
                    if ((rest.Length == key.Length || rest.Length > key.Length && rest[key.Length] == ' ')
                        && rest.StartsWith(key, StringComparison.OrdinalIgnoreCase) && (field == null || key.Length > text.Length))
                    {
                        field = input;
                        text = key;
                    }
                }
            }
            if (field == null)
                return "no field: " + rest;
            var value = rest.Substring(text.Length).Trim();
            _typed = field;
            // The value is read with invariant culture and set between drag start and drag end, as
            // a finger would move it; text that is not a number throws, and Do reports it.
            if (field is Slider slider)
            {
                var controller = (ISliderController)slider;
                controller.SendDragStarted();
                slider.Value = double.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
                controller.SendDragCompleted();
                return null;
            }
            var inputView = (InputView)field;
            // Clears the field, then adds one character at a time, so handlers see each step as
            // the keyboard would produce it. Characters beyond MaxLength are dropped.
            inputView.Text = "";
            foreach (var key in value)
            {
                if (inputView.Text.Length < inputView.MaxLength)
                    inputView.Text += key;
            }
            return null;
        }

        string Enter()
        {
            switch (_typed)
            {
                case Entry entry:
                    entry.SendCompleted();
                    return null;
                case Editor editor:
                    editor.SendCompleted();
                    return null;
                case SearchBar search:
                    search.OnSearchButtonPressed();
                    return null;
                default:
                    return "type into a field first";
            }
        }

        string Answer(string choice)
        {
            var dialog = _dialogs[0];
            switch (dialog)
            {
                case AlertArguments alert:
                    // An alert accepts only its Accept or Cancel text. Any other answer leaves it
                    // pending and lists the choices.
                    if (Same(alert.Accept, choice))
                        alert.SetResult(true);
                    else if (Same(alert.Cancel, choice))
                        alert.SetResult(false);
                    else
                        return "choose: " + DialogText(dialog);
                    break;
                case ActionSheetArguments sheet:
                    var pick = Choices(sheet).FirstOrDefault(c => Same(c, choice));
                    if (pick == null)
                        return "choose: " + DialogText(dialog);
                    sheet.SetResult(pick);
                    break;
                case PromptArguments prompt:
                    // For a prompt, any text other than its Cancel label is returned as the
                    // entered value.
                    prompt.SetResult(Same(prompt.Cancel, choice) ? null : choice);
                    break;
            }
            // A dialog leaves the queue only once answered, so the next answer or back goes to the
            // next one.
            _dialogs.RemoveAt(0);
            return null;
        }

        /// <summary>The back key: closes a dialog, else the top popup, else goes back in the app.</summary>
        string Back()
        {
            // Back cancels a dialog: an alert gets false, a sheet its Cancel label, a prompt null.
            if (_dialogs.Count > 0)
            {
                switch (_dialogs[0])
                {
                    case AlertArguments alert:
                        alert.SetResult(false);
                        break;
                    case ActionSheetArguments sheet:
                        sheet.SetResult(sheet.Cancel);
                        break;
                    case PromptArguments prompt:
                        prompt.SetResult(null);
                        break;
                }
                _dialogs.RemoveAt(0);
                return null;
            }
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                // Not awaited; Settle waits for the pop to finish.
                PopupNavigation.Instance.PopAsync();
                return null;
            }
            // False means nothing on the app's side took the back key.
            if (!Application.Current.MainPage.SendBackButtonPressed())
                return "[back] nothing to go back to: the app would close";
            return null;
        }

        /// <summary>
        /// Destruction first, then the buttons, then Cancel; missing labels are left out.
        /// </summary>
        static IEnumerable<string> Choices(ActionSheetArguments sheet) =>
            new[] { sheet.Destruction }.Concat(sheet.Buttons ?? new string[0]).Concat(new[] { sheet.Cancel }).Where(c => c != null);

        static string DialogText(object dialog)
        {
            switch (dialog)
            {
                case AlertArguments alert:
                    return $"alert: {Join(alert.Title, alert.Message)}  " + string.Join(" ", new[] { alert.Accept, alert.Cancel }.Where(c => c != null).Select(c => $"[{c}]"));
                case ActionSheetArguments sheet:
                    return $"action sheet: {sheet.Title}{(string.IsNullOrWhiteSpace(sheet.Title) ? "" : "  ")}" + string.Join(" ", Choices(sheet).Select(c => $"[{c}]"));
                case PromptArguments prompt:
                    return $"prompt: {Join(prompt.Title, prompt.Message)} <{prompt.Placeholder}: {prompt.InitialValue}>  [{prompt.Accept}] [{prompt.Cancel}]";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Blank parts are skipped, so a title alone comes out with no dash.
        /// </summary>
        static string Join(string title, string message) => string.Join(" - ", new[] { title, message }.Where(s => !string.IsNullOrWhiteSpace(s)));

        /// <summary>
        /// A null label never matches; both sides are trimmed and case is ignored.
        /// </summary>
        static bool Same(string a, string b) => a != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// An empty search text matches nothing, since every label would contain it.
        /// </summary>
        static bool Has(string a, string b) => a != null && b.Length > 0 && a.IndexOf(b, StringComparison.OrdinalIgnoreCase) >= 0;

        /// <summary>The pages shown, outermost first: main page (or top modal), navigation and tab pages down to the one in sight.</summary>
        static List<Page> Chain()
        {
            var chain = new List<Page>();
            // Starts at the top modal page if there is one, as that covers the main page.
            var page = Application.Current?.MainPage;
            var modal = page?.Navigation.ModalStack.LastOrDefault();
            if (modal != null)
                page = modal;
            while (page != null)
            {
                chain.Add(page);
                // Navigation pages lead to their current page, tabbed pages to the selected one,
                // flyouts to their detail; any other page ends the chain.
                page = page is NavigationPage nav ? nav.CurrentPage
                    : page is MultiPage<Page> tabbed ? tabbed.CurrentPage
                    : page is FlyoutPage flyout ? flyout.Detail
                    : null;
            }
            return chain;
        }

        /// <summary>
        /// Built fresh on every call, so it shows the current scroll offsets and the top popup.
        /// </summary>
        Snapshot Look() => new Snapshot(Chain(), PopupNavigation.Instance.PopupStack.LastOrDefault(), list => _scroll.GetOrCreateValue(list).Value);

        /// <summary>Waits for the app to go idle, then does the renderer's part until nothing is left to do.</summary>
        void Settle()
        {
            // Each Render can start new work (Appearing handlers, loads), so the phone waits for
            // idle again. It stops after a pass that does nothing, or after 20 rounds of at most
            // 30 seconds each.
            for (int i = 0; i < 20; i++)
            {
                _loop.WaitIdle(TimeSpan.FromSeconds(30));
                if (!_loop.Invoke(Render))
                    return;
            }
        }

        /// <summary>
        /// The renderer's part: pages that left the screen get Disappearing and those on it
        /// Appearing; web views load their source; list rows coming into sight get ItemAppearing.
        /// True when it did anything.
        /// </summary>
        bool Render()
        {
            var chain = Chain();
            // No main page yet: nothing to render, and Settle stops.
            if (chain.Count == 0)
                return false;
            var did = false;
            // Pages no longer on screen get Disappearing innermost first, the reverse of the
            // chain's outer-first order.
            foreach (var gone in _shown.Where(p => !chain.Contains(p)).Reverse().ToList())
            {
                gone.SendDisappearing();
                did = true;
            }
            var fresh = chain.Where(p => !_shown.Contains(p)).ToList();
            _shown = chain;
            foreach (var page in chain)
                page.IsPlatformEnabled = true;
            foreach (var page in fresh)
                page.SendAppearing();
            // Returns right after pages appear, so their handlers' work goes idle before web views
            // and rows are handled in the next round.
            if (fresh.Count > 0)
                return true;

            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (popup != null)
                popup.IsPlatformEnabled = true;
            // Only the innermost page and the top popup are searched for web views.
            foreach (var root in new Page[] { chain.Last(), popup }.Where(p => p != null))
                did |= LoadWebViews(root);

            var look = Look();
            var cells = new Dictionary<ListView, Dictionary<object, Cell>>();
            foreach (var row in look.RowsInView)
            {
                if (!cells.TryGetValue(row.List, out var inView))
                    cells[row.List] = inView = new Dictionary<object, Cell>();
                // A row is keyed by its item, or by the cell when it has none, so a row that keeps
                // its item stays "in view" across renders.
                var item = row.Cell.BindingContext ?? row.Cell;
                inView[item] = row.Cell;
            }
            foreach (var list in cells)
            {
                _cellsInView.TryGetValue(list.Key, out var before);
                _cellsInView.AddOrUpdate(list.Key, list.Value);
                // Rows new since the last render get CellAppearing and count as work done; rows
                // gone get CellDisappearing, which does not. A list with no rows in sight this
                // time is skipped, so its earlier rows get no Disappearing.
                foreach (var cell in list.Value.Where(c => before == null || !before.ContainsKey(c.Key)))
                {
                    list.Key.SendCellAppearing(cell.Value);
                    did = true;
                }
                if (before != null)
                    foreach (var cell in before.Where(c => !list.Value.ContainsKey(c.Key)))
                        list.Key.SendCellDisappearing(cell.Value);
            }
            return did;
        }

        /// <summary>Web views load what they are given (hidden ones too) and report it loaded.</summary>
        bool LoadWebViews(Element element)
        {
            var did = false;
            // Loads once per source: an unchanged source is skipped, and a different source loads
            // again.
            if (element is WebView web && web.Source != null && (!_loaded.TryGetValue(web, out var source) || source != web.Source))
            {
                _loaded.AddOrUpdate(web, web.Source);
                // The URL reported is a UrlWebViewSource's Url or an HtmlWebViewSource's BaseUrl.
                // Any other source, or a missing BaseUrl, gives about:blank.
                var url = web.Source is UrlWebViewSource u ? u.Url : (web.Source as HtmlWebViewSource)?.BaseUrl ?? "about:blank";
                // Navigating and then a successful Navigated are sent at once, without fetching
                // anything.
                web.SendNavigating(new WebNavigatingEventArgs(WebNavigationEvent.NewPage, web.Source, url));
                web.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, web.Source, url, WebNavigationResult.Success));
                did = true;
            }
            // The list's own web view is still loaded, but its rows are cells that Render handles,
            // so the search stops here.
            if (element is ListView)
                return did;
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                did |= LoadWebViews(child);
            return did;
        }
    }
}
