// Stand-in for a Xamarin.Forms phone platform: the phone. Starts an app as a platform launcher does, runs its
// code on one UI thread, sends Appearing/Disappearing, asks alerts and action sheets as questions, and takes
// text commands (type, tap, pick, toggle, date, time, row, action, back, quit); after each it waits until the
// app is idle and gives back the screen as text. Used by Program.cs (console) and by tests.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FormsHost
{
    // Something the app asks the user: an alert, an action sheet or the gallery's prompt.
    public sealed class Question
    {
        internal Question(string title, string message, IReadOnlyList<string> buttons, Action<string> reply)
        {
            Title = title;
            Message = message;
            Buttons = buttons;
            Reply = reply;
        }

        public string Title { get; }
        public string Message { get; }
        // The answers allowed; null: any line answers.
        public IReadOnlyList<string> Buttons { get; }
        internal Action<string> Reply { get; }

        public override string ToString() =>
            "? " + string.Join(": ", new[] { Title, Message }.Where(s => !string.IsNullOrEmpty(s))) + "\n" +
            "  answer: " + (Buttons == null ? "any line" : string.Join(" | ", Buttons)) + "\n";
    }

    public sealed class Phone : IDisposable
    {
        static Phone active;

        readonly UiThread ui;
        readonly StringBuilder output = new StringBuilder();
        readonly List<Question> pending = new List<Question>();
        readonly List<Question> alerts = new List<Question>();
        readonly List<string> opened = new List<string>();
        Page shownTop, shownLeaf;
        VisualElement focused;
        bool syncing, syncAgain;

        public Phone()
        {
            ui = new UiThread(e => Print("error: " + Describe(e)), Sync);
        }

        // How long the app must stay quiet to count as idle, and the longest wait for it.
        public TimeSpan SettleTime { get; set; } = TimeSpan.FromMilliseconds(50);
        public TimeSpan MaxWait { get; set; } = TimeSpan.FromSeconds(60);

        public Application App { get; private set; }
        public bool HasQuit { get; private set; }

        // Every question the app asked (alerts, action sheets, gallery prompts), in order.
        public IReadOnlyList<Question> Alerts { get { lock (output) return alerts.ToList(); } }
        // The question waiting for an answer, or null.
        public Question Pending { get { lock (output) return pending.FirstOrDefault(); } }
        // Every URI the app opened (Device.OpenUri).
        public IReadOnlyList<string> Opened { get { lock (output) return opened.ToList(); } }

        // Creates `new <appName>.App()` as a platform launcher does, waits until idle, gives back the screen.
        public string Start(string appName)
        {
            lock (typeof(Phone))
            {
                if (active != null && active != this) active.Dispose();
                active = this;
            }
            HttpWatch.Install();
            HttpWatch.Activity = ui.Touch;
            int busy = PoolBusy();
            ui.Run(() =>
            {
                lock (output) pending.Clear();
                shownTop = shownLeaf = null;
                focused = null;
                Device.PlatformServices = new PlatformServices(ui, OpenUri, () => HasQuit = true);
                Device.Info = new HostDeviceInfo();
                Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.Register<ISystemResourcesProvider, SystemResources>();
                MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
                MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
                MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, OnAlert);
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, OnActionSheet);
                Plugin.Settings.CrossSettings.AppName = appName;
                // Media picking is answered by a line typed as a question rather than by a camera
                // or gallery screen.
                Plugin.Media.CrossMedia.Ask = AskLine;

                App = null;
                var type = Assembly.Load(appName).GetType(appName + ".App", true);
                try { App = (Application)Activator.CreateInstance(type); }
                catch (TargetInvocationException e) { throw e.InnerException; }
                Application.SetCurrentApplication(App);
                App.PropertyChanging += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) Leave(true); };
                App.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) Sync(); };
                App.ModalPushed += (s, e) => Sync();
                App.ModalPopping += (s, e) => Leave(true);
                App.ModalPopped += (s, e) => Sync();
                Sync();
                App.SendStart();
            });
            return Settle(busy);
        }

        // A command line, or the answer to the pending question.
        public string Run(string line)
        {
            line = line.TrimEnd('\r', '\n');
            if (Pending != null) return Answer(line);
            int busy = PoolBusy();
            var (command, rest) = Split(line.Trim());
            switch (command)
            {
                case "": break;
                case "quit": HasQuit = true; return "";
                case "type": case "tap": case "pick": case "toggle": case "date": case "time": case "row": case "action": case "back":
                    ui.Run(() => Execute(command, rest));
                    break;
                default:
                    Print($"unknown command: {command} (type, tap, pick, toggle, date, time, row, action, back, quit)");
                    break;
            }
            return Settle(busy);
        }

        // Answers the pending question: a button's text (any case), or any line for the gallery. `quit`, when it
        // is no button's text, quits.
        public string Answer(string line)
        {
            var q = Pending;
            if (q == null)
            {
                Print("no question is pending");
                return Screen();
            }
            var answer = q.Buttons == null ? line
                : q.Buttons.FirstOrDefault(b => string.Equals(b.Trim(), line.Trim(), StringComparison.OrdinalIgnoreCase));
            if (answer == null && line.Trim() == "quit")
            {
                HasQuit = true;
                return "";
            }
            if (answer == null) return $"not an answer: {line}\n{q}";
            lock (output) pending.Remove(q);
            int busy = PoolBusy();
            ui.Run(() => q.Reply(answer));
            return Settle(busy);
        }

        // The screen now, and what was printed since the last call (open <uri>, errors).
        public string Screen()
        {
            string text;
            lock (output)
            {
                text = output.ToString();
                output.Clear();
            }
            return text + ui.Invoke(() =>
            {
                var page = CurrentPage();
                var screen = FormsHost.Screen.Render(page, FormsHost.Screen.Walk(page));
                var q = Pending;
                return q == null ? screen : screen + q;
            });
        }

        // Runs code on the UI thread (for tests that look at the app's objects).
        public T OnUiThread<T>(Func<T> func) => ui.Invoke(func);

        public void Dispose()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            ui.Stop();
            lock (typeof(Phone)) if (active == this) active = null;
        }

        // Waits until the app is idle (nothing queued or running on the UI thread, no HTTP request in flight, no
        // more thread-pool work running than before the command, such as a response being deserialized, all for
        // SettleTime), or a question waits; then gives back the screen.
        string Settle(int poolBusyBefore)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (true)
            {
                if (PoolBusy() > poolBusyBefore) ui.Touch();
                if (ui.Empty && (Pending != null || (HttpWatch.InFlight == 0 && ui.Quiet(SettleTime)))) break;
                if (clock.Elapsed > MaxWait)
                {
                    Print($"(still busy after {MaxWait.TotalSeconds:0} s)");
                    break;
                }
                Thread.Sleep(5);
            }
            return Screen();
        }

        static int PoolBusy()
        {
            ThreadPool.GetMaxThreads(out int max, out _);
            ThreadPool.GetAvailableThreads(out int available, out _);
            return max - available;
        }

        void Print(string line)
        {
            lock (output) output.Append(line).Append('\n');
        }

        static string Describe(Exception e)
        {
            while ((e is TargetInvocationException || e is AggregateException) && e.InnerException != null) e = e.InnerException;
            var frames = e.StackTrace?.Split('\n').Select(f => f.Trim()).ToList() ?? new List<string>();
            var at = frames.FirstOrDefault(f => !f.StartsWith("at System.") && !f.StartsWith("at Xamarin.")) ?? frames.FirstOrDefault();
            return $"{e.GetType().Name}: {e.Message.Replace(Environment.NewLine, " ").Trim()}" + (at != null ? $" ({at})" : "");
        }

        static (string, string) Split(string s)
        {
            int i = s.IndexOf(' ');
            return i < 0 ? (s, "") : (s.Substring(0, i), s.Substring(i + 1));
        }

        void OpenUri(Uri uri)
        {
            lock (output) opened.Add(uri.ToString());
            Print("open " + uri);
        }

        // ---- questions ----

        void Ask(Question q)
        {
            lock (output)
            {
                alerts.Add(q);
                pending.Add(q);
            }
            ui.Touch();
        }

        void OnAlert(Page page, AlertArguments a)
        {
            var buttons = new[] { a.Accept, a.Cancel }.Where(b => b != null).ToList();
            Ask(new Question(a.Title, a.Message, buttons, answer => a.SetResult(a.Accept != null && answer == a.Accept)));
        }

        void OnActionSheet(Page page, ActionSheetArguments a)
        {
            var buttons = (a.Buttons ?? Enumerable.Empty<string>()).Append(a.Destruction).Append(a.Cancel)
                .Where(b => b != null).ToList();
            Ask(new Question(a.Title, null, buttons, a.SetResult));
        }

        System.Threading.Tasks.Task<string> AskLine(string prompt)
        {
            var done = new System.Threading.Tasks.TaskCompletionSource<string>();
            Ask(new Question(prompt, null, null, done.SetResult));
            return done.Task;
        }

        // ---- pages shown ----

        Page TopPage()
        {
            var root = App?.MainPage;
            return root?.Navigation.ModalStack.LastOrDefault() ?? root;
        }

        Page CurrentPage()
        {
            var page = TopPage();
            while (page is IPageContainer<Page> container && container.CurrentPage != null) page = container.CurrentPage;
            return page;
        }

        // After every piece of UI work and on navigation: the pages on screen are platform-enabled, and the page
        // left gets Disappearing, the page shown Appearing.
        void Sync()
        {
            if (App == null) return;
            if (syncing)
            {
                syncAgain = true;
                return;
            }
            syncing = true;
            try
            {
                do
                {
                    syncAgain = false;
                    var top = TopPage();
                    var leaf = CurrentPage();
                    for (var p = top; p != null; p = (p as IPageContainer<Page>)?.CurrentPage)
                    {
                        p.IsPlatformEnabled = true;
                        if (p is NavigationPage nav)
                        {
                            foreach (var s in nav.Navigation.NavigationStack) s.IsPlatformEnabled = true;
                            var controller = (INavigationPageController)nav;
                            controller.PopRequested -= OnPopping;
                            controller.PopRequested += OnPopping;
                            controller.PopToRootRequested -= OnPopping;
                            controller.PopToRootRequested += OnPopping;
                            nav.Pushed -= OnNavigated;
                            nav.Pushed += OnNavigated;
                            nav.Popped -= OnNavigated;
                            nav.Popped += OnNavigated;
                            nav.PoppedToRoot -= OnNavigated;
                            nav.PoppedToRoot += OnNavigated;
                        }
                        if (p == leaf) break;
                    }
                    if (top == shownTop && leaf == shownLeaf) continue;
                    var (oldTop, oldLeaf) = (shownTop, shownLeaf);
                    (shownTop, shownLeaf) = (top, leaf);
                    if (top != oldTop)
                    {
                        oldTop?.SendDisappearing();
                        oldLeaf?.SendDisappearing();
                        top?.SendAppearing();
                    }
                    else oldLeaf?.SendDisappearing();
                    leaf?.SendAppearing();
                } while (syncAgain);
            }
            finally
            {
                syncing = false;
            }
        }

        void OnNavigated(object sender, NavigationEventArgs e) => Sync();

        // A page about to be taken off the screen gets Disappearing while it is still in the app.
        void OnPopping(object sender, NavigationRequestedEventArgs e) => Leave(false);

        void Leave(bool top)
        {
            shownLeaf?.SendDisappearing();
            shownLeaf = null;
            if (!top) return;
            shownTop?.SendDisappearing();
            shownTop = null;
        }

        // ---- commands (on the UI thread) ----

        void Execute(string command, string rest)
        {
            var nodes = FormsHost.Screen.Walk(CurrentPage());
            var (name, arg) = Split(rest);
            switch (command)
            {
                case "type":
                {
                    var n = Control(nodes, name, "an entry", e => e is InputView);
                    if (n == null) return;
                    var view = (InputView)n.Element;
                    if (view.IsReadOnly)
                    {
                        Print($"'{name}' is read-only");
                        return;
                    }
                    // Only the type command moves focus; tapping an entry leaves its focus
                    // unchanged, unlike a device, where tapping a field focuses it.
                    Focus(view);
                    // The whole text is set in one step, so TextChanged fires once with the final
                    // value, whereas typing on a device changes Text one keystroke at a time;
                    // Completed is never raised here.
                    view.Text = arg;
                    break;
                }
                case "tap":
                    Tap(nodes, rest.Trim());
                    break;
                case "pick":
                {
                    var n = Control(nodes, name, "a picker", e => e is Picker);
                    if (n == null) return;
                    var picker = (Picker)n.Element;
                    int i = picker.Items.IndexOf(arg);
                    if (i < 0) i = picker.Items.ToList().FindIndex(s => string.Equals(s, arg, StringComparison.OrdinalIgnoreCase));
                    if (i < 0) Print($"no item '{arg}' in picker {name}");
                    else picker.SelectedIndex = i;
                    break;
                }
                case "toggle":
                {
                    var n = Control(nodes, name, "a switch or check box", e => e is Switch || e is CheckBox);
                    if (n != null) Toggle(n.Element);
                    break;
                }
                case "date":
                {
                    var n = Control(nodes, name, "a date picker", e => e is DatePicker);
                    if (n == null) return;
                    if (DateTime.TryParseExact(arg.Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d))
                        ((DatePicker)n.Element).Date = d;
                    else Print($"not a date (yyyy-mm-dd): {arg}");
                    break;
                }
                case "time":
                {
                    var n = Control(nodes, name, "a time picker", e => e is TimePicker);
                    if (n == null) return;
                    if (TimeSpan.TryParseExact(arg.Trim(), new[] { @"h\:mm", @"hh\:mm" }, CultureInfo.InvariantCulture, out var t))
                        ((TimePicker)n.Element).Time = t;
                    else Print($"not a time (hh:mm): {arg}");
                    break;
                }
                case "row":
                {
                    var row = Row(nodes, name, arg.Trim());
                    if (row != null) TapRow(row);
                    break;
                }
                case "action":
                {
                    var (number, text) = Split(arg);
                    var row = Row(nodes, name, number);
                    if (row == null) return;
                    var cell = (Cell)row.Element;
                    var item = cell.ContextActions.FirstOrDefault(m => string.Equals(m.Text, text.Trim(), StringComparison.OrdinalIgnoreCase));
                    if (item == null)
                    {
                        Print($"row {number} of {name} has no action '{text}'");
                        return;
                    }
                    if (item.BindingContext != cell.BindingContext) item.BindingContext = cell.BindingContext;
                    ((IMenuItemController)item).Activate();
                    break;
                }
                case "back":
                {
                    var top = TopPage();
                    if (top == null || top.SendBackButtonPressed()) break;
                    if (App.MainPage.Navigation.ModalStack.Count > 0) App.MainPage.Navigation.PopModalAsync();
                    else Print("nothing to go back to");
                    break;
                }
            }
        }

        // The element named NAME: x:Name, #k for an unnamed list, LIST/N for row N of a list.
        Node Find(List<Node> nodes, string name)
        {
            var m = Regex.Match(name, @"^(.+)/(\d+)$");
            if (m.Success) return Row(nodes, m.Groups[1].Value, m.Groups[2].Value);
            var found = nodes.FirstOrDefault(n => n.Name == name && !n.IsRow);
            if (found == null) Print($"no element named '{name}' on the screen");
            return found;
        }

        // The first control of a kind at or under the element named NAME.
        Node Control(List<Node> nodes, string name, string what, Func<Element, bool> kind)
        {
            var scope = Find(nodes, name);
            if (scope == null) return null;
            var found = nodes.Skip(nodes.IndexOf(scope)).FirstOrDefault(n => kind(n.Element) && Under(n, scope));
            if (found == null) Print($"no {what} at or under '{name}'");
            else if (!((VisualElement)found.Element).IsEnabled)
            {
                Print($"'{name}' is disabled");
                return null;
            }
            return found;
        }

        static bool Under(Node n, Node scope)
        {
            if (scope.IsRow) return n.List == scope.List && n.Row == scope.Row;
            for (var e = n.Element; e != null; e = e.Parent)
                if (e == scope.Element) return true;
            return false;
        }

        Node Row(List<Node> nodes, string list, string number)
        {
            var listNode = nodes.FirstOrDefault(n => n.Element is ListView && n.Name == list && !n.IsRow);
            if (listNode == null)
            {
                Print($"no list named '{list}' on the screen");
                return null;
            }
            var row = int.TryParse(number, out var i)
                ? nodes.FirstOrDefault(n => n.IsRow && n.List == listNode.Element && n.Row == i) : null;
            if (row == null) Print($"list {list} has no row {number} (rows count from 1)");
            return row;
        }

        void Tap(List<Node> nodes, string target)
        {
            var node = nodes.FirstOrDefault(n => n.Name == target && !n.IsRow)
                ?? nodes.FirstOrDefault(n => n.Text != null && n.Text.Trim() == target)
                ?? nodes.FirstOrDefault(n => n.Text != null && string.Equals(n.Text.Trim(), target, StringComparison.OrdinalIgnoreCase));
            var nth = Regex.Match(target, @"^(.+)/(\d+)$");
            // TEXT/N: the Nth element showing TEXT, where no list is named TEXT.
            if (node == null && nth.Success && !nodes.Any(n => n.Element is ListView && n.Name == nth.Groups[1].Value))
                node = nodes.Where(n => !n.IsRow && n.Text?.Trim() == nth.Groups[1].Value).ElementAtOrDefault(int.Parse(nth.Groups[2].Value) - 1);
            if (node == null && nth.Success) node = Find(nodes, target);
            if (node == null)
            {
                Print($"nothing named or showing '{target}' on the screen");
                return;
            }
            if (node.IsRow)
            {
                TapRow(node);
                return;
            }
            for (var e = node.Element; e != null && !(e is Page); e = e.Parent)
            {
                if (e is VisualElement ve && !ve.IsEnabled && (e is Button || e is ImageButton || e == node.Element))
                {
                    Print($"'{target}' is disabled");
                    return;
                }
                if (e is Button || e is ImageButton)
                {
                    ((IButtonController)e).SendClicked();
                    return;
                }
                if (e == node.Element && (e is Switch || e is CheckBox))
                {
                    Toggle(e);
                    return;
                }
                var tap = (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                if (tap != null)
                {
                    // The first tap recognizer fires on one tap command even when its
                    // NumberOfTapsRequired is above one, where a device needs that many taps.
                    tap.SendTapped((View)e);
                    return;
                }
                if (e is Cell && node.List != null)
                {
                    TapRow(nodes.First(n => n.IsRow && n.List == node.List && n.Row == node.Row));
                    return;
                }
            }
            Print($"'{target}' is not tappable");
        }

        static void TapRow(Node row) => row.List.NotifyRowTapped(row.Row - 1, (Cell)row.Element);

        static void Toggle(Element e)
        {
            if (e is Switch sw) sw.IsToggled = !sw.IsToggled;
            else if (e is CheckBox box) box.IsChecked = !box.IsChecked;
        }

        // As a platform does when the user moves into a field: the old one loses focus, the new one gets it.
        void Focus(VisualElement view)
        {
            if (focused == view) return;
            ((IVisualElementController)focused)?.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            focused = view;
            ((IVisualElementController)view).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
        }
    }
}
