// Stands in for the phone (Android + MAUI's Android platform): the screen, drawn as numbered lines of text, and the
// touches and keys on its elements (buttons, gestures, list rows, switches, pickers, a signature pad).
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using CommunityToolkit.Maui.Views;

namespace RegistroHorario.Device;

public sealed partial class PhoneCore
{
    sealed record Shown(Element Element, string Text, int Depth, Element Owner = null, object Item = null, int Index = -1, Cell Cell = null);

    List<Shown> shown = new();
    readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> itemViews = new();

    /// <summary>The screen as text: title, tabs, numbered elements, the popup, a dialog and what happened since the last screen.</summary>
    public string Screen() => Ui.Invoke(() =>
    {
        var text = new StringBuilder();
        var path = PagePath();
        var front = path.LastOrDefault();
        var nav = path.OfType<NavigationPage>().LastOrDefault();
        bool arrow = nav != null && nav.Navigation.NavigationStack.Count > 1 && NavigationPage.GetHasBackButton(front);
        text.AppendLine($"=== {(arrow ? "<- " : "")}{Title(path)} ===");
        if (path.OfType<TabbedPage>().LastOrDefault() is { } tabs)
            text.AppendLine("tabs: " + string.Join(" | ", tabs.Children.Select(c => c == tabs.CurrentPage ? $"[{c.Title}]" : c.Title)));
        var list = new List<Shown>();
        if (front != null) Walk(front, 0, list, false);
        int split = list.Count;
        if (Popup is { } popup)
        {
            Walk(popup, 1, list, false);
            list.Add(new Shown(popup, "background (a tap there closes the popup unless it says no)", 1));
        }
        shown = list;
        for (int i = 0; i < list.Count; i++)
        {
            if (i == split) text.AppendLine($"--- popup {Popup.GetType().Name} ---");
            text.AppendLine($"{new string(' ', list[i].Depth * 2)}{i + 1,2}. {list[i].Text}");
        }
        lock (dialogs) foreach (var d in dialogs) text.AppendLine(d.ToString());
        lock (notes) { foreach (var n in notes) text.AppendLine("* " + n); notes.Clear(); }
        return text.ToString();
    });

    static string Title(List<Page> path)
    {
        var named = path.LastOrDefault(p => !string.IsNullOrEmpty(p.Title));
        var front = path.LastOrDefault();
        return front == null ? "(no page)" : front.GetType().Name + (named != null ? $" \"{Glyphs(named.Title)}\"" : "");
    }

    Element Element(int n) => Ui.Invoke(() =>
    {
        if (shown.Count == 0) Screen();
        return n >= 1 && n <= shown.Count ? shown[n - 1].Element : throw new ArgumentOutOfRangeException(nameof(n), $"No element {n} on the screen.");
    });

    Shown Entry(Element e) => shown.First(s => s.Element == e);

    IEnumerable<Shown> Visible()
    {
        var list = new List<Shown>();
        if (Front != null) Walk(Front, 0, list, false);
        if (Popup != null) Walk(Popup, 0, list, false);
        return list;
    }

    void Walk(Element e, int depth, List<Shown> list, bool inRow)
    {
        if (e is VisualElement { IsVisible: false }) return;
        string text = Describe(e);
        bool tappable = e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
        if (text != null && !(inRow && e is Label && !tappable)) { list.Add(new Shown(e, text, depth)); return; }
        if (tappable) list.Add(new Shown(e, "tappable: " + Summary(e), depth++));
        switch (e)
        {
            case ListView lv:
                int i = 0;
                foreach (Cell cell in lv.TemplatedItems)
                {
                    var row = (Element)(cell as ViewCell)?.View ?? cell;
                    list.Add(new Shown(row, "row: " + Summary(cell), depth, lv, cell.BindingContext, i++, cell));
                    if (row is View) Walk(row, depth + 1, list, true);
                }
                return;
            case ItemsView iv:
                var items = (iv.ItemsSource ?? Array.Empty<object>()).Cast<object>().ToList();
                var views = itemViews.GetOrCreateValue(iv);
                foreach (var gone in views.Keys.Except(items, ReferenceEqualityComparer.Instance).ToList()) { iv.RemoveLogicalChild(views[gone]); views.Remove(gone); }
                if (items.Count == 0 && iv.EmptyView is string empty) list.Add(new Shown(iv, "empty: " + empty, depth));
                // All items are built and listed at once, and each item's view is kept until the
                // item leaves the source, where MAUI's CollectionView on Android builds only the
                // rows that scroll into view.
                for (int k = 0; k < items.Count; k++)
                {
                    if (!views.TryGetValue(items[k], out var view))
                    {
                        var template = iv.ItemTemplate is DataTemplateSelector s ? s.SelectTemplate(items[k], iv) : iv.ItemTemplate;
                        view = template?.CreateContent() as View ?? new Label { Text = items[k]?.ToString() };
                        view.BindingContext = items[k];
                        iv.AddLogicalChild(view);
                        views[items[k]] = view;
                    }
                    list.Add(new Shown(view, "item: " + Summary(view), depth, iv, items[k], k));
                    Walk(view, depth + 1, list, true);
                }
                return;
        }
        if (e is IVisualTreeElement tree)
            foreach (var child in tree.GetVisualChildren().OfType<Element>()) Walk(child, depth, list, inRow);
    }

    /// <summary>The labels' texts inside an element, up to nested lists.</summary>
    static string Summary(Element e)
    {
        var texts = new List<string>();
        void Collect(Element x)
        {
            if (x is VisualElement { IsVisible: false }) return;
            if (x is Label l && LabelText(l) is { Length: > 0 } t) texts.Add(t);
            else if (x is TextCell tc) texts.AddRange(new[] { tc.Text, tc.Detail }.Where(s => !string.IsNullOrEmpty(s)));
            else if (x is ViewCell vc) Collect(vc.View);
            else if (x is ItemsView) return;
            else if (x is IVisualTreeElement tree) foreach (var c in tree.GetVisualChildren().OfType<Element>()) Collect(c);
        }
        Collect(e);
        return string.Join(" | ", texts);
    }

    static string LabelText(Label l) =>
        Glyphs(l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => s.Text)) : l.Text);

    /// <summary>Icon-font glyphs (private-use characters) as their code, e.g. [f2f6].</summary>
    static string Glyphs(string s) =>
        s == null ? null : string.Concat(s.Select(c => c >= '\ue000' && c <= '\uf8ff' ? $"[{(int)c:x4}]" : c.ToString()));

    static string Image(ImageSource source) => source switch
    {
        FontImageSource f => "icon " + Glyphs(f.Glyph),
        FileImageSource f => "image " + f.File,
        UriImageSource u => "image " + u.Uri,
        null => "(no image)",
        _ => "image",
    };

    static string Off(VisualElement e) => e.IsEnabled ? "" : " (disabled)";

    string Describe(Element e) => e switch
    {
        Label l => LabelText(l) is { Length: > 0 } t ? "label: " + t : null,
        Entry x => $"entry ({x.Placeholder}): {(x.IsPassword ? new string('*', x.Text?.Length ?? 0) : x.Text)}{Off(x)}",
        Editor x => $"editor ({x.Placeholder}): {x.Text}{Off(x)}",
        SearchBar x => $"search ({x.Placeholder}): {x.Text}",
        Button b => $"button: {Glyphs(b.Text)}{(b.ImageSource != null ? " " + Image(b.ImageSource) : "")}{Off(b)}",
        ImageButton b => $"imagebutton: {Image(b.Source)}{Off(b)}",
        Switch s => $"switch: {(s.IsToggled ? "on" : "off")}{Off(s)}",
        CheckBox c => $"checkbox: {(c.IsChecked ? "[x]" : "[ ]")}{Off(c)}",
        RadioButton r => $"radio: {(r.IsChecked ? "(o)" : "( )")} {(r.Content is View ? Summary((Element)r.Content) : r.Content)}{Off(r)}",
        Picker p => $"picker ({p.Title}): {(p.SelectedIndex >= 0 ? p.SelectedItem is { } si ? p.ItemDisplayBinding == null ? si.ToString() : PickerText(p, si) : "" : "")}{Off(p)}",
        DatePicker d => $"date: {d.Date:yyyy-MM-dd}{Off(d)}",
        TimePicker t => $"time: {t.Time:hh\\:mm}{Off(t)}",
        ActivityIndicator a => a.IsRunning ? "busy..." : null,
        WebView w => "web: " + (w.Source as UrlWebViewSource)?.Url,
        DrawingView d => $"signature pad: {d.Lines?.Count ?? 0} strokes (tap draws one)",
        Microcharts.Maui.ChartView c => "chart: " + string.Join(", ", c.Chart?.Entries.Select(x => $"{x.Label}={x.Value}") ?? []),
        Camera.MAUI.CameraView => "camera (show it a code with: scan TEXT)",
        Microsoft.Maui.Controls.Shapes.Shape x => $"{x.GetType().Name.ToLowerInvariant()}: {x.BackgroundColor?.ToArgbHex()}",
        _ => null,
    };

    static string PickerText(Picker p, object item)
    {
        var probe = new Label { BindingContext = item };
        probe.SetBinding(Label.TextProperty, p.ItemDisplayBinding);
        return probe.Text;
    }

    IList<string> Choices(Picker p) => p.ItemsSource?.Cast<object>().Select(i => p.ItemDisplayBinding == null ? i?.ToString() : PickerText(p, i)).ToList() ?? p.Items;

    void TapElement(Element e)
    {
        var entry = Entry(e);
        // A disabled element puts a note on the screen, where a device ignores the touch without
        // any sign.
        if (e is VisualElement { IsEnabled: false }) { Note("(disabled: nothing happens)"); return; }
        switch (e)
        {
            case Button b: b.SendClicked(); return;
            case ImageButton b: b.SendClicked(); return;
            case RadioButton r: r.IsChecked = true; return;
            case Switch or CheckBox: ToggleElement(e); return;
            // A tap adds one fixed zigzag stroke of nine points, each new stroke drawn 10 lower
            // than the last, where the real pad records the path of the finger.
            case DrawingView d:
                int n = d.Lines.Count;
                var line = new CommunityToolkit.Maui.Core.Views.DrawingLine { LineColor = d.LineColor, LineWidth = d.LineWidth };
                foreach (int x in Enumerable.Range(0, 9)) line.Points.Add(new PointF(20 + x * 30, x % 2 == 0 ? 40 + n * 10 : 120 + n * 10));
                d.Lines.Add(line);
                return;
            // The picker's list becomes a dialog answered with the answer command, where a device
            // shows its own list dialog. The choice is matched back by its displayed text, so when
            // two items show the same text, the first is always selected.
            case Picker p: Ask("picker", p.Title, Choices(p), t => p.SelectedIndex = Choices(p).IndexOf(t)); return;
            case Mopups.Pages.PopupPage popup when entry.Text.StartsWith("background"): popup.SendBackgroundClick(); return;
        }
        if (entry.Owner is ListView lv) { lv.NotifyRowTapped(entry.Index, entry.Cell); return; }
        if (entry.Owner is SelectableItemsView sv)
        {
            if (sv.SelectionMode == SelectionMode.Single) sv.SelectedItem = entry.Item;
            else if (sv.SelectionMode == SelectionMode.Multiple)
            {
                if (!sv.SelectedItems.Remove(entry.Item)) sv.SelectedItems.Add(entry.Item);
            }
            else if (!TapGesture(e)) Note("(nothing happens)");
            return;
        }
        if (!TapGesture(e)) Note("(nothing happens)");
    }

    /// <summary>A tap reaches the nearest element with a tap gesture (the element or one that holds it).</summary>
    static bool TapGesture(Element e)
    {
        // Only recognizers that need a single tap fire here. One with NumberOfTapsRequired of 2 or
        // more never fires, unlike on a device, where a double tap triggers it.
        for (var x = e; x != null && x is not Page; x = x.Parent)
            if (x is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Where(g => g.NumberOfTapsRequired <= 1).ToList() is { Count: > 0 } taps)
            {
                var send = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic);
                foreach (var tap in taps) send.Invoke(tap, [v, null]);
                return true;
            }
        return false;
    }

    void Ask(string kind, string title, IList<string> choices, Action<string> chosen)
    {
        Dialog dialog = null;
        dialog = new Dialog
        {
            Kind = kind, Title = title, Choices = choices.ToList(),
            Answer = t =>
            {
                var c = PhoneServices.Pick(choices.ToList(), t);
                if (c == null) return false;
                lock (dialogs) dialogs.Remove(dialog);
                chosen(c);
                return true;
            },
        };
        lock (dialogs) dialogs.Add(dialog);
    }

    void TypeInto(Element e, string text)
    {
        if (e is VisualElement { IsEnabled: false }) { Note("(disabled: nothing happens)"); return; }
        switch (e)
        {
            case InputView i: i.Text = text; return;
            // Dates and times arrive as typed text parsed with the current culture, where a device
            // sets them through its calendar and clock dialogs.
            case DatePicker d: d.Date = DateTime.Parse(text); return;
            case TimePicker t: t.Time = TimeSpan.Parse(text); return;
            case Picker p: p.SelectedIndex = Choices(p).IndexOf(text); return;
            default: throw new InvalidOperationException($"Element {shown.FindIndex(s => s.Element == e) + 1} takes no text.");
        }
    }

    void ToggleElement(Element e)
    {
        switch (e)
        {
            case Switch s: s.IsToggled = !s.IsToggled; return;
            case CheckBox c: c.IsChecked = !c.IsChecked; return;
            case RadioButton r: r.IsChecked = !r.IsChecked; return;
            default: throw new InvalidOperationException("That element does not toggle.");
        }
    }
}
