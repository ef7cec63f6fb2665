// Stand-in for the Android device (see DESIGN "The start"): it starts the app's launcher activity,
// runs the activity lifecycle and the main thread's queue, shows the pages (appearing/disappearing,
// as the renderers would) and acts as screen and finger. Tests drive it in-process; Program wraps it
// in a console loop.
using System;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using DiagnosticListener = System.Diagnostics.DiagnosticListener;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using ZXing.Net.Mobile.Forms;

namespace Android.Host
{
    /// <summary>
    /// The phone. Start() launches the app and returns the first screen; Do(command) runs one of
    /// "tap N", "type N text", "enter N", "back", "scan FILE", "scroll N", "pull N", lets the app settle
    /// and returns the screen. On the screen each thing that can be tapped or typed into has a number [N].
    /// The calling thread becomes the app's main thread.
    /// </summary>
    public class Phone
    {
        /// <summary>What a numbered thing on screen does when tapped, typed into or entered.</summary>
        class Target
        {
            public Action Tap;
            public Action<string> Type;
            public Action Enter;
            public bool Enabled = true;
        }

        /// <summary>An alert, action sheet or picker list over the page.</summary>
        class Dialog
        {
            public string Title;
            public string Message;
            public List<(string text, Action choose)> Buttons = new List<(string, Action)>();
            public Action Cancel;
        }

        static Phone current;
        static readonly object subscriber = new object();

        static Phone()
        {
            ActivityThread.Starting += intent => current?.Launch(intent);
            ActivityThread.Finished += activity => current?.Finished(activity);
            ActivityThread.Switching += otherApp =>
            {
                if (current != null)
                    current.Switch(otherApp);
                else
                    otherApp();
            };
            // The app's HTTP requests in flight: the phone is not quiet while one is out.
            DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(l =>
            {
                if (l.Name == "HttpHandlerDiagnosticListener")
                    l.Subscribe(new Observer<KeyValuePair<string, object>>(e =>
                    {
                        object Get(string name) => e.Value?.GetType().GetProperty(name)?.GetValue(e.Value);
                        if (!(Get("LoggingRequestId") is Guid id))
                            return;
                        if (e.Key == "System.Net.Http.Request")
                            requests[id] = (((System.Net.Http.HttpRequestMessage)Get("Request")).RequestUri, Stopwatch.StartNew());
                        else if (e.Key == "System.Net.Http.Response")
                            requests.TryRemove(id, out _);
                    }), name => name == "System.Net.Http.Request" || name == "System.Net.Http.Response");
            }));
        }

        static readonly System.Collections.Concurrent.ConcurrentDictionary<Guid, (Uri uri, Stopwatch age)> requests = new System.Collections.Concurrent.ConcurrentDictionary<Guid, (Uri, Stopwatch)>();

        /// <summary>A request of this app to its server is out (one of an app started before in this process is not).</summary>
        static bool Requesting()
        {
            var server = System.Environment.GetEnvironmentVariable("TALROVIA_BASEURL");
            return server != null && requests.Values.Any(r => r.age.ElapsedMilliseconds < 10000 && r.uri.GetLeftPart(UriPartial.Authority) == new Uri(server).GetLeftPart(UriPartial.Authority));
        }

        class Observer<T> : IObserver<T>
        {
            readonly Action<T> next;
            public Observer(Action<T> next) => this.next = next;
            public void OnNext(T value) => next(value);
            public void OnCompleted() { }
            public void OnError(Exception error) { }
        }

        /// <summary>A new app process: no message subscriber of an app run before in this process survives.</summary>
        static void FreshProcess()
        {
            typeof(MessagingCenter).GetMethod("ClearSubscribers", BindingFlags.NonPublic | BindingFlags.Static)?.Invoke(null, null);
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (page, args) => current?.Open(Alert(args)));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (page, args) => current?.Open(Sheet(args)));
        }

        readonly List<Activity> activities = new List<Activity>();
        readonly List<Dialog> dialogs = new List<Dialog>();
        readonly List<string> events = new List<string>();
        readonly List<Target> targets = new List<Target>();
        readonly List<ListView> lists = new List<ListView>();
        List<Page> shown = new List<Page>();
        int toastsSeen;
        VisualElement focused;
        Assembly app;

        /// <summary>The activity in front, or null once the app has closed.</summary>
        public Activity TopActivity => activities.LastOrDefault();

        public bool Closed => app != null && activities.Count == 0;

        /// <summary>The page in front: the top visible popup, else the top modal page, else the main page's current page.</summary>
        public Page TopPage
        {
            get
            {
                var popups = PopupNavigation.PopupStack.Where(p => p.IsVisible).ToList();
                if (popups.Count > 0)
                    return popups[popups.Count - 1];
                var main = Application.Current?.MainPage;
                var page = main?.Navigation.ModalStack.LastOrDefault() ?? main;
                while (page is IPageContainer<Page> container && container.CurrentPage != null)
                    page = container.CurrentPage;
                return page;
            }
        }

        /// <summary>Launches the activity marked MainLauncher in the app's assembly; returns the first screen.</summary>
        public string Start(string appAssembly = "TalroVia.Droid")
        {
            current = this;
            FreshProcess();
            Looper.PrepareMainLooper();
            // A fresh start: nothing left on screen by an app run before in this process.
            while (PopupNavigation.PopupStack.Count > 0)
                PopupNavigation.RemovePageAsync(PopupNavigation.PopupStack[0]);
            toastsSeen = Android.Widget.Toast.Shown.Count;
            app = Assembly.Load(appAssembly);
            var launcher = app.GetTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new InvalidOperationException("No activity with MainLauncher = true in " + appAssembly);
            Launch(new Intent(null, launcher));
            Settle(QuietMs);
            return Screen();
        }

        /// <summary>Runs one command, lets the app settle and returns the screen.</summary>
        public string Do(string command)
        {
            var parts = command.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                switch (parts.FirstOrDefault())
                {
                    case "tap": Use(parts, t => t.Tap); break;
                    case "type": Use(parts, t => t.Type == null ? null : (Action)(() => t.Type(parts.Length > 2 ? parts[2] : ""))); break;
                    case "enter": Use(parts, t => t.Enter); break;
                    case "back": Back(); break;
                    case "scan": Scan(command.Trim().Substring(4).Trim()); break;
                    case "scroll": case "pull": Finger(parts); break;
                    default: events.Add("? commands: tap N, type N text, enter N, back, scan FILE, scroll N, pull N, quit"); break;
                }
            }
            catch (Exception e)
            {
                Crash(e);
            }
            Settle(QuietMs);
            return Screen();
        }

        /// <summary>How long Start and Do wait for the app to be quiet (see Settle).</summary>
        public int QuietMs { get; set; } = 300;

        /// <summary>
        /// Runs the main thread's queue and shows the pages until nothing has happened for quietMs
        /// (at most maxMs in all); work still running in the background then lands later.
        /// </summary>
        public void Settle(int quietMs, int maxMs = 30000)
        {
            var clock = Stopwatch.StartNew();
            long last = 0;
            while (clock.ElapsedMilliseconds - last < quietMs && clock.ElapsedMilliseconds < maxMs)
            {
                bool busy;
                try
                {
                    busy = Looper.MainLooper.RunPending() > 0 | Render() | Requesting();
                }
                catch (Exception e)
                {
                    Crash(e);
                    busy = true;
                }
                if (busy)
                    last = clock.ElapsedMilliseconds;
                else
                    Thread.Sleep(5);
            }
        }

        /// <summary>The screen: the dialog or page in front, then new toasts, open progress dialogs and device messages.</summary>
        public string Screen()
        {
            var lines = new List<string>();
            targets.Clear();
            lists.Clear();
            var page = TopPage;
            if (TopActivity == null)
                lines.Add("(no app running)");
            else if (!(TopActivity is FormsAppCompatActivity) || page == null)
                lines.Add("(" + TopActivity.GetType().Name + ")");
            else if (dialogs.Count > 0)
            {
                var dialog = dialogs[0];
                lines.Add("== " + dialog.Title + " ==");
                if (!string.IsNullOrEmpty(dialog.Message))
                    lines.Add(dialog.Message);
                foreach (var (text, choose) in dialog.Buttons)
                    lines.Add("[" + Add(new Target { Tap = () => Close(dialog, choose) }) + "] " + text);
            }
            else
            {
                lines.Add("== " + page.Title + " [" + page.GetType().Name + "]" + (page.IsBusy ? " (busy)" : "") + " ==");
                try
                {
                    Walk(page, lines, null, "");
                }
                catch (Exception e)
                {
                    // What the app's views throw while they are drawn.
                    Crash(e);
                    lines.RemoveAll(l => l == null);
                }
            }
            var toasts = Android.Widget.Toast.Shown;
            lock (toasts)
            {
                toastsSeen = Math.Min(toastsSeen, toasts.Count);
                lines.AddRange(toasts.Skip(toastsSeen).Select(t => "toast: " + t));
                toastsSeen = toasts.Count;
            }
            lock (ProgressDialog.Showing)
                lines.AddRange(ProgressDialog.Showing.Select(d => "progress: " + d.Title + " " + d.Message));
            lines.AddRange(events);
            events.Clear();
            return string.Join(System.Environment.NewLine, lines);
        }

        void Use(string[] parts, Func<Target, Action> pick)
        {
            if (parts.Length < 2 || !int.TryParse(parts[1], out var n) || n < 1 || n > targets.Count)
                events.Add("error: no [" + (parts.Length > 1 ? parts[1] : "") + "] on screen");
            else if (!targets[n - 1].Enabled)
                events.Add("error: [" + n + "] is disabled");
            else if (pick(targets[n - 1]) is Action action)
                action();
            else
                events.Add("error: [" + n + "] does not take " + parts[0]);
        }

        /// <summary>A finger on list N (the Nth list on screen, from the top): "scroll" to its end shows its
        /// last row, "pull" down refreshes it.</summary>
        void Finger(string[] parts)
        {
            if (parts.Length < 2 || !int.TryParse(parts[1], out var n) || n < 1 || n > lists.Count)
                events.Add("error: no list " + (parts.Length > 1 ? parts[1] : "") + " on screen");
            else if (parts[0] == "pull")
                lists[n - 1].SendRefreshing();
            else if (((ITemplatedItemsView<Cell>)lists[n - 1]).TemplatedItems is var items && items.Count > 0)
                lists[n - 1].SendCellAppearing((lists[n - 1].IsGroupingEnabled ? items.GetGroup(items.Count - 1) : items).LastOrDefault());
        }

        /// <summary>Hardware back: a dialog is cancelled, a popup closed, else the activity handles it.</summary>
        void Back()
        {
            if (dialogs.Count > 0)
            {
                Close(dialogs[0], dialogs[0].Cancel);
                return;
            }
            var popups = PopupNavigation.PopupStack.Where(p => p.IsVisible).ToList();
            if (popups.Count > 0)
            {
                // No popup of the app handles back itself; a hidden one is not in front.
                PopupNavigation.RemovePageAsync(popups[popups.Count - 1]);
                return;
            }
            TopActivity?.OnBackPressed();
        }

        /// <summary>The camera: the picture in the file is the frame the open scanner page sees.</summary>
        void Scan(string file)
        {
            if (!(TopPage is ZXingScannerPage scanner))
                events.Add("error: no scanner open");
            else
                events.Add(scanner.Scan(file) is ZXing.Result result ? "scanned: " + result.Text : "scanned: no barcode in " + file);
        }

        void Launch(Intent intent)
        {
            var type = intent.Component ?? app?.GetTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t)
                && (t.GetCustomAttribute<ActivityAttribute>()?.Name ?? t.FullName) == intent.ClassName);
            if (type == null)
            {
                events.Add("opened: " + intent);
                return;
            }
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            TopActivity?.PerformPause();
            activities.Add(activity);
            activity.PerformCreate(null);
            if (!activity.IsFinishing)
                activity.PerformResume();
        }

        void Finished(Activity activity)
        {
            var index = activities.IndexOf(activity);
            if (index < 0)
                return;
            activities.RemoveAt(index);
            if (index == activities.Count)
            {
                activity.PerformPause();
                TopActivity?.PerformResume();
            }
            activity.PerformDestroy();
        }

        /// <summary>Another app comes in front of ours, does its part and hands back.</summary>
        void Switch(Action otherApp)
        {
            var top = TopActivity;
            top?.PerformPause();
            try
            {
                otherApp();
            }
            finally
            {
                top?.PerformResume();
            }
        }

        /// <summary>What the renderers do: shown pages are platform-enabled and appear, pages no longer shown disappear.</summary>
        bool Render()
        {
            var now = new List<Page>();
            var main = Application.Current?.MainPage;
            for (var page = main?.Navigation.ModalStack.LastOrDefault() ?? main; page != null; page = (page as IPageContainer<Page>)?.CurrentPage)
                now.Add(page);
            now.AddRange(PopupNavigation.PopupStack);
            var gone = shown.Where(p => !now.Contains(p)).Reverse().ToList();
            var come = now.Where(p => !shown.Contains(p)).ToList();
            shown = now;
            foreach (var page in gone)
                page.SendDisappearing();
            foreach (var page in come)
            {
                page.IsPlatformEnabled = true;
                page.SendAppearing();
            }
            return gone.Count + come.Count > 0;
        }

        void Crash(Exception e)
        {
            events.Add("crash: " + e.GetType().Name + ": " + e.Message);
            Console.Error.WriteLine(e);
        }

        /// <summary>A dialog may be asked for from any thread; it opens on the main thread.</summary>
        void Open(Dialog dialog) => Looper.MainLooper.Post(() => dialogs.Add(dialog));

        void Close(Dialog dialog, Action choose)
        {
            dialogs.Remove(dialog);
            choose();
        }

        static Dialog Alert(AlertArguments args)
        {
            var dialog = new Dialog { Title = "alert: " + args.Title, Message = args.Message, Cancel = () => args.SetResult(false) };
            if (args.Accept != null)
                dialog.Buttons.Add((args.Accept, () => args.SetResult(true)));
            if (args.Cancel != null)
                dialog.Buttons.Add((args.Cancel, dialog.Cancel));
            return dialog;
        }

        static Dialog Sheet(ActionSheetArguments args)
        {
            var dialog = new Dialog { Title = "sheet: " + args.Title, Cancel = () => args.SetResult(args.Cancel) };
            foreach (var button in (args.Buttons ?? Enumerable.Empty<string>()).Append(args.Destruction).Append(args.Cancel).Where(b => b != null))
                dialog.Buttons.Add((button, () => args.SetResult(button)));
            return dialog;
        }

        int Add(Target target)
        {
            targets.Add(target);
            return targets.Count;
        }

        void Focus(VisualElement element)
        {
            if (focused == element)
                return;
            if (focused != null)
                ((IElementController)focused).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            focused = element;
            ((IElementController)element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
        }

        /// <summary>
        /// Prints the visible elements in order. A tappable element gets a number and one line that
        /// also holds the plain text inside it (summary); inputs inside still get their own lines.
        /// </summary>
        void Walk(Element element, List<string> lines, StringBuilder summary, string indent)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            var enabled = (element as VisualElement)?.IsEnabled ?? true;
            switch (element)
            {
                case Button button:
                    lines.Add(indent + Numbered(new Target { Tap = button.SendClicked, Enabled = enabled }) + "button " + Readable(button.Text));
                    return;
                case Entry entry:
                    lines.Add(indent + Numbered(Input(entry, entry.SendCompleted)) + "entry \"" + entry.Placeholder + "\": " + (entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text));
                    return;
                case Editor editor:
                    lines.Add(indent + Numbered(Input(editor, editor.SendCompleted)) + "editor \"" + editor.Placeholder + "\": " + editor.Text);
                    return;
                case Switch toggle:
                    lines.Add(indent + Numbered(new Target { Tap = () => toggle.IsToggled = !toggle.IsToggled, Enabled = enabled }) + "switch: " + (toggle.IsToggled ? "on" : "off"));
                    return;
                case CheckBox check:
                    lines.Add(indent + Numbered(new Target { Tap = () => check.IsChecked = !check.IsChecked, Enabled = enabled }) + (check.IsChecked ? "[x]" : "[ ]"));
                    return;
                case Picker picker:
                    lines.Add(indent + Numbered(new Target { Tap = () => Open(Choices(picker)), Enabled = enabled }) + "picker \"" + picker.Title + "\": " + (picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : ""));
                    return;
                case DatePicker date:
                    // "type N 2026-12-31" picks a day, as the calendar dialog would.
                    lines.Add(indent + Numbered(new Target { Type = t => date.Date = DateTime.Parse(t, System.Globalization.CultureInfo.InvariantCulture), Enabled = enabled }) + "date: " + date.Date.ToString("yyyy-MM-dd"));
                    return;
                case ListView list:
                    Rows(list, lines, indent);
                    return;
            }
            var text = element is Label label ? Readable(label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text) : "";
            // A picture is named only where it is (part of) something to tap.
            var taps = (element as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
            if (element is Image image && (summary != null || taps?.Count > 0))
                text = "(image " + (image.Source as FileImageSource)?.File + (image.Source as UriImageSource)?.Uri + ")";
            // A control with a Checked or IsChecked flag of its own (e.g. a check box built from views).
            if ((element.GetType().GetProperty("Checked") ?? element.GetType().GetProperty("IsChecked"))?.GetValue(element) is bool isChecked)
                text = (isChecked ? "[x] " : "[ ] ") + text;
            if (taps?.Count > 0)
            {
                var number = Numbered(new Target { Tap = () => taps.ForEach(t => t.SendTapped((View)element)), Enabled = enabled });
                var inner = new StringBuilder(text);
                var at = lines.Count;
                lines.Add(null);
                foreach (var child in Children(element))
                    Walk(child, lines, inner, indent + "  ");
                lines[at] = indent + number + (inner.Length > 0 ? inner.ToString() : "(" + element.GetType().Name + ")");
                return;
            }
            if (text.Length > 0)
            {
                if (summary != null)
                    summary.Append(summary.Length > 0 ? " " : "").Append(text);
                else
                    lines.Add(indent + text);
            }
            foreach (var child in Children(element))
                Walk(child, lines, summary, indent);
        }

        /// <summary>The header, each row (tapped as the list would) and the footer.</summary>
        void Rows(ListView list, List<string> lines, string indent)
        {
            lists.Add(list);
            if (list.HeaderElement != null)
                Walk(list.HeaderElement, lines, null, indent);
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (list.IsGroupingEnabled)
            {
                for (var g = 0; g < items.Count; g++)
                {
                    var group = items.GetGroup(g);
                    lines.Add(indent + "-- " + CellText(group.HeaderContent));
                    for (var i = 0; i < group.Count; i++)
                    {
                        var (gi, ii, cell) = (g, i, group[i]);
                        Row(cell, () => list.NotifyRowTapped(gi, ii, cell), lines, indent);
                    }
                }
            }
            else
            {
                for (var i = 0; i < items.Count; i++)
                {
                    var (ii, cell) = (i, items[i]);
                    Row(cell, () => list.NotifyRowTapped(ii, cell), lines, indent);
                }
            }
            if (list.FooterElement != null)
                Walk(list.FooterElement, lines, null, indent);
        }

        void Row(Cell cell, Action tap, List<string> lines, string indent)
        {
            var number = Numbered(new Target { Tap = tap, Enabled = cell.IsEnabled });
            var inner = new StringBuilder(CellText(cell));
            var at = lines.Count;
            lines.Add(null);
            if (cell is ViewCell viewCell && viewCell.View != null)
                Walk(viewCell.View, lines, inner, indent + "  ");
            lines[at] = indent + number + "row: " + inner;
        }

        static string CellText(Cell cell)
        {
            return cell is TextCell text ? Readable(string.Join(" ", new[] { text.Text, text.Detail }.Where(s => !string.IsNullOrEmpty(s)))) : "";
        }

        Target Input(InputView input, Action enter)
        {
            return new Target
            {
                Tap = () => Focus(input),
                Type = text =>
                {
                    Focus(input);
                    input.Text = text;
                },
                Enter = enter,
                Enabled = input.IsEnabled
            };
        }

        Dialog Choices(Picker picker)
        {
            var dialog = new Dialog { Title = "picker: " + picker.Title, Cancel = () => { } };
            for (var i = 0; i < picker.Items.Count; i++)
            {
                var index = i;
                dialog.Buttons.Add((picker.Items[i], () => picker.SelectedIndex = index));
            }
            return dialog;
        }

        string Numbered(Target target)
        {
            return "[" + Add(target) + "] " + (target.Enabled ? "" : "(disabled) ");
        }

        static IEnumerable<Element> Children(Element element)
        {
            var children = ((IElementController)element).LogicalChildren;
            // A grid's children in reading order.
            return element is Grid ? children.OrderBy(c => Grid.GetRow(c)).ThenBy(c => Grid.GetColumn(c)) : (IEnumerable<Element>)children;
        }

        /// <summary>Icon-font glyphs (private-use characters) are shown as &lt;f002&gt;.</summary>
        static string Readable(string text)
        {
            if (string.IsNullOrEmpty(text))
                return "";
            return string.Concat(text.Select(c => c >= '\ue000' && c <= '\uf8ff' ? "<" + ((int)c).ToString("x4") + ">" : c.ToString()));
        }
    }
}
