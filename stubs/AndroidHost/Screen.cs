// Part of the device stand-in: reads what the app shows. It walks the visible elements of the
// current page and prints their text; it finds an element by its text or by the field name the
// app's code gives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace AndroidHost
{
    /// <summary>One thing on screen: the element, its text, and for a list row the list and index.</summary>
    public sealed class Item
    {
        public Element Element;
        public string Text;
        public string Name;
        public ListView List;
        public int Row = -1;
        public int Group = -1;
        public int Depth;
    }

    public static class Screen
    {
        /// <summary>The pages or views the HTML of a web view came from, by web view.</summary>
        public static readonly Dictionary<Element, string> WebPages = new Dictionary<Element, string>();

        /// <summary>The alerts and action sheets the app has open, the newest last.</summary>
        public static readonly List<object> Dialogs = new List<object>();

        public static List<Item> Visible()
        {
            var items = new List<Item>();
            var root = Application.Current?.MainPage;
            if (root != null) Walk(root, 0, items, Names(root), null, -1);
            return items;
        }

        static Dictionary<Element, string> Names(Element root)
        {
            var names = new Dictionary<Element, string>();
            var seen = new HashSet<object>();
            void Scan(object owner)
            {
                if (owner == null || !seen.Add(owner)) return;
                for (var t = owner.GetType(); t != null && t.Assembly != typeof(Element).Assembly; t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (f.GetValue(owner) is Element e && !names.ContainsKey(e)) names[e] = f.Name;
            }
            void Visit(Element e)
            {
                Scan(e);
                if (e.StyleId != null && !names.ContainsKey(e)) names[e] = e.StyleId;
                foreach (var c in Children(e)) Visit(c);
            }
            Visit(root);
            return names;
        }

        static IEnumerable<Element> Children(Element e)
        {
            var list = ((IElementController)e).LogicalChildren.ToList();
            if (e is ContentView cv && cv.Content != null && !list.Contains(cv.Content)) list.Add(cv.Content);
            if (e is ContentPage cp && cp.Content != null && !list.Contains(cp.Content)) list.Add(cp.Content);
            if (e is ScrollView sv && sv.Content != null && !list.Contains(sv.Content)) list.Add(sv.Content);
            return list;
        }

        static void Walk(Element e, int depth, List<Item> items, Dictionary<Element, string> names, ListView list, int row)
        {
            if (e is VisualElement ve && !ve.IsVisible) return;
            if (e is View v && v.Parent is RelativeLayout rl && OffScreen(v, rl)) return;
            names.TryGetValue(e, out var name);
            string text = TextOf(e);
            if (text != null || name != null)
                items.Add(new Item { Element = e, Text = text, Name = name, List = list, Row = row, Depth = depth });
            if (e is ListView gl && gl.IsGroupingEnabled)
            {
                int g = 0;
                foreach (var group in (gl.ItemsSource as IEnumerable) ?? new object[0])
                {
                    var header = CreateCell(gl, group, gl.GroupHeaderTemplate);
                    if (header is ViewCell hc && hc.View != null) Walk(hc.View, depth + 1, items, Names(hc.View), null, -1);
                    int j = 0;
                    foreach (var data in (group as IEnumerable) ?? new object[0])
                    {
                        var cell = CreateCell(gl, data);
                        if (cell is ViewCell vc && vc.View != null) Walk(vc.View, depth + 2, items, Names(vc.View), gl, j);
                        else items.Add(new Item { Element = gl, Text = (cell as TextCell)?.Text ?? data?.ToString(), List = gl, Row = j, Depth = depth + 2 });
                        items.Where(x => x.List == gl && x.Group < 0).ToList().ForEach(x => x.Group = g);
                        j++;
                    }
                    g++;
                }
                return;
            }
            if (e is ListView lv)
            {
                int i = 0;
                foreach (var data in (lv.ItemsSource as IEnumerable) ?? new object[0])
                {
                    var cell = CreateCell(lv, data);
                    if (cell is ViewCell vc && vc.View != null) Walk(vc.View, depth + 1, items, Names(vc.View), lv, i);
                    else items.Add(new Item { Element = lv, Text = (cell as TextCell)?.Text ?? data?.ToString(), List = lv, Row = i, Depth = depth + 1 });
                    i++;
                }
                return;
            }
            foreach (var c in Children(e)) Walk(c, depth + 1, items, names, list, row);
        }

        /// <summary>A view that its relative layout places left of the screen, like a closed side menu.</summary>
        static bool OffScreen(View v, RelativeLayout parent)
        {
            var x = RelativeLayout.GetXConstraint(v);
            var compute = typeof(Constraint).GetMethod("Compute", BindingFlags.Instance | BindingFlags.NonPublic);
            try { return x != null && (double)compute.Invoke(x, new object[] { parent }) < 0; }
            catch (TargetInvocationException) { return false; }
        }

        /// <summary>The cell the list would show for the item, built from its template.</summary>
        public static Cell CreateCell(ListView lv, object data, DataTemplate template = null)
        {
            template = template ?? lv.ItemTemplate;
            if (template is DataTemplateSelector selector) template = selector.SelectTemplate(data, lv);
            var cell = template?.CreateContent() as Cell ?? new TextCell { Text = data?.ToString() };
            cell.BindingContext = data;
            cell.Parent = lv;
            return cell;
        }

        static string TextOf(Element e)
        {
            switch (e)
            {
                case Label l:
                    var t = l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => s.Text)) : l.Text;
                    return string.IsNullOrWhiteSpace(t) ? null : t.Trim();
                case Button b: return "[" + b.Text + "]";
                case Entry en: return "<" + (en.Placeholder ?? "") + ": " + (en.IsPassword && !string.IsNullOrEmpty(en.Text) ? "****" : en.Text) + ">";
                case Editor ed: return "<" + ed.Text + ">";
                case Switch sw: return "(" + (sw.IsToggled ? "on" : "off") + ")";
                case CheckBox cb: return "(" + (cb.IsChecked ? "x" : " ") + ")";
                case WebView w: return WebText(w, w.Source is HtmlWebViewSource h ? h.Html : WebPages.GetValueOrDefault(w));
                default:
                    if (e.GetType().Name == "FormsWebView") return WebText(e, WebPages.GetValueOrDefault(e));
                    if (e.GetType().Name == "RatingBar") return "{rating " + e.GetType().GetProperty("Rating").GetValue(e) + " of " + e.GetType().GetProperty("NumberOfSteps").GetValue(e) + "}";
                    return null;
            }
        }

        static string WebText(Element view, string html)
        {
            if (html == null) return "{web page}";
            var links = Links(html).Select(l => "{link " + l.Text + "}");
            string body = Regex.Replace(html, "<(script|style|title)[^>]*>.*?</\\1>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            body = WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(body, "<[^>]+>", " "), "\\s+", " ")).Trim();
            return "{web} " + body + (links.Any() ? " " + string.Join(" ", links) : "");
        }

        public static List<(string Text, string Href)> Links(string html)
        {
            var links = new List<(string, string)>();
            foreach (Match m in Regex.Matches(html ?? "", "<a\\s[^>]*href=\"([^\"]*)\"[^>]*>(.*?)</a>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
                links.Add((WebUtility.HtmlDecode(Regex.Replace(m.Groups[2].Value, "<[^>]+>", "")).Trim(), WebUtility.HtmlDecode(m.Groups[1].Value)));
            return links;
        }

        public static string Print()
        {
            var sb = new StringBuilder();
            var page = Application.Current?.MainPage;
            sb.AppendLine("== " + (page?.GetType().Name ?? "(no page)") + " ==");
            foreach (var item in Visible())
            {
                if (item.Text == null) continue;
                bool tappable = Tappable(item.Element) != null || item.List != null;
                sb.Append(new string(' ', Math.Min(item.Depth, 20)))
                  .Append(tappable && !(item.Element is Button) ? "* " : "  ")
                  .AppendLine(item.Text.Replace("\n", " / "));
            }
            foreach (var dialog in Dialogs)
            {
                if (dialog is Xamarin.Forms.Internals.AlertArguments a)
                    sb.AppendLine("== alert: " + a.Title + " ==").AppendLine("  " + a.Message)
                      .AppendLine("  " + string.Join(" ", new[] { a.Accept, a.Cancel }.Where(b => b != null).Select(b => "[" + b + "]")));
                else if (dialog is Xamarin.Forms.Internals.ActionSheetArguments sheet)
                    sb.AppendLine("== choice: " + sheet.Title + " ==")
                      .AppendLine("  " + string.Join(" ", sheet.Buttons.Concat(new[] { sheet.Destruction, sheet.Cancel }).Where(b => b != null).Select(b => "[" + b + "]")));
            }
            return sb.ToString();
        }

        /// <summary>The element or nearest ancestor that reacts to a tap.</summary>
        public static Element Tappable(Element e)
        {
            for (var x = e; x != null && !(x is Page); x = x.Parent)
            {
                if (x is Button || x is Switch || x is CheckBox) return x;
                if (x is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any()) return x;
                if (x.GetType().Name == "ToggleButton") return x;
            }
            return null;
        }

        /// <summary>Finds by field name, then by exact text, then by text that contains the words;
        /// "text #n" takes the n-th of the items that match the same way.</summary>
        public static Item Find(string what)
        {
            var items = Visible();
            int n = 1;
            var nth = Regex.Match(what, "^(.*\\S)\\s+#(\\d+)$");
            if (nth.Success) { what = nth.Groups[1].Value; n = int.Parse(nth.Groups[2].Value); }
            string Clean(string s) => s?.Trim('[', ']', '<', '>').Trim();
            var byName = items.Where(i => string.Equals(i.Name, what, StringComparison.OrdinalIgnoreCase)).ToList();
            var byText = items.Where(i => string.Equals(Clean(i.Text), what, StringComparison.OrdinalIgnoreCase)).ToList();
            var byWords = items.Where(i => i.Text != null && i.Text.IndexOf(what, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            return (byName.Any() ? byName : byText.Any() ? byText : byWords).ElementAtOrDefault(n - 1);
        }
    }
}
