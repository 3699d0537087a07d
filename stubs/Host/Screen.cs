// Stands in for the phone's display: what the Xamarin.Forms Android renderers would draw for
// the shown page (labels, buttons, fields, pickers, images, list rows built from their
// templates, the toolbar, tabs and open dialogs), written out as text, one view a line.
// The same walk finds the views that typed touches aim at.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace StandIn.Host
{
    /// <summary>One printed line of the screen and the element behind it.</summary>
    internal sealed class ScreenNode
    {
        public Element Element;
        public string Kind;
        public string Name;
        public string Text;
        public int Depth;
        public string Line;
        /// <summary>For a list row: the list (ListView or ItemsView), its group and row.</summary>
        public Element List;
        public int Group = -1;
        public int Row = -1;
        public object Item;
        /// <summary>For a list: its number among the lists on the screen.</summary>
        public int ListNumber = -1;
    }

    internal sealed class ScreenWalker
    {
        private static readonly MethodInfo NameOfMethod =
            typeof(NameScope).GetMethod("NameOf", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>The lines of a WebView's page (its renderer's reading), set by the phone.</summary>
        internal static Func<WebView, List<string>> WebPageLines;

        private readonly ItemCache _cache;
        private readonly List<ScreenNode> _nodes = new List<ScreenNode>();
        private int _lists;

        private ScreenWalker(ItemCache cache)
        {
            _cache = cache;
        }

        public static List<ScreenNode> Walk(Page page, ItemCache cache)
        {
            var walker = new ScreenWalker(cache);
            if (page != null) walker.WalkPage(page, 0);
            return walker._nodes;
        }

        /// <summary>The x:Name of an element, from the nearest name scope that knows it.</summary>
        public static string NameOf(Element element)
        {
            if (element == null || NameOfMethod == null) return null;
            for (Element e = element; e != null; e = e.Parent)
            {
                if (NameScope.GetNameScope(e) is NameScope scope)
                {
                    var name = NameOfMethod.Invoke(scope, new object[] { element }) as string;
                    if (name != null) return name;
                }
            }
            return null;
        }

        private void Add(Element element, string kind, string text, int depth, string line)
        {
            _nodes.Add(new ScreenNode { Element = element, Kind = kind, Name = NameOf(element), Text = text, Depth = depth, Line = line });
        }

        private void WalkPage(Page page, int depth)
        {
            switch (page)
            {
                case ContentPage content:
                    if (content.Content != null) WalkView(content.Content, depth);
                    break;
                default:
                    foreach (var child in ((IElementController)page).LogicalChildren.OfType<View>())
                        WalkView(child, depth);
                    break;
            }
        }

        private static bool HasTap(View view)
            => view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        private string Decor(Element element, string line)
        {
            var sb = new StringBuilder(line);
            var name = NameOf(element);
            if (name != null) sb.Append(" #").Append(name);
            if (element is VisualElement ve && !ve.IsEnabled) sb.Append(" (disabled)");
            if (element is View v && !(v is Button) && HasTap(v)) sb.Append(" (tap)");
            return sb.ToString();
        }

        public static string Quote(string s)
        {
            if (s == null) return "\"\"";
            return "\"" + s.Replace("\\", "\\\\").Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\"", "\\\"") + "\"";
        }

        public static string Source(ImageSource source)
        {
            switch (source)
            {
                case null: return null;
                case FileImageSource f: return f.File;
                case UriImageSource u: return u.Uri?.ToString();
                case FontImageSource g: return "glyph " + Quote(g.Glyph);
                case StreamImageSource _: return "(stream)";
                default: return "(" + source.GetType().Name + ")";
            }
        }

        private void WalkView(View view, int depth)
        {
            if (view == null || !view.IsVisible) return;
            switch (view)
            {
                case Label label:
                    {
                        var text = label.FormattedText != null ? label.FormattedText.ToString() : label.Text;
                        if (!string.IsNullOrEmpty(text) || HasTap(label) || NameOf(label) != null)
                            Add(label, "label", text, depth, Decor(label, "label " + Quote(text)));
                        return;
                    }
                case Button button:
                    {
                        var line = "button " + Quote(button.Text);
                        var src = Source(button.ImageSource);
                        if (src != null) line += " image=" + src;
                        Add(button, "button", button.Text, depth, Decor(button, line));
                        return;
                    }
                case Xamarin.Forms.ImageButton imageButton:
                    Add(imageButton, "button", null, depth, Decor(imageButton, "imagebutton " + (Source(imageButton.Source) ?? "(none)")));
                    return;
                case Entry entry:
                    {
                        var text = entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? new string('•', entry.Text.Length) : entry.Text;
                        Add(entry, "entry", entry.Placeholder, depth,
                            Decor(entry, "entry placeholder=" + Quote(entry.Placeholder) + " text=" + Quote(text)));
                        return;
                    }
                case Editor editor:
                    Add(editor, "entry", editor.Placeholder, depth,
                        Decor(editor, "editor placeholder=" + Quote(editor.Placeholder) + " text=" + Quote(editor.Text)));
                    return;
                case SearchBar search:
                    Add(search, "entry", search.Placeholder, depth,
                        Decor(search, "searchbar placeholder=" + Quote(search.Placeholder) + " text=" + Quote(search.Text)));
                    return;
                case Picker picker:
                    {
                        var items = PickerItems(picker);
                        var selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < items.Count
                            ? "[" + picker.SelectedIndex + "] " + items[picker.SelectedIndex] : "(none)";
                        Add(picker, "picker", picker.Title, depth,
                            Decor(picker, "picker title=" + Quote(picker.Title) + " selected=" + Quote(selected) + " items=" + items.Count));
                        return;
                    }
                case DatePicker date:
                    Add(date, "datepicker", null, depth, Decor(date, "datepicker " + date.Date.ToString(string.IsNullOrEmpty(date.Format) ? "yyyy/MM/dd" : date.Format)));
                    return;
                case TimePicker time:
                    Add(time, "timepicker", null, depth, Decor(time, "timepicker " + time.Time));
                    return;
                case Switch sw:
                    Add(sw, "switch", null, depth, Decor(sw, "switch " + (sw.IsToggled ? "on" : "off")));
                    return;
                case CheckBox check:
                    Add(check, "checkbox", null, depth, Decor(check, "checkbox " + (check.IsChecked ? "checked" : "unchecked")));
                    return;
                case Slider slider:
                    Add(slider, "slider", null, depth, Decor(slider, "slider " + slider.Value));
                    return;
                case Stepper stepper:
                    Add(stepper, "stepper", null, depth, Decor(stepper, "stepper " + stepper.Value));
                    return;
                case ActivityIndicator busy:
                    if (busy.IsRunning) Add(busy, "busy", null, depth, Decor(busy, "busy"));
                    return;
                case ProgressBar progress:
                    Add(progress, "progress", null, depth, Decor(progress, "progress " + progress.Progress.ToString("0.##")));
                    return;
                case Image image:
                    Add(image, "image", Source(image.Source), depth, Decor(image, "image " + (Source(image.Source) ?? "(none)")));
                    return;
                case WebView web:
                    {
                        var src = web.Source is UrlWebViewSource u ? "url=" + u.Url
                            : web.Source is HtmlWebViewSource h ? "html " + Quote(Shorten(h.Html)) : "(blank)";
                        Add(web, "webview", null, depth, Decor(web, "webview " + src));
                        // The page in its browser tab: title, text, links, fields, buttons.
                        var page = WebPageLines?.Invoke(web);
                        if (page != null)
                            foreach (var line in page)
                                _nodes.Add(new ScreenNode { Kind = "web", Text = line, Depth = depth + 1, Line = line });
                        return;
                    }
                case ListView list:
                    WalkListView(list, depth);
                    return;
                case ItemsView items:
                    WalkItemsView(items, depth);
                    return;
                case BoxView _:
                    return;
            }

            // A layout or content view: a line only when it takes taps, then its children.
            int childDepth = depth;
            if (HasTap(view))
            {
                Add(view, "area", null, depth, Decor(view, "area"));
                childDepth = depth + 1;
            }
            if (view is ContentView cv && cv.Content != null && cv.ControlTemplate == null)
            {
                WalkView(cv.Content, childDepth);
                return;
            }
            if (view is ScrollView scroll)
            {
                WalkView(scroll.Content, childDepth);
                return;
            }
            foreach (var child in ((IElementController)view).LogicalChildren.ToList())
                if (child is View childView) WalkView(childView, childDepth);
        }

        private static string Shorten(string s)
            => s == null ? null : s.Length > 60 ? s.Substring(0, 60) + "…" : s;

        public static List<string> PickerItems(Picker picker)
        {
            if (picker.ItemsSource != null)
            {
                var list = new List<string>();
                foreach (var item in picker.ItemsSource)
                    list.Add(picker.ItemDisplayBinding != null ? DisplayOf(picker, item) : item?.ToString());
                return list;
            }
            return picker.Items.ToList();
        }

        private static string DisplayOf(Picker picker, object item)
        {
            // The display binding is evaluated on a scratch object, as Picker does.
            var probe = new Label { BindingContext = item };
            if (picker.ItemDisplayBinding is Binding b)
                probe.SetBinding(Label.TextProperty, new Binding(b.Path, b.Mode, b.Converter, b.ConverterParameter, b.StringFormat));
            return probe.Text ?? item?.ToString();
        }

        private void AddList(Element list, string kind, int count, int depth)
        {
            var node = new ScreenNode
            {
                Element = list,
                Kind = "list",
                Name = NameOf(list),
                Depth = depth,
                ListNumber = _lists++,
            };
            node.Line = Decor(list, kind + " " + node.ListNumber + " (" + count + " item" + (count == 1 ? "" : "s") + ")");
            _nodes.Add(node);
        }

        private void AddRow(Element list, int group, int row, object item, string label, int depth, Element content)
        {
            _nodes.Add(new ScreenNode
            {
                Element = content,
                Kind = "row",
                List = list,
                Group = group,
                Row = row,
                Item = item,
                Depth = depth,
                Line = label,
            });
        }

        private void WalkHeader(object header, int depth)
        {
            if (header is View v) WalkView(v, depth);
            else if (header is string s) Add(null, "label", s, depth, "label " + Quote(s));
        }

        private void WalkListView(ListView list, int depth)
        {
            var templated = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            int count = 0;
            if (list.IsGroupingEnabled)
                for (int g = 0; g < templated.Count; g++) count += templated.GetGroup(g).Count;
            else
                count = templated.Count;
            AddList(list, "list", count, depth);
            WalkHeader(list.Header, depth + 1);
            if (list.IsGroupingEnabled)
            {
                for (int g = 0; g < templated.Count; g++)
                {
                    var group = templated.GetGroup(g);
                    var header = group.HeaderContent;
                    if (header != null) WalkCell(header, depth + 1, "group " + g);
                    for (int i = 0; i < group.Count; i++)
                    {
                        var cell = _cache.Cell(list, group, g, i);
                        AddRow(list, g, i, cell?.BindingContext, "[" + g + "." + i + "]", depth + 1, cell);
                        WalkCell(cell, depth + 2, null);
                    }
                }
            }
            else
            {
                for (int i = 0; i < templated.Count; i++)
                {
                    var cell = _cache.Cell(list, templated, -1, i);
                    AddRow(list, -1, i, cell?.BindingContext, "[" + i + "]", depth + 1, cell);
                    WalkCell(cell, depth + 2, null);
                }
            }
            WalkHeader(list.Footer, depth + 1);
        }

        private void WalkCell(Cell cell, int depth, string prefix)
        {
            if (cell == null) return;
            if (prefix != null) Add(cell, "label", prefix, depth, prefix);
            switch (cell)
            {
                case ViewCell vc:
                    WalkView(vc.View, depth);
                    break;
                case ImageCell ic:
                    Add(ic, "label", ic.Text, depth, "text " + Quote(ic.Text) + " detail " + Quote(ic.Detail) + " image " + (Source(ic.ImageSource) ?? "(none)"));
                    break;
                case TextCell tc:
                    Add(tc, "label", tc.Text, depth, "text " + Quote(tc.Text) + (string.IsNullOrEmpty(tc.Detail) ? "" : " detail " + Quote(tc.Detail)));
                    break;
                case SwitchCell sc:
                    Add(sc, "switch", sc.Text, depth, "switch " + Quote(sc.Text) + " " + (sc.On ? "on" : "off"));
                    break;
                case EntryCell ec:
                    Add(ec, "entry", ec.Label, depth, "entry " + Quote(ec.Label) + " placeholder=" + Quote(ec.Placeholder) + " text=" + Quote(ec.Text));
                    break;
            }
        }

        private void WalkItemsView(ItemsView items, int depth)
        {
            var source = items.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            bool grouped = items is GroupableItemsView gv && gv.IsGrouped;
            int count = grouped ? source.Sum(g => (g as IEnumerable)?.Cast<object>().Count() ?? 0) : source.Count;
            AddList(items, items is CarouselView ? "carousel" : "collection", count, depth);
            if (items is StructuredItemsView siv) WalkHeader(siv.Header is View ? siv.Header : siv.HeaderTemplate != null ? _cache.Templated(items, siv.HeaderTemplate, siv.Header, "header") : siv.Header, depth + 1);
            if (count == 0)
            {
                var empty = items.EmptyView is View ? items.EmptyView
                    : items.EmptyViewTemplate != null ? _cache.Templated(items, items.EmptyViewTemplate, items.EmptyView, "empty")
                    : items.EmptyView;
                WalkHeader(empty, depth + 1);
            }
            else if (grouped)
            {
                var gview = (GroupableItemsView)items;
                for (int g = 0; g < source.Count; g++)
                {
                    if (gview.GroupHeaderTemplate != null)
                        WalkView(_cache.Templated(items, gview.GroupHeaderTemplate, source[g], "group" + g), depth + 1);
                    var members = (source[g] as IEnumerable)?.Cast<object>().ToList() ?? new List<object>();
                    for (int i = 0; i < members.Count; i++)
                    {
                        var view = _cache.Item(items, g, i, members[i]);
                        AddRow(items, g, i, members[i], "[" + g + "." + i + "]" + Selected(items, members[i]), depth + 1, view);
                        WalkView(view, depth + 2);
                    }
                }
            }
            else
            {
                for (int i = 0; i < source.Count; i++)
                {
                    var mark = Selected(items, source[i]);
                    if (items is CarouselView carousel && carousel.Position == i) mark += " (current)";
                    var view = _cache.Item(items, -1, i, source[i]);
                    AddRow(items, -1, i, source[i], "[" + i + "]" + mark, depth + 1, view);
                    WalkView(view, depth + 2);
                }
            }
            if (items is StructuredItemsView siv2) WalkHeader(siv2.Footer is View ? siv2.Footer : siv2.FooterTemplate != null ? _cache.Templated(items, siv2.FooterTemplate, siv2.Footer, "footer") : siv2.Footer, depth + 1);
        }

        private static string Selected(ItemsView items, object item)
        {
            if (items is SelectableItemsView s)
            {
                if (s.SelectionMode == SelectionMode.Single && s.SelectedItem != null && Equals(s.SelectedItem, item)) return " (selected)";
                if (s.SelectionMode == SelectionMode.Multiple && s.SelectedItems != null && s.SelectedItems.Contains(item)) return " (selected)";
            }
            return "";
        }
    }

    /// <summary>
    /// The rows that list renderers would create: ListView cells come from the ListView's own
    /// TemplatedItems (parented to it, Appearing sent once); CollectionView and CarouselView
    /// items are built from the ItemTemplate with the item as BindingContext and the ItemsView as
    /// parent. Rows are kept while their item stays at that place, so taps reach the printed views.
    /// </summary>
    internal sealed class ItemCache
    {
        private sealed class Row
        {
            public object Item;
            public BindableObject Content;
        }

        private readonly ConditionalWeakTable<Element, Dictionary<string, Row>> _rows =
            new ConditionalWeakTable<Element, Dictionary<string, Row>>();
        private readonly PageTracker _tracker;

        public ItemCache(PageTracker tracker)
        {
            _tracker = tracker;
        }

        private Dictionary<string, Row> RowsOf(Element list) => _rows.GetValue(list, _ => new Dictionary<string, Row>());

        public Cell Cell(ListView list, ITemplatedItemsList<Cell> templated, int group, int index)
        {
            var rows = RowsOf(list);
            var key = group + "." + index;
            var item = templated.ListProxy[index];
            if (rows.TryGetValue(key, out var row) && ReferenceEquals(row.Item, item) && row.Content is Cell same)
                return same;
            if (row?.Content is Cell gone) ((ICellController)gone).SendDisappearing();
            Cell cell;
            try
            {
                cell = templated[index];
            }
            catch (Exception e)
            {
                cell = new TextCell { Text = "(cell failed: " + e.GetType().Name + ": " + e.Message + ")" };
            }
            rows[key] = new Row { Item = item, Content = cell };
            if (cell is ViewCell vc && vc.View != null)
            {
                _tracker.EnableTree(vc.View);
                LayoutRow(vc.View, list.Width, list.HasUnevenRows ? -1 : list.RowHeight);
            }
            ((ICellController)cell).SendAppearing();
            return cell;
        }

        public View Item(ItemsView items, int group, int index, object item)
        {
            var rows = RowsOf(items);
            var key = group + "." + index;
            if (rows.TryGetValue(key, out var row) && Equals(row.Item, item) && row.Content is View same)
                return same;
            var template = items.ItemTemplate;
            if (template is DataTemplateSelector selector) template = selector.SelectTemplate(item, items);
            View view;
            if (template == null)
            {
                view = new Label { Text = item?.ToString() };
                view.BindingContext = item;
            }
            else
            {
                view = Build(template, item);
            }
            view.Parent = items;
            rows[key] = new Row { Item = item, Content = view };
            _tracker.EnableTree(view);
            LayoutRow(view, items.Width, -1);
            return view;
        }

        public View Templated(ItemsView items, DataTemplate template, object context, string key)
        {
            var rows = RowsOf(items);
            if (rows.TryGetValue(key, out var row) && Equals(row.Item, context) && row.Content is View same)
                return same;
            if (template is DataTemplateSelector selector) template = selector.SelectTemplate(context, items);
            var view = Build(template, context);
            view.Parent = items;
            rows[key] = new Row { Item = context, Content = view };
            _tracker.EnableTree(view);
            return view;
        }

        private static View Build(DataTemplate template, object item)
        {
            try
            {
                var content = template.CreateContent();
                var view = content as View ?? (content as ViewCell)?.View
                    ?? new Label { Text = "(template gave " + content?.GetType().Name + ")" };
                view.BindingContext = item;
                return view;
            }
            catch (Exception e)
            {
                return new Label { Text = "(template failed: " + e.GetType().Name + ": " + e.Message + ")" };
            }
        }

        private static void LayoutRow(View view, double width, double rowHeight)
        {
            if (width <= 0) return;
            double height = rowHeight > 0 ? rowHeight : view.Measure(width, double.PositiveInfinity, MeasureFlags.IncludeMargins).Request.Height;
            if (height <= 0) height = 44;
            view.Layout(new Rectangle(0, 0, width, height));
        }
    }
}
