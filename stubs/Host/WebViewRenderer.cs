// Stands in for Android's WebView (Chromium) and Xamarin.Forms.Platform.Android's
// WebViewRenderer with its FormsWebViewClient: Debian's chromium (/usr/bin/chromium, headless)
// driven through PuppeteerSharp, one tab per Xamarin.Forms WebView that has a renderer. It loads
// the WebView's Source, raises Navigating before each main-frame navigation (http(s) through
// request interception, other schemes such as close://, native://, fileupload://, mailto: and
// tel: through the CDP event Page.frameRequestedNavigation) and Navigated after each load, and
// answers EvaluateJavaScriptAsync (and CustomWebView.CustomEvaluateJavaScriptAsync) with the
// page's JavaScript. It also reads the page for the screen and takes the typed web commands.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using PuppeteerSharp;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using WebNavigationEvent = Xamarin.Forms.WebNavigationEvent;

namespace StandIn.Host
{
    /// <summary>
    /// The phone's Chromium: one headless browser process for the running app (started when the
    /// first WebView gets its renderer, closed when the app is started again or the host exits)
    /// and the renderers of the WebViews.
    /// </summary>
    internal sealed class WebViews
    {
        /// <summary>The flags the browser is started with, besides a fresh --user-data-dir.</summary>
        public static readonly string[] BrowserArgs =
        {
            "--no-sandbox", "--disable-gpu", "--disable-quic", "--no-first-run",
            "--disable-background-networking", "--disable-component-update", "--disable-sync",
            // Android's WebView keeps no back-forward cache: going back loads the page again
            // (with Navigating and Navigated).
            "--disable-back-forward-cache",
        };

        private readonly object _lock = new object();
        private readonly ConditionalWeakTable<WebView, WebViewRenderer> _byView = new ConditionalWeakTable<WebView, WebViewRenderer>();
        private readonly List<WebViewRenderer> _renderers = new List<WebViewRenderer>();
        private Task<IBrowser> _browser;
        private string _userDataDir;
        private bool _exitHooked;
        private readonly List<PosixSignalRegistration> _signals = new List<PosixSignalRegistration>();

        public WebViews(MainThread main, Action<string> notice, Func<Size> defaultSize, Func<double> density)
        {
            Main = main;
            Notice = notice;
            DefaultSize = defaultSize;
            Density = density;
        }

        public MainThread Main { get; }
        public Action<string> Notice { get; }
        public Func<Size> DefaultSize { get; }
        public Func<double> Density { get; }

        /// <summary>The browser binary: env CARDAPP_CHROMIUM, else Debian's /usr/bin/chromium.</summary>
        public static string ExecutablePath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("CARDAPP_CHROMIUM");
                return string.IsNullOrEmpty(path) ? "/usr/bin/chromium" : path;
            }
        }

        /// <summary>True while a page loads, its requests are in flight or a script runs.</summary>
        public bool Busy
        {
            get
            {
                lock (_lock) return _renderers.Any(r => r.Busy);
            }
        }

        public WebViewRenderer For(WebView view)
        {
            if (view == null) return null;
            lock (_lock) return _byView.TryGetValue(view, out var r) && !r.Disposed ? r : null;
        }

        /// <summary>A WebView got its (stand-in) renderer: on the main thread.</summary>
        public void Attach(WebView view)
        {
            lock (_lock)
            {
                if (_byView.TryGetValue(view, out var old))
                {
                    if (!old.Disposed) return;
                    _byView.Remove(view);
                }
                var renderer = new WebViewRenderer(this, view);
                _byView.Add(view, renderer);
                _renderers.Add(renderer);
                renderer.Start();
            }
        }

        /// <summary>Renderers whose WebView has left the app (its page popped or replaced) are
        /// disposed and their tabs closed, as Android disposes the renderers of removed pages.</summary>
        public void Prune(Func<Element, bool> attached)
        {
            List<WebViewRenderer> gone;
            lock (_lock)
            {
                gone = _renderers.Where(r => !attached(r.Element)).ToList();
                foreach (var r in gone)
                {
                    _renderers.Remove(r);
                    _byView.Remove(r.Element);
                }
            }
            foreach (var r in gone)
            {
                r.Dispose();
                // A renderer made again later (the page shown again) loads the Source again.
                r.Element.IsPlatformEnabled = false;
            }
        }

        /// <summary>The browser, launched on first use.</summary>
        public Task<IBrowser> Browser()
        {
            lock (_lock)
            {
                if (_browser == null)
                {
                    _browser = Task.Run(Launch);
                    if (!_exitHooked)
                    {
                        _exitHooked = true;
                        AppDomain.CurrentDomain.ProcessExit += (s, e) => Shutdown();
                        // A terminated host (SIGTERM, SIGHUP, SIGINT) closes the browser too, then ends.
                        foreach (var signal in new[] { PosixSignal.SIGTERM, PosixSignal.SIGHUP, PosixSignal.SIGINT })
                            _signals.Add(PosixSignalRegistration.Create(signal, c => Shutdown()));
                    }
                }
                return _browser;
            }
        }

        private async Task<IBrowser> Launch()
        {
            // Each launch gets a new, empty profile, which Shutdown deletes, so cookies,
            // localStorage and the cache are lost when the app starts again or the host exits.
            // Android's WebView keeps them in the app's data folder across runs.
            var dir = Directory.CreateTempSubdirectory("cardapp-chromium-").FullName;
            lock (_lock) _userDataDir = dir;
            var options = new LaunchOptions
            {
                // Never downloads a browser: Debian's chromium is used as it is.
                ExecutablePath = ExecutablePath,
                Headless = true,
                UserDataDir = dir,
                Args = BrowserArgs,
                Timeout = 60000,
                DefaultViewport = null,
            };
            try
            {
                return await Puppeteer.LaunchAsync(options).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Notice("! the WebView's browser (" + options.ExecutablePath + ") did not start: " + e.GetType().Name + ": " + e.Message);
                throw;
            }
        }

        /// <summary>Disposes every renderer and closes the browser process (a new app start, or
        /// the host exits).</summary>
        public void Shutdown()
        {
            Task<IBrowser> browser;
            List<WebViewRenderer> all;
            string dir;
            lock (_lock)
            {
                browser = _browser;
                _browser = null;
                all = _renderers.ToList();
                _renderers.Clear();
                foreach (var r in all) _byView.Remove(r.Element);
                dir = _userDataDir;
                _userDataDir = null;
            }
            foreach (var r in all) r.Dispose(closeTab: false);
            if (browser == null) return;
            try
            {
                if (browser.Wait(TimeSpan.FromSeconds(30)) && browser.Status == TaskStatus.RanToCompletion)
                {
                    var b = browser.Result;
                    int pid = -1;
                    try { pid = b.Process?.Id ?? -1; } catch { }
                    try
                    {
                        if (!b.CloseAsync().Wait(TimeSpan.FromSeconds(10))) Kill(pid);
                    }
                    catch
                    {
                        Kill(pid);
                    }
                    WaitForExit(pid);
                    try { b.Dispose(); } catch { }
                }
            }
            catch
            {
                // The browser never started: nothing to close.
            }
            if (dir != null)
            {
                try { Directory.Delete(dir, true); } catch { }
            }
        }

        /// <summary>Waits (at most 5 s) for the browser process to be gone, else kills it.</summary>
        private static void WaitForExit(int pid)
        {
            if (pid <= 0) return;
            try
            {
                using (var p = Process.GetProcessById(pid))
                    if (!p.WaitForExit(5000)) p.Kill(true);
            }
            catch
            {
                // Already gone.
            }
        }

        private static void Kill(int pid)
        {
            if (pid <= 0) return;
            try { Process.GetProcessById(pid).Kill(true); } catch { }
        }

        /// <summary>Reads the shown pages again for the screen (off the main thread).</summary>
        public void RefreshSnapshots(int timeoutMs)
        {
            List<WebViewRenderer> all;
            lock (_lock) all = _renderers.ToList();
            var tasks = all.Select(r => r.RefreshSnapshot()).ToArray();
            try { Task.WaitAll(tasks, timeoutMs); } catch { }
        }
    }

    /// <summary>What the screen shows of a web page.</summary>
    internal sealed class WebSnapshot
    {
        public string Url { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public List<WebItem> Links { get; set; } = new List<WebItem>();
        public List<WebItem> Fields { get; set; } = new List<WebItem>();
        public List<WebItem> Buttons { get; set; } = new List<WebItem>();
    }

    /// <summary>A link, form field or button of the page; I is its index among the page's
    /// elements of that sort (document order), by which a command finds it again.</summary>
    internal sealed class WebItem
    {
        public int I { get; set; }
        public string Text { get; set; }
        public string Href { get; set; }
        public string Tag { get; set; }
        public string Type { get; set; }
        public string Name { get; set; }
        public string Id { get; set; }
        public string Value { get; set; }
        public string Placeholder { get; set; }
        public string Label { get; set; }
        public bool Checked { get; set; }
        public bool Disabled { get; set; }
        public List<string> Options { get; set; }
    }

    /// <summary>
    /// The renderer of one WebView (Xamarin.Forms.Platform.Android.WebViewRenderer with its
    /// FormsWebViewClient): a browser tab. App events are raised on the phone's main thread.
    /// </summary>
    internal sealed class WebViewRenderer : IWebViewDelegate
    {
        /// <summary>Android's base URL for HTML without one (Navigating/Navigated are not raised for it).</summary>
        private const string AssetBaseUrl = "file:///android_asset/";

        private const string LinkSelector = "a[href]";
        private const string FieldSelector = "input:not([type=hidden]):not([type=submit]):not([type=button]):not([type=image]):not([type=reset]), textarea, select";
        private const string ButtonSelector = "button, input[type=submit], input[type=button], input[type=image], input[type=reset]";

        private static readonly JsonSerializerOptions Json = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

        private readonly WebViews _owner;
        private readonly object _lock = new object();
        private readonly ConcurrentDictionary<string, long> _requests = new ConcurrentDictionary<string, long>();
        private readonly ConcurrentDictionary<string, bool> _aborted = new ConcurrentDictionary<string, bool>();
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private readonly CancellationTokenSource _closed = new CancellationTokenSource();
        private Task<IPage> _page;
        private bool _ignoreSourceChanges;
        private int _pendingWork;
        private long _navigationSince = -1;
        private long _settleUntil = -1;
        private volatile bool _failed;
        private volatile string _failedUrl;
        private (string Url, string Html) _pendingHtml;
        private volatile WebNavigationEvent _eventState = WebNavigationEvent.NewPage;
        private volatile WebSnapshot _snapshot;
        private volatile string _snapshotError;

        public WebViewRenderer(WebViews owner, WebView element)
        {
            _owner = owner;
            Element = element;
        }

        public WebView Element { get; }

        private IWebViewController Controller => Element;

        public bool Disposed { get; private set; }

        /// <summary>How long (ms) after a navigation the page still counts as busy, for what the
        /// app does a little after Navigating/Navigated (SchemeBehavior runs its scripts 500 ms
        /// later). Default 1000 (env CARDAPP_WEB_SETTLE_MS).</summary>
        public static int SettleMs { get; set; } =
            int.TryParse(Environment.GetEnvironmentVariable("CARDAPP_WEB_SETTLE_MS"), out var ms) && ms >= 0 ? ms : 1000;

        /// <summary>Loading, requests in flight (each counted for at most 15 s), a Navigating
        /// waiting for the app, a script running, or SettleMs after a navigation.</summary>
        public bool Busy
        {
            get
            {
                if (Disposed) return false;
                if (Volatile.Read(ref _pendingWork) > 0) return true;
                long now = _clock.ElapsedMilliseconds;
                if (now < Interlocked.Read(ref _settleUntil)) return true;
                long since = Interlocked.Read(ref _navigationSince);
                if (since >= 0 && now - since < 15000) return true;
                return _requests.Values.Any(t => now - t < 15000);
            }
        }

        /// <summary>A page is on its way (or a script runs): the screen says "loading".</summary>
        public bool Loading
        {
            get
            {
                if (Disposed) return false;
                long since = Interlocked.Read(ref _navigationSince);
                return Volatile.Read(ref _pendingWork) > 0 || (since >= 0 && _clock.ElapsedMilliseconds - since < 15000);
            }
        }

        private void Activity() => _owner.Main.MarkActivity();

        private void Note(string text) => _owner.Notice(text);

        // ------------------------------------------------------------ element side (main thread)

        public void Start()
        {
            Element.PropertyChanged += OnElementPropertyChanged;
            Element.SizeChanged += OnSizeChanged;
            Controller.EvaluateJavaScriptRequested += OnEvaluateJavaScriptRequested;
            Controller.EvalRequested += OnEvalRequested;
            Controller.GoBackRequested += OnGoBackRequested;
            Controller.GoForwardRequested += OnGoForwardRequested;
            Controller.ReloadRequested += OnReloadRequested;
            if (Element is MinnanoMeishi.CustomWebView custom)
                custom.CustomEvaluateJavaScriptRequested += OnEvaluateJavaScriptRequested;
            _page = CreatePage();
            Load();
        }

        public void Dispose(bool closeTab = true)
        {
            if (Disposed) return;
            Disposed = true;
            Element.PropertyChanged -= OnElementPropertyChanged;
            Element.SizeChanged -= OnSizeChanged;
            Controller.EvaluateJavaScriptRequested -= OnEvaluateJavaScriptRequested;
            Controller.EvalRequested -= OnEvalRequested;
            Controller.GoBackRequested -= OnGoBackRequested;
            Controller.GoForwardRequested -= OnGoForwardRequested;
            Controller.ReloadRequested -= OnReloadRequested;
            if (Element is MinnanoMeishi.CustomWebView custom)
                custom.CustomEvaluateJavaScriptRequested -= OnEvaluateJavaScriptRequested;
            _closed.Cancel();
            _requests.Clear();
            Interlocked.Exchange(ref _navigationSince, -1);
            var page = _page;
            if (closeTab && page != null)
            {
                _ = Task.Run(async () =>
                {
                    try { var p = await page.ConfigureAwait(false); await p.CloseAsync().ConfigureAwait(false); } catch { }
                });
            }
        }

        private void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == WebView.SourceProperty.PropertyName && !_ignoreSourceChanges) Load();
        }

        private void OnSizeChanged(object sender, EventArgs e)
        {
            Run("resize", SetViewport);
        }

        private void Load()
        {
            _eventState = WebNavigationEvent.NewPage;
            Element.Source?.Load(this);
        }

        void IWebViewDelegate.LoadUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url)) return;
            Run("load " + url, async page =>
            {
                try
                {
                    await page.GoToAsync(url, new NavigationOptions { Timeout = 30000, WaitUntil = new[] { WaitUntilNavigation.Load } }).ConfigureAwait(false);
                }
                catch (Exception e) when (!(e is TargetClosedException))
                {
                    // Cancelled by the app (aborted), failed (Navigated tells) or replaced by another navigation.
                }
            });
        }

        void IWebViewDelegate.LoadHtml(string html, string baseUrl)
        {
            html = html ?? "";
            Run("load html", async page =>
            {
                // Only an http or https base URL is used here. Any other BaseUrl of an
                // HtmlWebViewSource is dropped, and the HTML goes into a blank document. Android's
                // loadDataWithBaseURL gives the document whatever base URL it is handed.
                if (!string.IsNullOrEmpty(baseUrl) && (baseUrl.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || baseUrl.StartsWith("https://", StringComparison.OrdinalIgnoreCase)))
                {
                    // As LoadDataWithBaseURL: the document gets the base URL (its origin and
                    // relative links); the interception answers that navigation with the HTML.
                    lock (_lock) _pendingHtml = (baseUrl, html);
                    try
                    {
                        await page.GoToAsync(baseUrl, new NavigationOptions { Timeout = 30000, WaitUntil = new[] { WaitUntilNavigation.Load } }).ConfigureAwait(false);
                    }
                    catch (Exception e) when (!(e is TargetClosedException))
                    {
                    }
                    return;
                }
                // No base URL: Android's file:///android_asset/, for which no Navigating or
                // Navigated is raised. Here the HTML is written into a blank document.
                try
                {
                    await page.GoToAsync("about:blank").ConfigureAwait(false);
                    await page.SetContentAsync(html, new NavigationOptions { Timeout = 15000, WaitUntil = new[] { WaitUntilNavigation.Load } }).ConfigureAwait(false);
                }
                catch (Exception e) when (!(e is TargetClosedException))
                {
                    // A page that navigates away while it is written (an auto-submitting form).
                }
            });
        }

        private void OnGoBackRequested(object sender, EventArgs e)
        {
            _eventState = WebNavigationEvent.Back;
            Run("go back", async page =>
            {
                try { await page.GoBackAsync(new NavigationOptions { Timeout = 30000 }).ConfigureAwait(false); } catch (Exception ex) when (!(ex is TargetClosedException)) { }
            });
        }

        private void OnGoForwardRequested(object sender, EventArgs e)
        {
            _eventState = WebNavigationEvent.Forward;
            Run("go forward", async page =>
            {
                try { await page.GoForwardAsync(new NavigationOptions { Timeout = 30000 }).ConfigureAwait(false); } catch (Exception ex) when (!(ex is TargetClosedException)) { }
            });
        }

        private void OnReloadRequested(object sender, EventArgs e)
        {
            _eventState = WebNavigationEvent.Refresh;
            Run("reload", async page =>
            {
                try { await page.ReloadAsync(new ReloadOptions { Timeout = 30000 }).ConfigureAwait(false); } catch (Exception ex) when (!(ex is TargetClosedException)) { }
            });
        }

        private void OnEvalRequested(object sender, EvalRequested e)
        {
            _ = OnEvaluateJavaScriptRequested(e.Script);
        }

        /// <summary>WebView.EvaluateJavaScriptAsync and CustomWebView.CustomEvaluateJavaScriptAsync:
        /// the script runs in the page's global scope and its value comes back JSON-encoded, a string
        /// quoted and escaped, as Android's evaluateJavascript gives it; null/undefined (and an
        /// error) as "null".</summary>
        private async Task<string> OnEvaluateJavaScriptRequested(string script)
        {
            if (script == null) return null;
            var (ok, value) = await Evaluate(script).ConfigureAwait(false);
            if (!ok)
            {
                if (!Disposed) Note("! web: " + value + " in " + Shorten(script, 80));
                return "null";
            }
            return value;
        }

        /// <summary>Runs a script; (true, value as text) or (false, what went wrong).</summary>
        private async Task<(bool ok, string value)> Evaluate(string script)
        {
            Interlocked.Increment(ref _pendingWork);
            Activity();
            try
            {
                var page = await _page.ConfigureAwait(false);
                var work = page.EvaluateExpressionAsync<string[]>(Wrap(script));
                // If a script is still running after 15 s, or the tab is disposed meanwhile, the
                // wait ends here and the caller gets "null". Xamarin.Forms on Android waits for
                // evaluateJavascript's callback with no time limit.
                var done = await Task.WhenAny(work, Task.Delay(15000, _closed.Token)).ConfigureAwait(false);
                if (done != work) return (false, "the script did not finish in 15 s");
                var result = await work.ConfigureAwait(false);
                if (result == null || result.Length < 2) return (true, "null");
                if (result[0] == "error") return (false, "script error: " + result[1]);
                return (true, result[1]);
            }
            catch (Exception e)
            {
                return (false, "the script could not run: " + e.GetType().Name + ": " + Shorten(e.Message, 200));
            }
            finally
            {
                Interlocked.Decrement(ref _pendingWork);
                Activity();
            }
        }

        private static string Wrap(string script)
        {
            var literal = JsonSerializer.Serialize(script);
            return "(function(){try{var r=(0,eval)(" + literal + ");"
                + "if(r===undefined||r===null)return['ok','null'];"
                + "var j;try{j=JSON.stringify(r);}catch(e){j=String(r);}"
                + "return['ok',j===undefined?'null':j];"
                + "}catch(e){return['error',String(e&&e.message||e)];}})()";
        }

        // ------------------------------------------------------------ browser side

        /// <summary>Runs browser work once the tab exists, off the main thread; counted as busy.</summary>
        private void Run(string what, Func<IPage, Task> work, bool quiet = false)
        {
            if (Disposed) return;
            var pageTask = _page;
            Interlocked.Increment(ref _pendingWork);
            Activity();
            Task.Run(async () =>
            {
                try
                {
                    var page = await pageTask.ConfigureAwait(false);
                    if (!Disposed) await work(page).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    // No tab (no browser) was reported once already.
                    if (!quiet && !Disposed && !pageTask.IsFaulted && !(e is TargetClosedException)) Note("! web: " + what + " failed: " + e.GetType().Name + ": " + Shorten(e.Message, 200));
                }
                finally
                {
                    Interlocked.Decrement(ref _pendingWork);
                    Activity();
                }
            });
        }

        private async Task<IPage> CreatePage()
        {
            Interlocked.Increment(ref _pendingWork);
            try
            {
                var browser = await _owner.Browser().ConfigureAwait(false);
                var page = await browser.NewPageAsync().ConfigureAwait(false);
                await SetViewport(page).ConfigureAwait(false);
                // Android's WebView says so in its user agent ("; wv" and "Version/4.0").
                var version = await browser.GetVersionAsync().ConfigureAwait(false);
                var chrome = version.Substring(version.IndexOf('/') + 1);
                await page.SetUserAgentAsync("Mozilla/5.0 (Linux; Android " + new DeviceService().GetOSVersion()
                    + "; Phone; wv) AppleWebKit/537.36 (KHTML, like Gecko) Version/4.0 Chrome/" + chrome + " Mobile Safari/537.36").ConfigureAwait(false);
                page.Request += OnRequest;
                page.RequestFinished += OnRequestDone;
                page.RequestFailed += OnRequestFailed;
                page.Load += OnLoad;
                page.Dialog += OnDialog;
                page.Popup += OnPopup;
                page.Client.MessageReceived += OnCdpMessage;
                await page.SetRequestInterceptionAsync(true).ConfigureAwait(false);
                if (Disposed)
                {
                    try { await page.CloseAsync().ConfigureAwait(false); } catch { }
                }
                return page;
            }
            catch (Exception e)
            {
                if (!Disposed) Note("! web: no browser tab for the WebView: " + e.GetType().Name + ": " + Shorten(e.Message, 200));
                throw;
            }
            finally
            {
                Interlocked.Decrement(ref _pendingWork);
                Activity();
            }
        }

        /// <summary>The viewport is the WebView's own size in dp at the display's density.</summary>
        private Task SetViewport(IPage page)
        {
            var fallback = _owner.DefaultSize();
            double w = Element.Width > 0 ? Element.Width : fallback.Width;
            double h = Element.Height > 0 ? Element.Height : fallback.Height;
            return page.SetViewportAsync(new ViewPortOptions
            {
                Width = Math.Max(1, (int)Math.Round(w)),
                Height = Math.Max(1, (int)Math.Round(h)),
                DeviceScaleFactor = _owner.Density(),
                IsMobile = true,
                HasTouch = true,
            });
        }

        private static bool IsHttp(string url)
            => url != null && (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase));

        private bool IsMainFrameNavigation(IRequest request)
        {
            try
            {
                if (!request.IsNavigationRequest || request.ResourceType != ResourceType.Document) return false;
                var frame = request.Frame;
                return frame != null && frame.ParentFrame == null;
            }
            catch
            {
                return false;
            }
        }

        private async void OnRequest(object sender, RequestEventArgs e)
        {
            var request = e.Request;
            try
            {
                _requests[request.Id] = _clock.ElapsedMilliseconds;
                Activity();
                if (IsMainFrameNavigation(request) && IsHttp(request.Url))
                {
                    Interlocked.Exchange(ref _navigationSince, _clock.ElapsedMilliseconds);
                    bool cancel = await RaiseNavigating(request.Url).ConfigureAwait(false);
                    if (cancel || Disposed)
                    {
                        _aborted[request.Id] = true;
                        Interlocked.Exchange(ref _navigationSince, -1);
                        await request.AbortAsync(RequestAbortErrorCode.Aborted).ConfigureAwait(false);
                        return;
                    }
                    _failed = false;
                    (string Url, string Html) pending;
                    lock (_lock)
                    {
                        pending = _pendingHtml;
                        if (pending.Url != null && SameUrl(pending.Url, request.Url)) _pendingHtml = default;
                        else pending = default;
                    }
                    if (pending.Url != null)
                    {
                        await request.RespondAsync(new ResponseData
                        {
                            Status = System.Net.HttpStatusCode.OK,
                            ContentType = "text/html; charset=utf-8",
                            Body = pending.Html,
                        }).ConfigureAwait(false);
                        return;
                    }
                }
                await request.ContinueAsync().ConfigureAwait(false);
            }
            catch (Exception)
            {
                // The tab closed or the request went away meanwhile.
                _requests.TryRemove(request.Id, out _);
            }
        }

        private static bool SameUrl(string a, string b)
        {
            if (string.Equals(a, b, StringComparison.Ordinal)) return true;
            return Uri.TryCreate(a, UriKind.Absolute, out var ua) && Uri.TryCreate(b, UriKind.Absolute, out var ub)
                && Uri.Compare(ua, ub, UriComponents.HttpRequestUrl, UriFormat.UriEscaped, StringComparison.Ordinal) == 0;
        }

        private void OnRequestDone(object sender, RequestEventArgs e)
        {
            _requests.TryRemove(e.Request.Id, out _);
            Activity();
        }

        private void OnRequestFailed(object sender, RequestEventArgs e)
        {
            var request = e.Request;
            _requests.TryRemove(request.Id, out _);
            Activity();
            if (_aborted.TryRemove(request.Id, out _)) return;
            if (!IsMainFrameNavigation(request) || !IsHttp(request.Url)) return;
            // A main-frame load that failed (no connection, ...): Navigated with Failure, as
            // FormsWebViewClient.OnReceivedError. A navigation replaced by another one is not.
            var text = request.FailureText ?? "";
            Interlocked.Exchange(ref _navigationSince, -1);
            if (text.Contains("ERR_ABORTED")) return;
            _failed = true;
            _failedUrl = request.Url;
            Note("web: " + request.Url + " failed to load (" + text + ")");
            RaiseNavigated(request.Url, WebNavigationResult.Failure);
        }

        private void OnLoad(object sender, EventArgs e)
        {
            Interlocked.Exchange(ref _navigationSince, -1);
            Activity();
            string url;
            try
            {
                url = ((IPage)sender).MainFrame.Url;
            }
            catch
            {
                return;
            }
            if (string.IsNullOrEmpty(url) || url == "about:blank" || url == AssetBaseUrl || url.StartsWith("chrome-error:", StringComparison.Ordinal)) return;
            if (_failed && url == _failedUrl) return;
            RaiseNavigated(url, WebNavigationResult.Success);
        }

        private async void OnDialog(object sender, DialogEventArgs e)
        {
            // Android's WebView with Xamarin.Forms' WebChromeClient: the page's alert/confirm are
            // reported and accepted.
            try
            {
                Note("web " + e.Dialog.DialogType.ToString().ToLowerInvariant() + ": " + e.Dialog.Message);
                // Every dialog is accepted at once, with no one answering it. So confirm() gives
                // true and prompt() gets an empty string, while Android's WebView shows the user a
                // dialog to answer.
                await e.Dialog.Accept().ConfigureAwait(false);
            }
            catch
            {
            }
        }

        private async void OnPopup(object sender, PopupEventArgs e)
        {
            // Xamarin.Forms' WebView has no multiple windows: a new window's address loads in
            // the same view.
            try
            {
                var popup = e.PopupPage;
                var url = popup.Url;
                await popup.CloseAsync().ConfigureAwait(false);
                if (IsHttp(url))
                {
                    var page = await _page.ConfigureAwait(false);
                    await page.GoToAsync(url, new NavigationOptions { Timeout = 30000 }).ConfigureAwait(false);
                }
            }
            catch
            {
            }
        }

        /// <summary>Page.frameRequestedNavigation: the page asks to go to a URL; schemes
        /// Chromium cannot load (close://, native://, fileupload://, mailto:, tel:, ...) are
        /// raised as Navigating here, and nothing loads.</summary>
        private void OnCdpMessage(object sender, MessageEventArgs e)
        {
            if (e.MessageID != "Page.frameRequestedNavigation") return;
            try
            {
                var data = e.MessageData;
                var url = data.TryGetProperty("url", out var u) ? u.GetString() : null;
                var frameId = data.TryGetProperty("frameId", out var f) ? f.GetString() : null;
                if (string.IsNullOrEmpty(url) || IsHttp(url)) return;
                var page = _page.IsCompletedSuccessfully ? _page.Result : null;
                if (page == null || page.MainFrame.Id != frameId) return;
                int colon = url.IndexOf(':');
                var scheme = colon > 0 ? url.Substring(0, colon).ToLowerInvariant() : "";
                if (scheme == "" || scheme == "about" || scheme == "javascript" || scheme == "data" || scheme == "blob"
                    || scheme == "file" || scheme.StartsWith("chrome")) return;
                Activity();
                _ = RaiseNavigating(url);
            }
            catch
            {
            }
        }

        /// <summary>WebView.SendNavigating and CustomWebView.OnNavigating on the main thread;
        /// true when the app cancelled.</summary>
        private Task<bool> RaiseNavigating(string url)
        {
            var result = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            if (Disposed)
            {
                result.SetResult(true);
                return result.Task;
            }
            Interlocked.Increment(ref _pendingWork);
            Interlocked.Exchange(ref _settleUntil, _clock.ElapsedMilliseconds + SettleMs);
            var state = _eventState;
            _owner.Main.Post(() =>
            {
                bool cancel = false;
                try
                {
                    if (Disposed)
                    {
                        cancel = true;
                        return;
                    }
                    var args = new WebNavigatingEventArgs(state, new UrlWebViewSource { Url = url }, url);
                    Controller.SendNavigating(args);
                    if (Element is MinnanoMeishi.CustomWebView custom) custom.OnNavigating(Element, args);
                    cancel = args.Cancel;
                }
                finally
                {
                    result.TrySetResult(cancel);
                    Interlocked.Decrement(ref _pendingWork);
                }
            });
            return result.Task;
        }

        /// <summary>As FormsWebViewClient.OnPageFinished: the Source becomes the loaded URL
        /// (without loading again), then WebView.SendNavigated and CustomWebView.OnNavigated.</summary>
        private void RaiseNavigated(string url, WebNavigationResult result)
        {
            if (Disposed) return;
            var state = _eventState;
            _eventState = WebNavigationEvent.NewPage;
            Interlocked.Increment(ref _pendingWork);
            Interlocked.Exchange(ref _settleUntil, _clock.ElapsedMilliseconds + SettleMs);
            _owner.Main.Post(() =>
            {
                try
                {
                    if (Disposed) return;
                    var source = new UrlWebViewSource { Url = url };
                    _ignoreSourceChanges = true;
                    try
                    {
                        ((IElementController)Element).SetValueFromRenderer(WebView.SourceProperty, source);
                    }
                    finally
                    {
                        _ignoreSourceChanges = false;
                    }
                    var args = new WebNavigatedEventArgs(state, source, url, result);
                    Controller.SendNavigated(args);
                    if (Element is MinnanoMeishi.CustomWebView custom) custom.OnNavigated(Element, args);
                }
                finally
                {
                    Interlocked.Decrement(ref _pendingWork);
                }
            });
            UpdateCanGoBackForward();
        }

        private void UpdateCanGoBackForward()
        {
            Run("history", async page =>
            {
                var history = await page.Client.SendAsync<JsonElement>("Page.getNavigationHistory").ConfigureAwait(false);
                int index = history.GetProperty("currentIndex").GetInt32();
                var entries = history.GetProperty("entries").EnumerateArray()
                    .Select(x => x.GetProperty("url").GetString()).ToList();
                // The blank document a tab starts with is not a page to go back to.
                int first = entries.FindIndex(x => x != "about:blank");
                bool back = first >= 0 && index > first;
                bool forward = index < entries.Count - 1;
                _owner.Main.Post(() =>
                {
                    if (Disposed) return;
                    Controller.CanGoBack = back;
                    Controller.CanGoForward = forward;
                });
            }, quiet: true);
        }

        // ------------------------------------------------------------ the screen and web commands

        private static string Script(string body) => "(function(){" + body + "})()";

        private const string Helpers =
            "var vis=function(el){var s=getComputedStyle(el);if(s.visibility==='hidden'||s.display==='none')return false;return !!(el.offsetWidth||el.offsetHeight||el.getClientRects().length);};"
            + "var txt=function(s){return (s||'').replace(/\\s+/g,' ').trim();};"
            + "var all=function(sel){return Array.prototype.slice.call(document.querySelectorAll(sel));};";

        private static readonly string SnapshotScript = Script(Helpers
            + "var links=[],fields=[],buttons=[];"
            + "all('" + LinkSelector + "').forEach(function(a,i){if(!vis(a))return;var img=a.querySelector('img');"
            + "links.push({i:i,text:txt(a.innerText)||txt(a.getAttribute('aria-label'))||txt(a.title)||(img?txt(img.alt):''),href:a.getAttribute('href')});});"
            + "all('" + FieldSelector + "').forEach(function(f,i){if(!vis(f))return;var tag=f.tagName.toLowerCase();"
            + "var label=f.labels&&f.labels.length?txt(f.labels[0].innerText):'';"
            + "var it={i:i,tag:tag,type:tag==='input'?(f.type||'text'):tag,name:f.getAttribute('name'),id:f.id||null,value:f.value,placeholder:f.getAttribute('placeholder'),label:label,checked:!!f.checked,disabled:!!f.disabled};"
            + "if(tag==='select'){it.options=Array.prototype.map.call(f.options,function(o){return txt(o.text);});it.value=f.selectedIndex>=0?txt(f.options[f.selectedIndex].text):'';}"
            + "fields.push(it);});"
            + "all('" + ButtonSelector + "').forEach(function(b,i){if(!vis(b))return;"
            + "buttons.push({i:i,text:b.tagName==='BUTTON'?txt(b.innerText):(b.value||b.alt||''),name:b.getAttribute('name'),id:b.id||null,disabled:!!b.disabled});});"
            + "return JSON.stringify({url:location.href,title:document.title,text:document.body?document.body.innerText:'',links:links,fields:fields,buttons:buttons});");

        /// <summary>Reads the page for the screen (off the main thread).</summary>
        public async Task RefreshSnapshot()
        {
            if (Disposed || _page == null) return;
            try
            {
                if (!_page.IsCompleted)
                {
                    var first = await Task.WhenAny(_page, Task.Delay(3000)).ConfigureAwait(false);
                    if (first != _page) return;
                }
                var page = await _page.ConfigureAwait(false);
                var json = await page.EvaluateExpressionAsync<string>(SnapshotScript).ConfigureAwait(false);
                _snapshot = JsonSerializer.Deserialize<WebSnapshot>(json, Json);
                _snapshotError = null;
            }
            catch (Exception e)
            {
                if (!Disposed) _snapshotError = e.GetType().Name + ": " + Shorten(e.Message, 120);
            }
        }

        /// <summary>The screen lines of the page under the webview line (the caller indents).</summary>
        public List<string> ScreenLines()
        {
            var lines = new List<string>();
            if (Loading) lines.Add("loading");
            var snap = _snapshot;
            if (snap == null)
            {
                if (_page != null && _page.IsFaulted) lines.Add("(no browser)");
                else if (_snapshotError != null) lines.Add("(the page could not be read: " + _snapshotError + ")");
                return lines;
            }
            if (!string.IsNullOrEmpty(snap.Title)) lines.Add("title " + ScreenWalker.Quote(snap.Title));
            // The page's visible text, a line each, at most 40 lines and 2000 characters.
            var text = (snap.Text ?? "").Replace("\r", "").Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
            int chars = 0, shown = 0;
            foreach (var line in text)
            {
                if (shown >= 40 || chars >= 2000) break;
                var l = Shorten(line, 300);
                lines.Add("text " + ScreenWalker.Quote(l));
                chars += l.Length;
                shown++;
            }
            if (shown < text.Count) lines.Add("text … (" + (text.Count - shown) + " more lines)");
            foreach (var a in snap.Links)
                lines.Add("link " + ScreenWalker.Quote(a.Text) + " href=" + a.Href);
            foreach (var f in snap.Fields)
            {
                var sb = new StringBuilder("field ").Append(f.Type);
                if (!string.IsNullOrEmpty(f.Name)) sb.Append(" name=").Append(f.Name);
                if (!string.IsNullOrEmpty(f.Id) && f.Id != f.Name) sb.Append(" id=").Append(f.Id);
                if (!string.IsNullOrEmpty(f.Label)) sb.Append(" label=").Append(ScreenWalker.Quote(f.Label));
                if (!string.IsNullOrEmpty(f.Placeholder)) sb.Append(" placeholder=").Append(ScreenWalker.Quote(f.Placeholder));
                if (f.Type == "checkbox" || f.Type == "radio") sb.Append(f.Checked ? " checked" : " unchecked");
                if (f.Type == "password") sb.Append(" value=").Append(ScreenWalker.Quote(new string('•', (f.Value ?? "").Length)));
                else if (f.Type != "checkbox" && f.Type != "radio") sb.Append(" value=").Append(ScreenWalker.Quote(f.Value));
                if (f.Options != null) sb.Append(" options=").Append(f.Options.Count);
                if (f.Disabled) sb.Append(" (disabled)");
                lines.Add(sb.ToString());
            }
            foreach (var b in snap.Buttons)
            {
                var sb = new StringBuilder("button ").Append(ScreenWalker.Quote(b.Text));
                if (!string.IsNullOrEmpty(b.Id)) sb.Append(" id=").Append(b.Id);
                else if (!string.IsNullOrEmpty(b.Name)) sb.Append(" name=").Append(b.Name);
                if (b.Disabled) sb.Append(" (disabled)");
                lines.Add(sb.ToString());
            }
            return lines;
        }

        /// <summary>
        /// A typed web command (off the main thread): link, fill, submit, js. Returns an error,
        /// or null. What the page does then (navigations, scripts) reaches the app as usual.
        /// </summary>
        public string Command(string verb, string rest, int timeoutMs)
        {
            if (Disposed) return "the web view is gone";
            try
            {
                var task = CommandAsync(verb, rest);
                if (!task.Wait(timeoutMs)) return "the web page did not answer in " + timeoutMs + " ms";
                return task.Result;
            }
            catch (AggregateException e)
            {
                var inner = e.InnerException ?? e;
                return "web " + verb + " failed: " + inner.GetType().Name + ": " + Shorten(inner.Message, 200);
            }
        }

        private async Task<string> CommandAsync(string verb, string rest)
        {
            var page = await _page.ConfigureAwait(false);
            rest = rest ?? "";
            if (verb == "js")
            {
                if (rest.Trim().Length == 0) return "web js needs a script";
                var (ok, result) = await Evaluate(rest).ConfigureAwait(false);
                if (!ok) return "web js: " + result;
                Note("web js: " + result);
                return null;
            }
            var json = await page.EvaluateExpressionAsync<string>(SnapshotScript).ConfigureAwait(false);
            var snap = JsonSerializer.Deserialize<WebSnapshot>(json, Json);
            _snapshot = snap;
            switch (verb)
            {
                case "link":
                    {
                        var target = Unquote(rest);
                        if (target.Length == 0) return "web link needs a link's text or href";
                        var link = Match(snap.Links, target, a => new[] { a.Text }, a => new[] { a.Href });
                        if (link == null) return "no link " + ScreenWalker.Quote(target) + " on the web page";
                        // No new windows (target=_blank) in Xamarin.Forms' WebView: the link opens in place.
                        await Act(page, LinkSelector, link.I, "el.removeAttribute('target');el.click();").ConfigureAwait(false);
                        return null;
                    }
                case "fill":
                    {
                        var (target, text) = SplitTarget(rest);
                        if (target.Length == 0) return "web fill needs a field's name or id and the text";
                        text = text.Replace("\\n", "\n");
                        var field = Match(snap.Fields, target, f => new[] { f.Name, f.Id }, f => new[] { f.Placeholder, f.Label });
                        if (field == null) return "no field " + ScreenWalker.Quote(target) + " on the web page";
                        if (field.Disabled) return "the field " + ScreenWalker.Quote(target) + " is disabled";
                        var value = JsonSerializer.Serialize(text);
                        string body;
                        if (field.Type == "checkbox" || field.Type == "radio")
                        {
                            var on = new[] { "on", "true", "1", "yes", "checked", "check" }.Contains(text.Trim().ToLowerInvariant());
                            body = "if(el.checked!==" + (on ? "true" : "false") + ")el.click();";
                        }
                        else if (field.Tag == "select")
                        {
                            body = "var v=" + value + ";var k=-1;for(var j=0;j<el.options.length;j++){var o=el.options[j];if(o.value===v||o.text.trim()===v.trim()){k=j;break;}}"
                                + "if(k<0&&/^\\d+$/.test(v))k=parseInt(v,10);if(k<0||k>=el.options.length)return 'no option';"
                                + "el.focus();el.selectedIndex=k;el.dispatchEvent(new Event('input',{bubbles:true}));el.dispatchEvent(new Event('change',{bubbles:true}));el.blur();";
                        }
                        else
                        {
                            body = "el.focus();var p=Object.getPrototypeOf(el);var d=Object.getOwnPropertyDescriptor(p,'value');"
                                + "if(d&&d.set)d.set.call(el," + value + ");else el.value=" + value + ";"
                                + "el.dispatchEvent(new Event('input',{bubbles:true}));el.dispatchEvent(new Event('change',{bubbles:true}));";
                        }
                        var answer = await Act(page, FieldSelector, field.I, body).ConfigureAwait(false);
                        if (answer == "no option") return "the list " + ScreenWalker.Quote(target) + " has no option " + ScreenWalker.Quote(text) + " (" + string.Join(", ", field.Options ?? new List<string>()) + ")";
                        return null;
                    }
                case "submit":
                    {
                        var target = Unquote(rest);
                        if (target.Length > 0)
                        {
                            var button = Match(snap.Buttons, target, b => new[] { b.Text, b.Id, b.Name }, b => new string[0]);
                            if (button == null) return "no button " + ScreenWalker.Quote(target) + " on the web page";
                            if (button.Disabled) return "the button " + ScreenWalker.Quote(target) + " is disabled";
                            await Act(page, ButtonSelector, button.I, "el.click();").ConfigureAwait(false);
                            return null;
                        }
                        var done = await page.EvaluateExpressionAsync<string>(Script(
                            "var f=document.forms[0];if(!f)return 'no form';"
                            + "if(f.requestSubmit)f.requestSubmit();else f.submit();return 'ok';")).ConfigureAwait(false);
                        return done == "ok" ? null : "no form on the web page";
                    }
            }
            return "unknown web command \"" + verb + "\" (link, fill, submit, js)";
        }

        /// <summary>Runs body with el = the index-th element of selector; its return value (a
        /// string) comes back.</summary>
        private static Task<string> Act(IPage page, string selector, int index, string body)
        {
            return page.EvaluateExpressionAsync<string>(Script(
                "var el=document.querySelectorAll(" + JsonSerializer.Serialize(selector) + ")[" + index + "];"
                + "if(!el)return 'gone';" + body + "return 'ok';"));
        }

        /// <summary>By the keys (exact, then any case), then the other texts, then a unique partial match.</summary>
        private static WebItem Match(List<WebItem> items, string target, Func<WebItem, string[]> keys, Func<WebItem, string[]> others)
        {
            Func<WebItem, IEnumerable<string>> every = i => keys(i).Concat(others(i)).Where(s => !string.IsNullOrEmpty(s));
            var t = target.Trim();
            return items.FirstOrDefault(i => keys(i).Any(k => k == target || (k != null && k.Trim() == t)))
                ?? items.FirstOrDefault(i => every(i).Any(k => k.Trim() == t))
                ?? items.FirstOrDefault(i => every(i).Any(k => string.Equals(k.Trim(), t, StringComparison.OrdinalIgnoreCase)))
                ?? Unique(items.Where(i => every(i).Any(k => k.IndexOf(t, StringComparison.OrdinalIgnoreCase) >= 0)).ToList());
        }

        private static WebItem Unique(List<WebItem> list) => list.Count == 1 ? list[0] : null;

        private static string Unquote(string s)
        {
            s = (s ?? "").Trim();
            if (s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"') s = s.Substring(1, s.Length - 2);
            return s;
        }

        private static (string target, string text) SplitTarget(string rest)
        {
            rest = (rest ?? "").TrimStart();
            if (rest.StartsWith("\""))
            {
                int end = rest.IndexOf('"', 1);
                if (end > 0)
                {
                    var text = rest.Substring(end + 1);
                    return (rest.Substring(1, end - 1), text.StartsWith(" ") ? text.Substring(1) : text);
                }
            }
            int sp = rest.IndexOf(' ');
            return sp < 0 ? (rest, "") : (rest.Substring(0, sp), rest.Substring(sp + 1));
        }

        private static string Shorten(string s, int max)
            => s == null ? "" : s.Length > max ? s.Substring(0, max) + "…" : s;
    }
}
