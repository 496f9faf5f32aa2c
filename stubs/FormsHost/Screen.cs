// Stand-in for a Xamarin.Forms phone platform: the phone's screen as text. Walks the shown page's visible
// elements in order, one line each; list rows are rendered through their ItemTemplate.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace FormsHost
{
    // One visible element of the screen.
    sealed class Node
    {
        public Element Element;
        public string Line;      // what the screen shows for it; null: nothing of its own
        public string Text;      // the text a `tap TEXT` matches
        public string Name;      // x:Name, or #k for an unnamed list
        public ListView List;    // the list whose row holds it (for a row node: its list), else null
        public int Row;          // 1-based row number within List
        public bool IsRow;       // the node of the row itself (Element is the cell)
    }

    static class Screen
    {
        public static List<Node> Walk(Page page)
        {
            var nodes = new List<Node>();
            if (page != null) Walk(page, nodes, null, 0);
            return nodes;
        }

        public static string Render(Page page, List<Node> nodes)
        {
            var sb = new StringBuilder();
            if (page == null) return "=== (no page) ===\n";
            var kind = page.GetType().Name;
            sb.Append("=== ").Append(string.IsNullOrEmpty(page.Title) ? kind : $"{page.Title} ({kind})").Append(" ===\n");
            foreach (var n in nodes)
                if (n.Line != null && (n.List == null || n.IsRow)) sb.Append(n.Line).Append('\n');
            return sb.ToString();
        }

        static void Walk(Element e, List<Node> nodes, ListView list, int row)
        {
            if (e is VisualElement ve && !ve.IsVisible) return;
            var node = new Node { Element = e, Name = e.StyleId, List = list, Row = row };
            nodes.Add(node);
            string name = DisplayName(e);
            string disabled = e is VisualElement v && !v.IsEnabled ? " (disabled)" : "";
            switch (e)
            {
                case Label label:
                    node.Text = label.FormattedText != null
                        ? string.Concat(label.FormattedText.Spans.Select(s => s.Text))
                        : label.Text;
                    if (!string.IsNullOrEmpty(node.Text)) node.Line = OneLine(node.Text) + Tap(e);
                    return;
                case Button button:
                    node.Text = button.Text;
                    node.Line = (string.IsNullOrEmpty(button.Text) ? $"[{Named("button", name)}]" : $"[{OneLine(button.Text)}]") + disabled;
                    return;
                case ImageButton imageButton:
                    node.Text = ImageName(imageButton.Source);
                    node.Line = Image("image button", name, node.Text ?? Content(imageButton.Source)) + disabled;
                    return;
                case Image image:
                    node.Text = ImageName(image.Source);
                    node.Line = Image("image", name, node.Text ?? Content(image.Source)) + Tap(e);
                    return;
                case Entry entry:
                    node.Line = Field("entry", name, entry.Text, entry.Placeholder, entry.IsPassword) + disabled
                        + (entry.IsReadOnly ? " (read-only)" : "");
                    return;
                case Editor editor:
                    node.Line = Field("editor", name, editor.Text, editor.Placeholder, false) + disabled
                        + (editor.IsReadOnly ? " (read-only)" : "");
                    return;
                case SearchBar search:
                    node.Line = Field("search", name, search.Text, search.Placeholder, false) + disabled;
                    return;
                case Switch sw:
                    node.Line = $"{Named("switch", name)}: {(sw.IsToggled ? "on" : "off")}" + disabled;
                    return;
                case CheckBox box:
                    node.Line = $"{Named("checkbox", name)}: {(box.IsChecked ? "on" : "off")}" + disabled;
                    return;
                case Picker picker:
                    var items = picker.Items.Take(30).ToList();
                    var more = picker.Items.Count > items.Count ? $" | ...{picker.Items.Count - items.Count} more" : "";
                    var chosen = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count
                        ? picker.Items[picker.SelectedIndex] : $"({picker.Title})";
                    node.Line = $"{Named("picker", name)}: {OneLine(chosen)} {{{string.Join(" | ", items)}{more}}}" + disabled;
                    return;
                case DatePicker date:
                    node.Line = $"{Named("date", name)}: {date.Date:yyyy-MM-dd}" + disabled;
                    return;
                case TimePicker time:
                    node.Line = $"{Named("time", name)}: {time.Time.Hours:00}:{time.Time.Minutes:00}" + disabled;
                    return;
                case ActivityIndicator busy:
                    if (busy.IsRunning) node.Line = "[loading]";
                    return;
                case ListView lv:
                    WalkList(lv, node, nodes);
                    return;
            }
            if (e is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any()
                && !((IElementController)e).LogicalChildren.Any(c => c is VisualElement cv && cv.IsVisible))
                node.Line = $"[{Named("tappable", name)}]";
            foreach (var child in ((IElementController)e).LogicalChildren.ToList())
                Walk(child, nodes, list, row);
        }

        static void WalkList(ListView lv, Node node, List<Node> nodes)
        {
            if (string.IsNullOrEmpty(node.Name))
                node.Name = "#" + nodes.Count(n => n.Element is ListView);
            var rows = ((ITemplatedItemsView<Cell>)lv).TemplatedItems;
            node.Line = $"list {node.Name}:" + (rows.Count == 0 ? " (empty)" : "");
            for (int i = 0; i < rows.Count; i++)
            {
                var cell = rows[i];
                var rowNode = new Node { Element = cell, List = lv, Row = i + 1, IsRow = true };
                nodes.Add(rowNode);
                int first = nodes.Count;
                switch (cell)
                {
                    case ViewCell vc when vc.View != null: Walk(vc.View, nodes, lv, i + 1); break;
                    case TextCell tc: Add(nodes, lv, i + 1, cell, tc.Text, tc.Detail); break;
                    case SwitchCell sc: Add(nodes, lv, i + 1, cell, $"{sc.Text}: {(sc.On ? "on" : "off")}"); break;
                    case EntryCell ec: Add(nodes, lv, i + 1, cell, $"{ec.Label}: {ec.Text}"); break;
                }
                var parts = nodes.Skip(first).Select(n => n.Line).Where(l => l != null).ToList();
                var actions = cell.ContextActions.Select(m => m.Text).ToList();
                if (actions.Count > 0) parts.Add("(actions: " + string.Join(", ", actions) + ")");
                rowNode.Line = Wrap($"  {i + 1}. ", parts);
            }
        }

        static void Add(List<Node> nodes, ListView lv, int row, Cell cell, params string[] texts)
        {
            foreach (var t in texts.Where(t => !string.IsNullOrEmpty(t)))
                nodes.Add(new Node { Element = cell, Line = OneLine(t), Text = t, List = lv, Row = row });
        }

        // A row's parts on one line, or on a few indented lines when long.
        static string Wrap(string head, List<string> parts)
        {
            var sb = new StringBuilder(head);
            int lineStart = 0;
            for (int i = 0; i < parts.Count; i++)
            {
                if (i > 0)
                {
                    if (sb.Length - lineStart + parts[i].Length > 100)
                    {
                        sb.Append('\n');
                        lineStart = sb.Length;
                        sb.Append(new string(' ', head.Length));
                    }
                    else sb.Append(" · ");
                }
                sb.Append(parts[i]);
            }
            return sb.ToString();
        }

        static string Image(string kind, string name, string file) =>
            "[" + Named(kind, name) + (file != null ? ": " + file : "") + "]";

        static string Named(string kind, string name) => name == "" ? kind : kind + " " + name;

        // The image's file (or embedded resource) name, when its source has one.
        static string ImageName(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file: return System.IO.Path.GetFileName(file.File);
                case UriImageSource uri: return uri.Uri?.Segments.LastOrDefault();
                case StreamImageSource stream:
                    var resource = ClosureString(stream.Stream, 3);
                    if (resource == null) return null;
                    var parts = resource.Split('.');
                    return parts.Length > 2 ? parts[parts.Length - 2] + "." + parts[parts.Length - 1] : resource;
                default: return null;
            }
        }

        // A picture read from a stream without a name: its size and the start of its SHA-256.
        static string Content(ImageSource source)
        {
            if (!(source is StreamImageSource stream)) return null;
            var bytes = new System.IO.MemoryStream();
            try { stream.Stream(System.Threading.CancellationToken.None).Result.CopyTo(bytes); }
            catch (Exception) { return "unreadable"; }
            var hash = System.Security.Cryptography.SHA256.HashData(bytes.ToArray());
            return $"{bytes.Length} bytes #{Convert.ToHexString(hash, 0, 3).ToLowerInvariant()}";
        }

        // ImageSource.FromResource keeps the resource name in the closure of its stream delegate.
        static string ClosureString(Delegate d, int depth)
        {
            var target = d?.Target;
            if (target == null || depth == 0) return null;
            foreach (var f in target.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
            {
                var value = f.GetValue(target);
                if (value is string text && Regex.IsMatch(text, @"^[^\s]{1,200}\.(png|jpe?g|gif|bmp|webp)$", RegexOptions.IgnoreCase)) return text;
                if (value is Delegate inner && ClosureString(inner, depth - 1) is string found) return found;
            }
            return null;
        }

        static string Field(string kind, string name, string text, string placeholder, bool password)
        {
            var shown = string.IsNullOrEmpty(text) ? $"({placeholder})" : password ? "***" : OneLine(text);
            return $"{Named(kind, name)}: {shown}";
        }

        // x:Name, else the name of the composite view (a named ContentView) that holds it.
        static string DisplayName(Element e)
        {
            if (!string.IsNullOrEmpty(e.StyleId)) return e.StyleId;
            if (!(e is InputView || e is Picker || e is Switch || e is CheckBox || e is DatePicker || e is TimePicker)) return "";
            for (var p = e.Parent; p != null && !(p is Page) && !(p is Cell); p = p.Parent)
                if (p is ContentView && !string.IsNullOrEmpty(p.StyleId)) return p.StyleId;
            return "";
        }

        // Marks an element that a tap acts on (its own TapGestureRecognizer or an ancestor's).
        static string Tap(Element e)
        {
            for (; e != null && !(e is Page) && !(e is Cell); e = e.Parent)
                if (e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any()) return " (tap)";
            return "";
        }

        static string OneLine(string s) => s.Replace("\r\n", " / ").Replace('\n', ' ').Replace('\r', ' ').Trim();
    }
}
