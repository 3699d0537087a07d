// Stands in for the Android phone as a whole: MainActivity.OnCreate's start of the app
// (display size into DisplaySizeManager, the push type, new App, OnStart), the Xamarin.Forms
// Android platform (Forms.Init: platform services, system styles, idiom, device info; the
// renderers' part: IsPlatformEnabled, layout, Appearing, dialogs, focus, picker dialogs; the
// WebView in WebViewRenderer.cs, gestures in Gestures.cs, the photo picker in PhotoPicker.cs) and
// the user's finger, as typed commands. Tests use it in-process through Phone.Instance.
using System;
using System.IO;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows.Input;
using MinnanoMeishi;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace StandIn.Host
{
    /// <summary>
    /// The stand-in phone. One per process (Xamarin.Forms' platform is process-wide): use
    /// <see cref="Instance"/>. <see cref="Start"/> starts the app (again, when called again);
    /// <see cref="Do"/> runs one typed command and returns the screen; all app code runs on the
    /// phone's own <see cref="MainThread"/>, so any thread (a test's) may call these.
    /// </summary>
    public sealed class Phone
    {
        /// <summary>
        /// Keeps one phone per process and drives the app through the phone's own main thread.
        /// Start sets up the platform services once, resets the state kept per run, creates the app
        /// and sends OnStart and Appearing through the page tracker, then waits for quiet. Do
        /// parses a command, runs touches on the main thread, waits for the app to settle and
        /// returns the queued notices, any error and the screen rendered as text. Start and Do
        /// share one lock and refuse to run on the main thread, because they block while waiting
        /// for it. Unlike on a device, input reaches a view by its x:Name or text, never by screen
        /// coordinates.
        /// </summary>
        private static readonly Lazy<Phone> LazyInstance = new Lazy<Phone>(() => new Phone());

        /// <summary>The phone.</summary>
        public static Phone Instance => LazyInstance.Value;

        private readonly object _lock = new object();
        private readonly ConcurrentQueue<string> _notices = new ConcurrentQueue<string>();
        private readonly Dialogs _dialogs;
        private readonly PageTracker _tracker;
        private readonly HttpWatch _http;
        private readonly WebViews _web;
        private readonly ConditionalWeakTable<VisualElement, object> _focusHooked = new ConditionalWeakTable<VisualElement, object>();
        private ItemCache _cache;
        private PlatformServices _services;
        private bool _platformReady;
        private volatile Picker _openPicker;

        private Phone()
        {
            MainThread = new MainThread();
            MainThread.UnhandledException += e => Notice("! exception on the main thread: " + Describe(e));
            _dialogs = new Dialogs(MainThread);
            _tracker = new PageTracker(MainThread, () => PageArea);
            _cache = new ItemCache(_tracker);
            _http = new HttpWatch(MainThread);
            _web = new WebViews(MainThread, Notice,
                () => new Size(DisplayWidth, DisplayHeight - StatusBarHeight - PageTracker.ToolbarHeight), () => Density);
            ScreenWalker.WebPageLines = view => _web.For(view)?.ScreenLines();
            SettleMs = IntSetting("CARDAPP_SETTLE_MS", 300);
            MaxWaitMs = IntSetting("CARDAPP_MAX_WAIT_MS", 30000);
        }

        /// <summary>The phone's main (UI) thread.</summary>
        public MainThread MainThread { get; }

        /// <summary>How long (ms) nothing must happen before the screen is printed. Default 300
        /// (env CARDAPP_SETTLE_MS).</summary>
        public int SettleMs { get; set; }

        /// <summary>The longest (ms) a command waits for the app to settle. Default 30000
        /// (env CARDAPP_MAX_WAIT_MS).</summary>
        public int MaxWaitMs { get; set; }

        /// <summary>The display in dp, as MainActivity measures it: 360×640, density 3, status
        /// bar 24, navigation bar 48.</summary>
        public double DisplayWidth { get; set; } = 360;
        public double DisplayHeight { get; set; } = 640;
        public double Density { get; set; } = 3;
        public double StatusBarHeight { get; set; } = 24;
        public double NavigationBarHeight { get; set; } = 48;

        /// <summary>The area the app's pages get: the display below the status bar.</summary>
        public Rectangle PageArea => new Rectangle(0, 0, DisplayWidth, DisplayHeight - StatusBarHeight);

        /// <summary>The running app (Application.Current).</summary>
        public Application App => _tracker.App;

        /// <summary>The page the user sees: inside the top modal or MainPage, down through
        /// NavigationPage / TabbedPage to the current page.</summary>
        public Page CurrentPage => _tracker.CurrentChain().LastOrDefault();

        /// <summary>True once the app asked to quit or the back key left it.</summary>
        public bool QuitRequested { get; private set; }

        /// <summary>Reports something the phone did outside the screen (a URI opened, an
        /// exception); it is printed before the next screen.</summary>
        public void Notice(string text)
        {
            _notices.Enqueue(text.StartsWith("!") || text.StartsWith("*") ? text : "* " + text);
            MainThread.MarkActivity();
        }

        private void NotOnMainThread()
        {
            if (MainThread.IsCurrent)
                throw new InvalidOperationException("Start and Do wait for the phone's main thread; call them from another thread.");
        }

        private static int IntSetting(string name, int fallback)
            => int.TryParse(Environment.GetEnvironmentVariable(name), out var v) && v >= 0 ? v : fallback;

        private static string Describe(Exception e)
        {
            while (e is TargetInvocationException || (e is AggregateException a && a.InnerExceptions.Count == 1))
                e = e.InnerException;
            var frame = e.StackTrace?.Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.Contains("MinnanoMeishi"))
                ?? e.StackTrace?.Split('\n').FirstOrDefault()?.Trim();
            return e.GetType().Name + ": " + e.Message + (frame != null ? " (" + frame + ")" : "");
        }

        // ---------------------------------------------------------------- start

        /// <summary>What Forms.Init does on Android, once per process.</summary>
        private void SetUpPlatform()
        {
            if (_platformReady) return;
            var services = _services = new PlatformServices(MainThread, Notice, () => new[] { typeof(MinnanoMeishi.App).Assembly, typeof(Phone).Assembly });
            services.QuitRequested += () => QuitRequested = true;
            Device.PlatformServices = services;
            Device.Info = new PhoneDeviceInfo(DisplayWidth, DisplayHeight, Density);
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlowDirection(FlowDirection.LeftToRight);
            Device.SetFlags(new[] { "CollectionView_Experimental" });
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            DependencyService.Register<IDeviceService, DeviceService>();
            DeviceService.Notice = Notice;
            // Plugin.Media's photo picker: answered with the photo command.
            Plugin.Media.CrossMedia.Current = new PhotoPicker(_dialogs);
            _dialogs.Subscribe();
            _http.Start();
            _tracker.ElementEnabled = element =>
            {
                HookFocus(element);
                // A WebView's renderer: a tab of the phone's Chromium.
                if (element is WebView webView) _web.Attach(webView);
            };
            _platformReady = true;
        }

        /// <summary>
        /// Starts the app as MainActivity.OnCreate does: display size into DisplaySizeManager,
        /// <c>new App(push)</c> on the main thread (Application.Current), its pages shown, OnStart,
        /// the first page's Appearing; then waits for it to settle. Called again, it drops the
        /// running app and starts a new one in the same process (reset the app's own statics first).
        /// </summary>
        public void Start(PushNotificationManager.PushType push)
        {
            NotOnMainThread();
            lock (_lock)
            {
                // The old app's WebViews and their browser go with it.
                _web.Shutdown();
                MainThread.Invoke(() =>
                {
                    SetUpPlatform();
                    _tracker.Detach();
                    _dialogs.Clear();
                    _cache = new ItemCache(_tracker);
                    _openPicker = null;
                    QuitRequested = false;
                    while (_notices.TryDequeue(out _)) { }

                    // Android gives every app its own files folder (SpecialFolder.Personal); here it is
                    // made under HOME, where GetFolderPath finds it.
                    Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify));

                    DisplaySizeManager.displayWidth = DisplayWidth;
                    DisplaySizeManager.displayHeight = DisplayHeight;
                    DisplaySizeManager.statusBarHeight = StatusBarHeight;
                    DisplaySizeManager.navigationBarHeight = NavigationBarHeight;
                    DisplaySizeManager.density = Density;

                    var app = new MinnanoMeishi.App(push);
                    Application.SetCurrentApplication(app);
                    _tracker.Attach(app);
                    // MainActivity.WebviewHideKeyboardMeasures: the window resizes for the keyboard.
                    Xamarin.Forms.PlatformConfiguration.AndroidSpecific.Application.UseWindowSoftInputModeAdjust(
                        app.On<Xamarin.Forms.PlatformConfiguration.Android>(),
                        Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Resize);
                    app.SendStart();
                    _tracker.Activate();
                });
                Settle();
            }
        }

        // ---------------------------------------------------------------- screen

        /// <summary>A Device.StartTimer whose first tick is due within this many ms is waited for
        /// before the screen is printed. Default 2000 (env CARDAPP_TIMER_WAIT_MS).</summary>
        public int TimerWaitMs { get; set; } = IntSetting("CARDAPP_TIMER_WAIT_MS", 2000);

        private bool Settle()
        {
            bool settled = MainThread.WaitQuiet(SettleMs, MaxWaitMs, () => _dialogs.Any || _openPicker != null,
                () => _http.InFlight > 0 || _web.Busy || (_services != null && _services.TimerDueWithin(TimerWaitMs)));
            if (!settled) Notice("* still busy after " + MaxWaitMs + " ms" + (_http.InFlight > 0 ? " (" + _http.InFlight + " request(s) in flight)" : "")
                + (_web.Busy ? " (a web page is loading)" : ""));
            return settled;
        }

        /// <summary>The screen as text (without waiting or taking notices).</summary>
        public string Screen()
        {
            // The shown web pages are read first, off the main thread (the browser may need it).
            if (!MainThread.IsCurrent) _web.RefreshSnapshots(3000);
            string text = null;
            if (!MainThread.IsBusy || MainThread.IsCurrent)
            {
                bool done = MainThread.Invoke(() => { text = Render(true); }, 5000);
                if (done) return text;
            }
            // The main thread is blocked (waiting on the network or a dialog): read as it is.
            return "(the main thread is busy)\n" + Render(false);
        }

        private string Render(bool onMain)
        {
            try
            {
                return RenderScreen(onMain);
            }
            catch (Exception e)
            {
                return "! the screen could not be read: " + Describe(e) + "\n";
            }
        }

        private string RenderScreen(bool onMain)
        {
            var app = _tracker.App;
            if (app == null) return "(no app)\n";
            var chain = _tracker.CurrentChain();
            if (onMain && chain.Count > 0)
            {
                _tracker.EnableTree(chain[0]);
                _tracker.LayoutShown(chain);
            }
            if (onMain) _web.Prune(IsInApp);
            var sb = new StringBuilder();
            if (chain.Count == 0)
            {
                sb.Append("(no page)\n");
            }
            else
            {
                var leaf = chain[chain.Count - 1];
                int modals = app.NavigationProxy.ModalStack.Count;
                sb.Append("== ").Append(leaf.GetType().Name);
                if (!string.IsNullOrEmpty(leaf.Title)) sb.Append(' ').Append(ScreenWalker.Quote(leaf.Title));
                if (modals > 0) sb.Append(" (modal ").Append(modals).Append(')');
                sb.Append(" ==\n");

                var nav = chain.OfType<NavigationPage>().LastOrDefault();
                if (nav?.CurrentPage != null && NavigationPage.GetHasNavigationBar(nav.CurrentPage))
                {
                    var page = nav.CurrentPage;
                    sb.Append("navbar ").Append(ScreenWalker.Quote(page.Title));
                    var icon = ScreenWalker.Source(Bindable(page, "NavigationIcon") as ImageSource);
                    if (icon != null) sb.Append(" nav-button=").Append(icon);
                    else if (nav.Navigation.NavigationStack.Count >= 2 && NavigationPage.GetHasBackButton(page)) sb.Append(" back-button");
                    foreach (var item in page.ToolbarItems) sb.Append(" [").Append(item.Text).Append(']');
                    sb.Append('\n');
                }
                else if (leaf.ToolbarItems.Count > 0)
                {
                    sb.Append("toolbar");
                    foreach (var item in leaf.ToolbarItems) sb.Append(" [").Append(item.Text).Append(']');
                    sb.Append('\n');
                }
                var tabs = chain.OfType<TabbedPage>().LastOrDefault();
                if (tabs != null)
                {
                    sb.Append("tabs");
                    int i = 0;
                    foreach (var child in tabs.Children)
                    {
                        sb.Append(i == 0 ? " " : " | ").Append(child == tabs.CurrentPage ? "*" : "").Append('[').Append(i).Append("] ")
                            .Append(ScreenWalker.Quote(child.Title));
                        i++;
                    }
                    sb.Append('\n');
                }
                if (leaf.IsBusy) sb.Append("busy\n");

                foreach (var node in ScreenWalker.Walk(leaf, _cache))
                {
                    if (onMain && node.Element is Picker p) HookPicker(p);
                    sb.Append(' ', node.Depth * 2).Append(node.Line).Append('\n');
                }
            }

            var picker = _openPicker;
            if (picker != null)
            {
                sb.Append("picker-dialog ").Append(ScreenWalker.Quote(picker.Title));
                var name = ScreenWalker.NameOf(picker);
                if (name != null) sb.Append(" #").Append(name);
                sb.Append(':');
                var items = ScreenWalker.PickerItems(picker);
                for (int i = 0; i < items.Count; i++) sb.Append(i == 0 ? " " : " | ").Append('[').Append(i).Append("] ").Append(items[i]);
                sb.Append('\n');
            }
            foreach (var d in _dialogs.Pending)
            {
                if (d.Arguments is PhotoPickRequest)
                {
                    sb.Append(d.Kind);
                    foreach (var b in d.Buttons) sb.Append(" [").Append(b).Append(']');
                    sb.Append('\n');
                    continue;
                }
                sb.Append(d.Kind).Append(' ').Append(ScreenWalker.Quote(d.Title));
                if (d.Message != null) sb.Append(": ").Append(ScreenWalker.Quote(d.Message));
                if (d.Arguments is PromptArguments pa)
                {
                    if (!string.IsNullOrEmpty(pa.Placeholder)) sb.Append(" placeholder=").Append(ScreenWalker.Quote(pa.Placeholder));
                    if (!string.IsNullOrEmpty(pa.InitialValue)) sb.Append(" text=").Append(ScreenWalker.Quote(pa.InitialValue));
                }
                foreach (var b in d.Buttons) sb.Append(" [").Append(b).Append(']');
                sb.Append('\n');
            }
            return sb.ToString();
        }

        /// <summary>True while the element is part of the running app (its page not popped or replaced).</summary>
        private bool IsInApp(Element element)
        {
            var app = _tracker.App;
            if (app == null) return false;
            var top = element;
            while (top.Parent != null) top = top.Parent;
            return ReferenceEquals(top, app) || (top is Page page && app.NavigationProxy.ModalStack.Contains(page));
        }

        /// <summary>Closes the phone's browser (the host exits).</summary>
        public void Close()
        {
            _web.Shutdown();
        }

        /// <summary>A bindable property of the page by name (e.g. CustomContentPage's
        /// NavigationCommand), read through its static "…Property" field.</summary>
        private static object Bindable(BindableObject obj, string name)
        {
            for (var t = obj.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                var field = t.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
                if (field?.GetValue(null) is BindableProperty bp) return obj.GetValue(bp);
            }
            return null;
        }

        // ---------------------------------------------------------------- focus and pickers

        /// <summary>Like the renderers: Focus()/Unfocus() requests are granted, and a picker that
        /// gets focus opens its dialog.</summary>
        private void HookFocus(VisualElement element)
        {
            if (_focusHooked.TryGetValue(element, out _)) return;
            _focusHooked.Add(element, null);
            element.FocusChangeRequested += (s, e) =>
            {
                ((IElementController)element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, e.Focus);
                e.Result = true;
                if (element is Picker p && e.Focus && p.IsEnabled) OpenPicker(p);
            };
            if (element is Picker picker) HookPicker(picker);
        }

        /// <summary>A picker with an Action field ShowPicker (the app's CustomPicker) gets it set
        /// to open the dialog, as its renderer does.</summary>
        private void HookPicker(Picker picker)
        {
            var field = picker.GetType().GetField("ShowPicker", BindingFlags.Public | BindingFlags.Instance);
            if (field != null && field.FieldType == typeof(Action) && field.GetValue(picker) == null)
                field.SetValue(picker, new Action(() => OpenPicker(picker)));
        }

        private void OpenPicker(Picker picker)
        {
            _openPicker = picker;
            MainThread.MarkActivity();
        }

        // ---------------------------------------------------------------- commands

        /// <summary>
        /// Runs one command (see README: tap, type, pick, item, answer, back, backkey, tab, touch,
        /// pan, pinch, tapview, photo, web, wait, screen, quit), waits for the app to settle and
        /// returns the notices, any error line ("! …") and the screen.
        /// </summary>
        public string Do(string command)
        {
            NotOnMainThread();
            lock (_lock)
            {
                command = (command ?? "").Trim();
                int sp = command.IndexOf(' ');
                var verb = (sp < 0 ? command : command.Substring(0, sp)).ToLowerInvariant();
                var rest = sp < 0 ? "" : command.Substring(sp + 1).Trim();
                string error = null;
                switch (verb)
                {
                    case "":
                    case "screen":
                        break;
                    case "quit":
                        QuitRequested = true;
                        return "";
                    case "wait":
                        if (!int.TryParse(rest, out var ms) || ms < 0) error = "wait needs milliseconds";
                        else Thread.Sleep(ms);
                        break;
                    case "answer":
                        error = Answer(rest);
                        break;
                    case "photo":
                        error = Photo(rest);
                        break;
                    case "web":
                        error = Web(rest);
                        break;
                    case "touch":
                    case "pan":
                    case "pinch":
                    case "tapview":
                    case "tap":
                    case "type":
                    case "pick":
                    case "slide":
                    case "item":
                    case "back":
                    case "backkey":
                    case "tab":
                        error = OnMain(() => Touch(verb, rest));
                        break;
                    default:
                        error = "unknown command \"" + verb + "\" (tap, type, pick, slide, item, answer, back, backkey, tab, touch, pan, pinch, tapview, photo, web, wait, screen, quit)";
                        break;
                }
                if (App == null) return (error != null ? "! " + error + "\n" : "") + "(no app: call Start first)\n";
                Settle();
                var sb = new StringBuilder();
                while (_notices.TryDequeue(out var n)) sb.Append(n).Append('\n');
                if (error != null) sb.Append("! ").Append(error).Append('\n');
                sb.Append(Screen());
                return sb.ToString();
            }
        }

        /// <summary>Runs a touch on the main thread; a blocked main thread leaves it queued.</summary>
        private string OnMain(Func<string> touch)
        {
            string result = null;
            Exception error = null;
            int state = 0; // 0 queued, 1 running, 2 done
            int claim = 0; // 1: the touch finished first, 2: the caller stopped waiting first
            var done = new ManualResetEventSlim(false);
            MainThread.Post(() =>
            {
                Volatile.Write(ref state, 1);
                try { result = touch(); }
                catch (Exception e) { error = e; }
                finally
                {
                    Volatile.Write(ref state, 2);
                    if (Interlocked.CompareExchange(ref claim, 1, 0) == 2)
                    {
                        // Nobody waits for this answer any more: report it before the next screen.
                        if (error != null) Notice("! exception: " + Describe(error));
                        else if (result != null) Notice("! " + result);
                    }
                    done.Set();
                }
            });
            var sw = System.Diagnostics.Stopwatch.StartNew();
            while (!done.Wait(10))
            {
                // The touch runs but the app blocks the main thread waiting for a dialog.
                bool blockedOnDialog = Volatile.Read(ref state) == 1 && (_dialogs.Any || _openPicker != null)
                    && MainThread.QuietForMs >= SettleMs;
                if (blockedOnDialog || sw.ElapsedMilliseconds >= MaxWaitMs)
                {
                    if (Interlocked.CompareExchange(ref claim, 2, 0) == 0)
                        return Volatile.Read(ref state) == 0 ? "the main thread is busy; the touch waits in its queue" : null;
                    done.Wait();
                    break;
                }
            }
            if (error != null) return "exception: " + Describe(error);
            return result;
        }

        /// <summary>photo &lt;file path&gt; | photo cancel: answers the open photo picker.</summary>
        private string Photo(string rest)
        {
            if (!_dialogs.Pending.Any(d => d.Arguments is PhotoPickRequest)) return "no photo picker is open";
            var typed = (rest ?? "").Trim();
            if (typed == "cancel") return _dialogs.AnswerPhoto(null);
            var problem = PhotoPicker.Check(typed, out var path);
            return problem ?? _dialogs.AnswerPhoto(path);
        }

        /// <summary>web link|fill|submit|js …: on the shown page's (first) WebView, in its
        /// browser tab; this thread waits, the app hears of it on the main thread.</summary>
        private string Web(string rest)
        {
            rest = (rest ?? "").Trim();
            int sp = rest.IndexOf(' ');
            var sub = (sp < 0 ? rest : rest.Substring(0, sp)).ToLowerInvariant();
            var args = sp < 0 ? "" : rest.Substring(sp + 1);
            if (sub.Length == 0) return "web link|fill|submit|js …";
            if (App == null) return "no app";
            WebView view = null;
            string problem = null;
            bool done = MainThread.Invoke(() =>
            {
                if (_dialogs.Any || _openPicker != null)
                {
                    problem = "a dialog is open: answer it first";
                    return;
                }
                var leaf = _tracker.CurrentChain().LastOrDefault();
                view = leaf == null ? null : ScreenWalker.Walk(leaf, _cache).Select(n => n.Element).OfType<WebView>().FirstOrDefault();
            }, 5000);
            if (!done) return "the main thread is busy";
            if (problem != null) return problem;
            if (view == null) return "no web view on the screen";
            var renderer = _web.For(view);
            if (renderer == null) return "the web view has no renderer yet";
            return renderer.Command(sub, args, Math.Max(5000, Math.Min(MaxWaitMs, 30000)));
        }

        private string Answer(string text)
        {
            if (!_dialogs.Any && _openPicker != null)
                return OnMain(() => ChoosePickerItem(_openPicker, text));
            return _dialogs.Answer(text);
        }

        private string Touch(string verb, string rest)
        {
            if (App == null) return "no app";
            if (verb != "backkey" && (_dialogs.Any || _openPicker != null))
                return "a dialog is open: answer it first";
            var chain = _tracker.CurrentChain();
            var leaf = chain.LastOrDefault();
            if (leaf == null) return "no page is shown";
            var nodes = ScreenWalker.Walk(leaf, _cache);
            switch (verb)
            {
                case "tap": return Tap(nodes, leaf, rest);
                case "type": return TypeInto(nodes, rest);
                case "pick": return Pick(nodes, rest);
                case "slide": return Slide(nodes, rest);
                case "item": return Item(nodes, rest);
                case "back": return Back(chain);
                case "backkey": return BackKey(chain);
                case "tab": return Tab(chain, rest);
                case "touch": return Gestures.Touch(leaf, nodes, rest);
                case "pan": return Gestures.Pan(MainThread, leaf, nodes, rest);
                case "pinch": return Gestures.Pinch(MainThread, leaf, nodes, rest);
                case "tapview": return Gestures.TapView(leaf, nodes, rest);
            }
            return "unknown command";
        }

        private static string Unquote(string s)
        {
            s = (s ?? "").Trim();
            if (s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"') s = s.Substring(1, s.Length - 2);
            return s;
        }

        /// <summary>By x:Name, then text (exact, trimmed, any case, escaped \n), then a unique
        /// partial match; the first on the screen wins. "target#N" is the Nth of that x:Name or
        /// text on the screen (a view in another row of a list).</summary>
        private static ScreenNode Find(IEnumerable<ScreenNode> nodes, string target, Func<ScreenNode, bool> filter)
        {
            var list = nodes.Where(filter).ToList();
            var t = Unquote(target);
            Func<string, string> esc = s => s?.Replace("\r\n", "\\n").Replace("\n", "\\n");
            int hash = t.LastIndexOf('#');
            if (hash > 0 && int.TryParse(t.Substring(hash + 1), NumberStyles.None, CultureInfo.InvariantCulture, out var nth) && nth > 0)
            {
                var named = t.Substring(0, hash);
                return list.Where(n => n.Name == named || esc(n.Text)?.Trim() == named).Skip(nth - 1).FirstOrDefault();
            }
            var found = list.FirstOrDefault(n => n.Name == t)
                ?? list.FirstOrDefault(n => n.Text != null && (n.Text == t || esc(n.Text) == t))
                ?? list.FirstOrDefault(n => n.Text != null && (n.Text.Trim() == t || esc(n.Text).Trim() == t))
                ?? list.FirstOrDefault(n => string.Equals(n.Name, t, StringComparison.OrdinalIgnoreCase)
                    || (n.Text != null && string.Equals(esc(n.Text).Trim(), t, StringComparison.OrdinalIgnoreCase)));
            if (found != null || t.Length == 0) return found;
            var partial = list.Where(n => n.Text != null && esc(n.Text).IndexOf(t, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            return partial.Count == 1 ? partial[0] : null;
        }

        /// <summary>Splits "target text": a quoted target, else the shortest leading words that
        /// name something that passes the filter.</summary>
        private static (ScreenNode node, string text) FindWithText(IEnumerable<ScreenNode> nodes, string rest, Func<ScreenNode, bool> filter)
        {
            rest = rest ?? "";
            if (rest.StartsWith("\""))
            {
                int end = rest.IndexOf('"', 1);
                if (end > 0)
                {
                    var node = Find(nodes, rest.Substring(1, end - 1), filter);
                    var text = rest.Substring(end + 1);
                    return (node, text.StartsWith(" ") ? text.Substring(1) : text);
                }
            }
            for (int i = 0; i <= rest.Length; i++)
            {
                if (i < rest.Length && rest[i] != ' ') continue;
                var target = rest.Substring(0, i);
                var text = i < rest.Length ? rest.Substring(i + 1) : "";
                var list = nodes.Where(filter).ToList();
                var exact = list.FirstOrDefault(n => n.Name == target || (n.Text != null && n.Text.Trim() == target.Trim()));
                if (exact != null) return (exact, text);
            }
            // Looser: the first word with any-case or partial matching.
            int sp = rest.IndexOf(' ');
            var first = sp < 0 ? rest : rest.Substring(0, sp);
            return (Find(nodes, first, filter), sp < 0 ? "" : rest.Substring(sp + 1));
        }

        private static string Label(ScreenNode n) => n.Name != null ? "#" + n.Name : ScreenWalker.Quote(n.Text);

        private string Tap(List<ScreenNode> nodes, Page page, string target)
        {
            if (string.IsNullOrWhiteSpace(target)) return "tap what?";
            var node = Find(nodes, target, n => n.Kind != "list" && n.Kind != "row" && n.Element != null);
            if (node == null)
            {
                // A toolbar item (the navigation bar's right-hand buttons).
                var t = Unquote(target);
                var item = page.ToolbarItems.FirstOrDefault(i => i.Text == t || string.Equals(i.Text?.Trim(), t, StringComparison.OrdinalIgnoreCase));
                if (item != null)
                {
                    if (!item.IsEnabled) return "toolbar item \"" + item.Text + "\" is disabled";
                    ((IMenuItemController)item).Activate();
                    return null;
                }
                if (nodes.Any(n => n.Kind == "web" && n.Text.IndexOf(ScreenWalker.Quote(t), StringComparison.Ordinal) >= 0))
                    return "\"" + t + "\" is in the web page: use web link / web fill / web submit";
                return "nothing called \"" + t + "\" on the screen";
            }
            // The target is chosen from the screen list by name or text with no hit test, so a
            // view lying under an overlapping one still gets the tap, where on a device the view
            // on top would take it.
            return TapElement(nodes, node.Element, Label(node));
        }

        /// <summary>A tap lands on the element and goes up to the first thing that takes it, as
        /// Android's touch dispatch does.</summary>
        private string TapElement(List<ScreenNode> nodes, Element element, string label)
        {
            for (var cur = element; cur != null && !(cur is Page); cur = cur.Parent)
            {
                var row = nodes.FirstOrDefault(n => n.Kind == "row" && ReferenceEquals(n.Element, cur));
                switch (cur)
                {
                    case IButtonController button when cur is VisualElement bve:
                        if (!bve.IsEnabled) return label + " is disabled";
                        button.SendPressed();
                        button.SendReleased();
                        button.SendClicked();
                        return null;
                    case Switch sw:
                        if (!sw.IsEnabled) return label + " is disabled";
                        ((IElementController)sw).SetValueFromRenderer(Switch.IsToggledProperty, !sw.IsToggled);
                        return null;
                    case CheckBox check:
                        if (!check.IsEnabled) return label + " is disabled";
                        ((IElementController)check).SetValueFromRenderer(CheckBox.IsCheckedProperty, !check.IsChecked);
                        return null;
                    case Picker picker:
                        if (!picker.IsEnabled) return label + " is disabled";
                        picker.Focus();
                        OpenPicker(picker);
                        return null;
                    case InputView input:
                        if (!input.IsEnabled) return label + " is disabled";
                        input.Focus();
                        // Focus here opens no soft keyboard and leaves PageArea unchanged, while
                        // on a device the keyboard opens and, with the Resize mode set in Start,
                        // the window shrinks.
                        return null;
                    case View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                        if (!view.IsEnabled) return label + " is disabled";
                        foreach (var rec in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                            rec.SendTapped(view);
                        return null;
                }
                if (row != null) return TapRow(row);
            }
            return label + " takes no taps";
        }

        private string TapRow(ScreenNode row)
        {
            switch (row.List)
            {
                case ListView list:
                    {
                        var cell = row.Element as Cell;
                        if (cell != null && !cell.IsEnabled) return "row " + row.Row + " is disabled";
                        if (list.IsGroupingEnabled) list.NotifyRowTapped(row.Group, row.Row, cell);
                        else list.NotifyRowTapped(row.Row, cell);
                        return null;
                    }
                case CarouselView carousel:
                    {
                        // A swipe to the row.
                        var controller = (IElementController)carousel;
                        // The carousel jumps straight to the row through Position and CurrentItem,
                        // without the scrolling and intermediate positions a swipe on a device
                        // would produce.
                        controller.SetValueFromRenderer(CarouselView.PositionProperty, row.Row);
                        controller.SetValueFromRenderer(CarouselView.CurrentItemProperty, row.Item);
                        return null;
                    }
                case ItemsView items:
                    {
                        bool done = false;
                        if (items is SelectableItemsView s && s.SelectionMode != SelectionMode.None)
                        {
                            if (s.SelectionMode == SelectionMode.Single)
                            {
                                s.SelectedItem = row.Item;
                            }
                            else
                            {
                                var selected = s.SelectedItems;
                                if (selected.Contains(row.Item)) selected.Remove(row.Item);
                                else selected.Add(row.Item);
                            }
                            done = true;
                        }
                        if (row.Element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                        {
                            foreach (var rec in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                                rec.SendTapped(view);
                            done = true;
                        }
                        return done ? null : "the list's selection is off and row " + row.Row + " takes no taps";
                    }
            }
            return "not a list row";
        }

        private string TypeInto(List<ScreenNode> nodes, string rest)
        {
            var (node, text) = FindWithText(nodes, rest, n => n.Kind == "entry");
            if (node == null) return "no entry \"" + rest + "\" on the screen";
            text = text.Replace("\\n", "\n");
            switch (node.Element)
            {
                case InputView input:
                    {
                        if (!input.IsEnabled) return Label(node) + " is disabled";
                        if (input.IsReadOnly) return Label(node) + " is read-only";
                        if (input.MaxLength >= 0 && text.Length > input.MaxLength) text = text.Substring(0, input.MaxLength);
                        var controller = (IElementController)input;
                        controller.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
                        // The whole text replaces the old value in one step, so TextChanged fires
                        // once, and Completed (or the search action) follows at once; on a device
                        // each keystroke changes the text, and Completed waits for the keyboard's
                        // action key.
                        controller.SetValueFromRenderer(InputView.TextProperty, text);
                        switch (input)
                        {
                            case Entry entry: ((IEntryController)entry).SendCompleted(); break;
                            case Editor editor: ((IEditorController)editor).SendCompleted(); break;
                            case SearchBar search: ((ISearchBarController)search).OnSearchButtonPressed(); break;
                        }
                        controller.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
                        return null;
                    }
                case EntryCell cell:
                    if (!cell.IsEnabled) return Label(node) + " is disabled";
                    ((IElementController)cell).SetValueFromRenderer(EntryCell.TextProperty, text);
                    ((IEntryCellController)cell).SendCompleted();
                    return null;
            }
            return Label(node) + " takes no text";
        }

        private string Pick(List<ScreenNode> nodes, string rest)
        {
            rest = (rest ?? "").Trim();
            int sp = rest.LastIndexOf(' ');
            if (sp < 0) return "pick needs a picker and an index";
            var target = rest.Substring(0, sp);
            var choice = rest.Substring(sp + 1);
            var node = Find(nodes, target, n => n.Kind == "picker");
            if (node == null) return "no picker \"" + Unquote(target) + "\" on the screen";
            var picker = (Picker)node.Element;
            if (!picker.IsEnabled) return Label(node) + " is disabled";
            return ChoosePickerItem(picker, choice);
        }

        /// <summary>Drags a slider to a value, as its renderer does (clamped to its range).</summary>
        private string Slide(List<ScreenNode> nodes, string rest)
        {
            rest = (rest ?? "").Trim();
            int sp = rest.LastIndexOf(' ');
            if (sp < 0 || !double.TryParse(rest.Substring(sp + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                return "slide needs a slider and a value";
            var target = rest.Substring(0, sp);
            var node = Find(nodes, target, n => n.Kind == "slider");
            if (node == null) return "no slider \"" + Unquote(target) + "\" on the screen";
            var slider = (Slider)node.Element;
            if (!slider.IsEnabled) return Label(node) + " is disabled";
            ((ISliderController)slider).SendDragStarted();
            ((IElementController)slider).SetValueFromRenderer(Slider.ValueProperty, Math.Max(slider.Minimum, Math.Min(slider.Maximum, value)));
            ((ISliderController)slider).SendDragCompleted();
            return null;
        }

        private string ChoosePickerItem(Picker picker, string choice)
        {
            var items = ScreenWalker.PickerItems(picker);
            choice = Unquote(choice);
            if (!int.TryParse(choice, NumberStyles.Integer, CultureInfo.InvariantCulture, out var index))
                index = items.FindIndex(i => i == choice || string.Equals(i?.Trim(), choice, StringComparison.OrdinalIgnoreCase));
            if (index < 0 || index >= items.Count) return "the picker has no item " + ScreenWalker.Quote(choice) + " (" + items.Count + " items)";
            var controller = (IElementController)picker;
            controller.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            controller.SetValueFromRenderer(Picker.SelectedIndexProperty, index);
            controller.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            _openPicker = null;
            return null;
        }

        private string Item(List<ScreenNode> nodes, string rest)
        {
            rest = (rest ?? "").Trim();
            int sp = rest.LastIndexOf(' ');
            if (sp < 0) return "item needs a list and an index";
            var target = Unquote(rest.Substring(0, sp));
            var index = rest.Substring(sp + 1);
            var lists = nodes.Where(n => n.Kind == "list").ToList();
            var list = lists.FirstOrDefault(n => n.Name == target)
                ?? (int.TryParse(target, out var number) ? lists.FirstOrDefault(n => n.ListNumber == number) : null)
                ?? lists.FirstOrDefault(n => string.Equals(n.Name, target, StringComparison.OrdinalIgnoreCase));
            if (list == null) return "no list \"" + target + "\" on the screen";
            var rows = nodes.Where(n => n.Kind == "row" && ReferenceEquals(n.List, list.Element)).ToList();
            ScreenNode row = null;
            var parts = index.Split('.');
            if (parts.Length == 2 && int.TryParse(parts[0], out var g) && int.TryParse(parts[1], out var r))
                row = rows.FirstOrDefault(n => n.Group == g && n.Row == r);
            else if (int.TryParse(index, out var flat) && flat >= 0 && flat < rows.Count)
                row = rows[flat];
            if (row == null) return "the list has no row " + index + " (" + rows.Count + " rows)";
            return TapRow(row);
        }

        /// <summary>
        /// The navigation bar's left button, as the app's Android navigation renderer handles it:
        /// with a NavigationIcon on the page (CustomContentPage) its NavigationCommand runs;
        /// else, with two or more pages in the stack and a back button, the back arrow pops
        /// through the app's PageManager.PopAsync(true, true, null).
        /// </summary>
        private string Back(List<Page> chain)
        {
            var nav = chain.OfType<NavigationPage>().LastOrDefault();
            if (nav == null || nav.CurrentPage == null || !NavigationPage.GetHasNavigationBar(nav.CurrentPage))
                return "there is no navigation bar on this page (backkey is Android's back key)";
            var page = nav.CurrentPage;
            if (page is TabbedPage tabbed) page = tabbed.Children.FirstOrDefault() ?? page;
            if (Bindable(page, "NavigationIcon") != null)
            {
                if (Bindable(page, "NavigationCommand") is ICommand command)
                {
                    var parameter = Bindable(page, "NavigationCommandParameter");
                    if (command.CanExecute(parameter)) command.Execute(parameter);
                }
                return null;
            }
            if (nav.Navigation.NavigationStack.Count >= 2 && NavigationPage.GetHasBackButton(nav.CurrentPage))
            {
                var pageManager = typeof(MinnanoMeishi.App).Assembly.GetType("MinnanoMeishi.PageManager");
                var pop = pageManager?.GetMethods(BindingFlags.Public | BindingFlags.Static)
                    .FirstOrDefault(m => m.Name == "PopAsync" && m.GetParameters().Length == 3);
                if (pop != null) pop.Invoke(null, new object[] { true, true, null });
                else nav.PopAsync();
                return null;
            }
            return "the navigation bar has no back or navigation button here (backkey is Android's back key)";
        }

        /// <summary>Android's back key: the shown page's OnBackButtonPressed, else the app leaves
        /// the screen (the activity finishes).</summary>
        private string BackKey(List<Page> chain)
        {
            if (_openPicker != null)
            {
                _openPicker = null;
                return null;
            }
            var topDialog = _dialogs.Pending.LastOrDefault();
            if (topDialog != null && topDialog.Arguments is PhotoPickRequest)
                return _dialogs.AnswerPhoto(null);
            if (topDialog != null)
                return "the dialog is not dismissed by the back key here: answer it";
            var root = chain.FirstOrDefault();
            if (root == null) return "no page is shown";
            if (!root.SendBackButtonPressed())
            {
                Notice("back key left the app");
                // On a device the activity would finish here; this only sets QuitRequested and
                // leaves the app loaded, so Screen and Do still see its pages.
                QuitRequested = true;
            }
            return null;
        }

        private string Tab(List<Page> chain, string target)
        {
            var tabs = chain.OfType<TabbedPage>().LastOrDefault();
            if (tabs == null) return "no tabs on the screen";
            var t = Unquote(target);
            var children = tabs.Children.ToList();
            var page = int.TryParse(t, out var i) && i >= 0 && i < children.Count ? children[i]
                : children.FirstOrDefault(c => c.Title == t || string.Equals(c.Title?.Trim(), t, StringComparison.OrdinalIgnoreCase));
            if (page == null) return "no tab \"" + t + "\"";
            tabs.CurrentPage = page;
            return null;
        }
    }
}
