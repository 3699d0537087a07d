// Stands in for what Xamarin.Forms.Platform.Android's Platform, PageRenderer and
// NavigationPageRenderer do with pages: every page and view that is shown gets
// IsPlatformEnabled (a renderer exists for it), the shown page is laid out to the display
// (below the 56 dp toolbar inside a NavigationPage), and Appearing / Disappearing are sent
// when the shown page changes (MainPage replaced, modal push/pop, NavigationPage push/pop,
// tab change). Xamarin.Forms itself sends neither; Page.SendAppearing/SendDisappearing keep a
// flag, so each fires once per showing.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace StandIn.Host
{
    internal sealed class PageTracker
    {
        /// <summary>Height of Android's toolbar (action bar) in dp.</summary>
        public const double ToolbarHeight = 56;

        private readonly MainThread _main;
        private readonly Func<Rectangle> _area;
        private readonly ConditionalWeakTable<Element, object> _hooked = new ConditionalWeakTable<Element, object>();
        private Application _app;
        private bool _active;
        private bool _syncing;
        private bool _dirty;
        private List<Page> _shown = new List<Page>();

        public PageTracker(MainThread main, Func<Rectangle> area)
        {
            _main = main;
            _area = area;
        }

        public Application App => _app;

        /// <summary>Called for each element that gets its (stand-in) renderer.</summary>
        public Action<VisualElement> ElementEnabled { get; set; }

        /// <summary>Takes over an app: its pages get renderers (IsPlatformEnabled) and a layout,
        /// but no Appearing until <see cref="Activate"/>.</summary>
        public void Attach(Application app)
        {
            Detach();
            _app = app;
            _active = false;
            _shown = new List<Page>();
            app.PropertyChanged += OnAppPropertyChanged;
            app.ModalPushed += OnModalChanged;
            app.ModalPopped += OnModalChanged;
            Refresh();
        }

        /// <summary>The app has started: the current page appears.</summary>
        public void Activate()
        {
            _active = true;
            Refresh();
        }

        public void Detach()
        {
            if (_app == null) return;
            _app.PropertyChanged -= OnAppPropertyChanged;
            _app.ModalPushed -= OnModalChanged;
            _app.ModalPopped -= OnModalChanged;
            _app = null;
            _shown = new List<Page>();
        }

        private void OnAppPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Application.MainPage)) Refresh();
        }

        private void OnModalChanged(object sender, EventArgs e) => Refresh();

        /// <summary>Brings everything up to date; from another thread it is done on the main thread.</summary>
        public void Refresh()
        {
            if (_main.IsCurrent) Sync();
            else _main.Post(Sync);
        }

        /// <summary>The shown root: the top of the modal stack, else MainPage.</summary>
        public static Page Root(Application app)
        {
            if (app == null) return null;
            var modals = app.NavigationProxy?.ModalStack;
            if (modals != null && modals.Count > 0) return modals[modals.Count - 1];
            return app.MainPage;
        }

        /// <summary>The root and the pages shown inside it, outermost first.</summary>
        public static List<Page> Chain(Page root)
        {
            var chain = new List<Page>();
            var page = root;
            while (page != null && !chain.Contains(page))
            {
                chain.Add(page);
                if (page is IPageContainer<Page> container) page = container.CurrentPage;
                else if (page is FlyoutPage flyout) page = flyout.Detail;
                else page = null;
            }
            return chain;
        }

        public List<Page> CurrentChain() => Chain(Root(_app));

        private void Sync()
        {
            if (_syncing)
            {
                _dirty = true;
                return;
            }
            _syncing = true;
            try
            {
                int rounds = 0;
                do
                {
                    _dirty = false;
                    SyncOnce();
                }
                while (_dirty && ++rounds < 20);
            }
            finally
            {
                _syncing = false;
            }
        }

        private void SyncOnce()
        {
            var app = _app;
            if (app == null) return;
            var root = Root(app);
            if (app.MainPage != null) EnableTree(app.MainPage);
            foreach (var modal in app.NavigationProxy.ModalStack) EnableTree(modal);
            var chain = Chain(root);
            LayoutShown(chain);
            if (!_active) return;

            var old = _shown;
            _shown = chain;
            for (int i = old.Count - 1; i >= 0; i--)
                if (!chain.Contains(old[i])) old[i].SendDisappearing();
            foreach (var page in chain)
                page.SendAppearing();
        }

        /// <summary>Lays out the shown page to the display, as the renderers would.</summary>
        public void LayoutShown(List<Page> chain)
        {
            if (chain.Count == 0) return;
            var area = _area();
            if (chain[0].Bounds != area) chain[0].Layout(area);
            foreach (var nav in chain.OfType<NavigationPage>()) PlaceBelowToolbar(nav);
            LayoutPending(chain[chain.Count - 1]);
        }

        /// <summary>As the renderers' next layout pass: a page or layout with shown children that
        /// were never laid out (Xamarin.Forms skips a layout while any view in it has no renderer
        /// yet, e.g. views added later) lays its children out again; parents first.</summary>
        private static void LayoutPending(Element element)
        {
            if (element is VisualElement ve)
            {
                if (!ve.IsVisible) return;
                if ((element is Layout || element is Page) && ve.Width > 0 && ve.Height > 0
                    && ((IElementController)element).LogicalChildren.OfType<VisualElement>().Any(c => c.IsVisible && c.Width < 0 && c.Height < 0))
                {
                    if (element is Layout layout) layout.ForceLayout();
                    else ((Page)element).ForceLayout();
                }
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                LayoutPending(child);
        }

        /// <summary>As the navigation renderer does: the NavigationPage's ContainerArea is the
        /// area below its toolbar, where Xamarin.Forms lays out the current page.</summary>
        private static void PlaceBelowToolbar(NavigationPage nav)
        {
            var page = nav.CurrentPage;
            if (page == null || nav.Width <= 0 || nav.Height <= 0) return;
            var rect = NavigationPage.GetHasNavigationBar(page)
                ? new Rectangle(0, ToolbarHeight, nav.Width, Math.Max(0, nav.Height - ToolbarHeight))
                : new Rectangle(0, 0, nav.Width, nav.Height);
            if (nav.ContainerArea != rect) nav.ContainerArea = rect;
        }

        /// <summary>Every element of the tree gets IsPlatformEnabled, as if it had a renderer, and
        /// pages are watched for navigation inside them and for views added later.</summary>
        public void EnableTree(Element element)
        {
            if (element == null) return;
            if (element is VisualElement ve && !ve.IsPlatformEnabled)
            {
                ve.IsPlatformEnabled = true;
                ElementEnabled?.Invoke(ve);
            }
            if (element is Page page) Hook(page);
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                EnableTree(child);
        }

        private void Hook(Page page)
        {
            if (_hooked.TryGetValue(page, out _)) return;
            _hooked.Add(page, null);
            page.DescendantAdded += (s, e) => EnableTree(e.Element);
            if (page is IPageContainer<Page> || page is FlyoutPage)
            {
                page.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == "CurrentPage" || e.PropertyName == nameof(FlyoutPage.Detail)
                        || e.PropertyName == nameof(FlyoutPage.IsPresented))
                        Refresh();
                };
            }
            if (page is NavigationPage nav)
                nav.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == "Width" || e.PropertyName == "Height") PlaceBelowToolbar(nav);
                };
        }
    }
}
