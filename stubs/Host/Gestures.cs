// Stands in for the touches that Xamarin.Forms.Platform.Android's renderers turn into gesture
// events (GestureManager with its TapGestureHandler, PanGestureHandler and PinchGestureHandler)
// and for the app's TapGestureView renderer, which reports raw touch points: the typed commands
// touch, pan, pinch and tapview, aimed at a view by its x:Name. A gesture goes to the named view,
// else to the nearest view around it that has a recognizer for it, as Android's touch dispatch
// hands a touch up to the parent that takes it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MinnanoMeishi;
using Xamarin.Forms;

namespace StandIn.Host
{
    internal static class Gestures
    {
        /// <summary>Move and pinch steps between the start and the end of a gesture.</summary>
        private const int Steps = 4;

        private static int _panId = 1;

        /// <summary>touch &lt;x:Name&gt; &lt;x&gt; &lt;y&gt;: TapGestureView.SendPointUpdate with
        /// the point (dp, in the view).</summary>
        public static string Touch(Page page, List<ScreenNode> nodes, string rest)
        {
            var (name, numbers) = SplitNumbers(rest, 2, 2);
            if (numbers == null) return "touch needs a view's x:Name and x y";
            var element = FindNamed(page, nodes, name);
            if (element == null) return "no view named \"" + name + "\" on the screen";
            var view = element as TapGestureView ?? Descendants(element).OfType<TapGestureView>().FirstOrDefault(v => v.IsVisible);
            if (view == null) return "#" + name + " is no TapGestureView and holds none";
            if (!view.IsEnabled) return "#" + name + " is disabled";
            view.SendPointUpdate(new GestureEventArgsBase { Points = new[] { new Point(numbers[0], numbers[1]) } });
            return null;
        }

        /// <summary>pan &lt;x:Name&gt; &lt;dx&gt; &lt;dy&gt;: PanUpdated Started, Running in a few
        /// steps to dx,dy (dp, totals since the start) and Completed, each its own main-thread
        /// message as the touch events come.</summary>
        public static string Pan(MainThread main, Page page, List<ScreenNode> nodes, string rest)
        {
            var (name, numbers) = SplitNumbers(rest, 2, 2);
            if (numbers == null) return "pan needs a view's x:Name and dx dy";
            var element = FindNamed(page, nodes, name);
            if (element == null) return "no view named \"" + name + "\" on the screen";
            var view = Up(element, v => v.GestureRecognizers.OfType<PanGestureRecognizer>().Any(g => g.TouchPoints == 1));
            if (view == null) return "#" + name + " and the views around it take no pan";
            if (!view.IsEnabled) return NameOrType(view) + " is disabled";
            double dx = numbers[0], dy = numbers[1];
            int id = _panId++;
            var recognizers = view.GestureRecognizers.OfType<PanGestureRecognizer>().Where(g => g.TouchPoints == 1).Cast<IPanGestureController>().ToList();
            foreach (var r in recognizers) r.SendPanStarted(view, id);
            for (int i = 1; i <= Steps; i++)
            {
                double x = dx * i / Steps, y = dy * i / Steps;
                main.Post(() => { foreach (var r in recognizers) r.SendPan(view, x, y, id); });
            }
            main.Post(() => { foreach (var r in recognizers) r.SendPanCompleted(view, id); });
            return null;
        }

        /// <summary>pinch &lt;x:Name&gt; &lt;scale&gt; [originX originY]: PinchUpdated Started,
        /// Running in a few steps whose scales multiply to scale, and Completed. The origin is in
        /// dp in the view (default its centre) and goes out relative to the view's size (0..1),
        /// as Android's PinchGestureHandler sends it.</summary>
        public static string Pinch(MainThread main, Page page, List<ScreenNode> nodes, string rest)
        {
            var (name, numbers) = SplitNumbers(rest, 1, 3);
            if (numbers == null || numbers.Length == 2) return "pinch needs a view's x:Name, a scale and optionally originX originY";
            if (numbers[0] <= 0) return "the scale must be more than 0";
            var element = FindNamed(page, nodes, name);
            if (element == null) return "no view named \"" + name + "\" on the screen";
            var view = Up(element, v => v.GestureRecognizers.OfType<PinchGestureRecognizer>().Any());
            if (view == null) return "#" + name + " and the views around it take no pinch";
            if (!view.IsEnabled) return NameOrType(view) + " is disabled";
            double w = view.Width > 0 ? view.Width : 1, h = view.Height > 0 ? view.Height : 1;
            var named = element as VisualElement ?? view;
            double ox = numbers.Length == 3 ? numbers[1] : (named.Width > 0 ? named.Width : w) / 2;
            double oy = numbers.Length == 3 ? numbers[2] : (named.Height > 0 ? named.Height : h) / 2;
            // The origin is in the named view; the recognizer's view may be one around it.
            if (!ReferenceEquals(named, view))
            {
                for (Element e = named; e != null && !ReferenceEquals(e, view); e = e.Parent)
                    if (e is VisualElement ve) { ox += ve.X; oy += ve.Y; }
            }
            var origin = new Point(ox / w, oy / h);
            double step = Math.Pow(numbers[0], 1.0 / Steps);
            var recognizers = view.GestureRecognizers.OfType<PinchGestureRecognizer>().Cast<IPinchGestureController>().ToList();
            foreach (var r in recognizers) r.SendPinchStarted(view, origin);
            for (int i = 1; i <= Steps; i++)
                main.Post(() => { foreach (var r in recognizers) r.SendPinch(view, step, origin); });
            main.Post(() => { foreach (var r in recognizers) r.SendPinchEnded(view); });
            return null;
        }

        /// <summary>tapview &lt;x:Name&gt; [taps]: the TapGestureRecognizers that want that many
        /// taps (default 1) on the view, or on the nearest view around it that has one.</summary>
        public static string TapView(Page page, List<ScreenNode> nodes, string rest)
        {
            var (name, numbers) = SplitNumbers(rest, 0, 1);
            if (numbers == null || name.Length == 0) return "tapview needs a view's x:Name (and optionally the number of taps)";
            int taps = numbers.Length == 1 ? (int)numbers[0] : 1;
            var element = FindNamed(page, nodes, name);
            if (element == null) return "no view named \"" + name + "\" on the screen";
            var view = Up(element, v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any(g => g.NumberOfTapsRequired == taps));
            if (view == null) return "#" + name + " and the views around it take no " + (taps == 1 ? "tap" : taps + " taps");
            if (!view.IsEnabled) return NameOrType(view) + " is disabled";
            foreach (var r in view.GestureRecognizers.OfType<TapGestureRecognizer>().Where(g => g.NumberOfTapsRequired == taps).ToList())
                r.SendTapped(view);
            return null;
        }

        private static string NameOrType(Element e)
        {
            var name = ScreenWalker.NameOf(e);
            return name != null ? "#" + name : e.GetType().Name;
        }

        /// <summary>The view itself or the nearest (visible) view around it that passes.</summary>
        private static View Up(Element element, Func<View, bool> takes)
        {
            for (var cur = element; cur != null && !(cur is Page); cur = cur.Parent)
                if (cur is View v && v.IsVisible && takes(v)) return v;
            return null;
        }

        /// <summary>Splits "name n1 n2 …": the last min..max words that are numbers, the rest the
        /// name. numbers is null when there are too few.</summary>
        private static (string name, double[] numbers) SplitNumbers(string rest, int min, int max)
        {
            var words = (rest ?? "").Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            var numbers = new List<double>();
            while (numbers.Count < max && words.Count > 1
                && double.TryParse(words[words.Count - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out var n))
            {
                numbers.Insert(0, n);
                words.RemoveAt(words.Count - 1);
            }
            var name = string.Join(" ", words).Trim();
            if (name.StartsWith("#")) name = name.Substring(1);
            if (name.Length >= 2 && name[0] == '"' && name[name.Length - 1] == '"') name = name.Substring(1, name.Length - 2);
            return numbers.Count < min ? (name, null) : (name, numbers.ToArray());
        }

        /// <summary>The element with that x:Name in the page (any depth, also views the screen
        /// does not print) or in the list rows shown; the first in tree order.</summary>
        public static Element FindNamed(Page page, List<ScreenNode> nodes, string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            var roots = new List<Element> { page };
            roots.AddRange(nodes.Where(n => n.Kind == "row" && n.Element != null).Select(n => n.Element));
            var all = roots.SelectMany(r => new[] { r }.Concat(Descendants(r))).ToList();
            return all.FirstOrDefault(e => ScreenWalker.NameOf(e) == name)
                ?? all.FirstOrDefault(e => string.Equals(ScreenWalker.NameOf(e), name, StringComparison.OrdinalIgnoreCase));
        }

        private static IEnumerable<Element> Descendants(Element root)
        {
            var stack = new Stack<Element>();
            var seen = new HashSet<Element>();
            foreach (var c in ((IElementController)root).LogicalChildren.Reverse()) stack.Push(c);
            while (stack.Count > 0)
            {
                var e = stack.Pop();
                if (!seen.Add(e)) continue;
                yield return e;
                foreach (var c in ((IElementController)e).LogicalChildren.Reverse()) stack.Push(c);
            }
        }
    }
}
