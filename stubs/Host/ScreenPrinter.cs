// Stand-in for the Android host's display: nothing is drawn, so the screen is listed as text — each visible page,
// its named elements with their text or value, list items, toolbar items, popups, alerts waiting for an answer, toasts.
using System.Text;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Maps;
using Mopups.Services;
using Syncfusion.Maui.ImageEditor;
using Syncfusion.Maui.ListView;
using Telerik.Maui.Controls;

namespace MitaNex.Host;

public static class ScreenPrinter
{
    /// <summary>The screen as text; toasts are listed once unless <paramref name="keepMessages"/>.</summary>
    public static string Print(Application application, bool keepMessages = false)
    {
        var screen = new StringBuilder();
        if (application == null)
        {
            return "(the app is not running)\n";
        }

        foreach (var page in VisibleContentPages(application))
        {
            PrintPage(screen, page, "page");
        }
        foreach (var popup in MopupService.Instance.PopupStack)
        {
            PrintPage(screen, popup, "popup");
        }
        foreach (var dialog in HeadlessScreen.Dialogs)
        {
            screen.AppendLine($"{dialog.Kind.ToLowerInvariant()}: {Quote(dialog.Title)} {dialog.Message} {string.Join(" ", dialog.Buttons.Select(b => $"[{b}]"))}".Replace("  ", " "));
        }
        foreach (var message in HeadlessScreen.Messages)
        {
            screen.AppendLine($"message: {message}");
        }
        // An Android toast fades after a few seconds; here it lasts until one printing of the
        // screen.
        if (!keepMessages)
        {
            HeadlessScreen.ClearMessages();
        }
        if (application.IsQuitRequested)
        {
            screen.AppendLine("(the app has quit)");
        }
        return screen.ToString();
    }

    /// <summary>The content pages the user sees, outermost first (a flyout's list beside its detail).</summary>
    public static IEnumerable<ContentPage> VisibleContentPages(Application application)
    {
        return application.VisiblePages.OfType<ContentPage>();
    }

    /// <summary>Every visible element of the visible pages and popups, in screen order.</summary>
    public static IEnumerable<Element> VisibleElements(Application application)
    {
        return VisibleContentPages(application).Cast<Page>().Concat(MopupService.Instance.PopupStack)
            .SelectMany(VisibleDescendants);
    }

    public static IEnumerable<Element> Descendants(Element element)
    {
        foreach (var child in ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>())
        {
            yield return child;
            foreach (var descendant in Descendants(child))
            {
                yield return descendant;
            }
        }
    }

    /// <summary>The rows of a list the user sees, in item order: a row whose view is hidden takes no place.</summary>
    public static IReadOnlyList<Element> Rows(Element list)
    {
        return list is Picker picker ? picker.Items.Select(i => (Element)new Label { Text = i }).ToList()
            : AllRows(list).Where(r => r is not VisualElement { IsVisible: false }).ToList();
    }

    /// <summary>The realized rows of a list, one an item, in item order.</summary>
    public static IEnumerable<Element> AllRows(Element list)
    {
        return list is ListView or CollectionView or SfListView or RadSlideView
            ? ((IVisualTreeElement)list).GetVisualChildren().OfType<Element>()
            : throw new HostCommandException($"'{Describe(list)}' is not a list");
    }

    /// <summary>The file an image or image button shows.</summary>
    public static string ImageFileOf(Element element)
    {
        return (element switch { Image image => image.Source, ImageButton button => button.Source, _ => null }) is FileImageSource file ? file.File : null;
    }

    public static string TextOf(Element element)
    {
        return element switch
        {
            Label label => label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text,
            Button button => button.Text,
            InputView input => input.Text,
            _ => null
        };
    }

    public static string Describe(Element element)
    {
        var name = string.IsNullOrEmpty(element.StyleId) ? string.Empty : $"[{element.StyleId}] ";
        var text = TextOf(element);
        return $"{name}{element.GetType().Name}{(string.IsNullOrEmpty(text) ? string.Empty : $" {Quote(text)}")}";
    }

    internal static IEnumerable<Element> VisibleDescendants(Element element)
    {
        foreach (var child in ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>())
        {
            // Only IsVisible hides an element here: one with Opacity 0, no size or off the screen
            // is still listed, though Android draws nothing for it.
            if (child is VisualElement { IsVisible: false })
            {
                continue;
            }
            yield return child;
            foreach (var descendant in VisibleDescendants(child))
            {
                yield return descendant;
            }
        }
    }

    private static void PrintPage(StringBuilder screen, Page page, string kind)
    {
        var container = page.Parent is NavigationPage ? " in NavigationPage" : string.Empty;
        screen.AppendLine($"== {kind} {page.GetType().Name}{container}{(string.IsNullOrEmpty(page.Title) ? string.Empty : $" {Quote(page.Title)}")}");
        if (page.ToolbarItems.Count > 0)
        {
            screen.AppendLine($"  toolbar: {string.Join(" | ", page.ToolbarItems.Select(t => t.Text))}");
        }
        if (page.IsBusy)
        {
            screen.AppendLine("  (busy)");
        }
        PrintChildren(screen, page, "  ");
    }

    private static void PrintChildren(StringBuilder screen, Element parent, string indent)
    {
        foreach (var child in ((IVisualTreeElement)parent).GetVisualChildren().OfType<Element>())
        {
            if (child is VisualElement { IsVisible: false })
            {
                continue;
            }
            if (child is ListView or CollectionView or SfListView or RadSlideView)
            {
                var rows = Rows(child);
                screen.AppendLine($"{indent}{Name(child)}list, {rows.Count} item{(rows.Count == 1 ? string.Empty : "s")}:");
                for (var i = 0; i < rows.Count; i++)
                {
                    var texts = VisibleDescendants(rows[i]).Prepend(rows[i]).Select(Leaf).Where(t => !string.IsNullOrEmpty(t));
                    screen.AppendLine($"{indent}  {i}: {string.Join(" | ", texts)}");
                }
                continue;
            }
            var leaf = Leaf(child);
            if (!string.IsNullOrEmpty(leaf))
            {
                screen.AppendLine(indent + leaf);
            }
            PrintChildren(screen, child, indent);
        }
    }

    private static string Leaf(Element element)
    {
        var name = Name(element);
        switch (element)
        {
            case Label label:
                var text = TextOf(label);
                return string.IsNullOrWhiteSpace(text) ? null : $"{name}{Quote(text)}";
            case Button button:
                return $"{name}button {Quote(button.Text)}{(button.IsEnabled ? string.Empty : " (disabled)")}";
            case ImageButton imageButton:
                return $"{name}image button {imageButton.Source}";
            case Entry entry:
                // Android shows a dot for each hidden character; stars stand in here, with the
                // same count.
                var shown = entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? new string('*', entry.Text.Length) : entry.Text;
                return $"{name}entry {Quote(shown)}{(string.IsNullOrEmpty(entry.Placeholder) ? string.Empty : $" (placeholder {Quote(entry.Placeholder)})")}";
            case SearchBar searchBar:
                return $"{name}search {Quote(searchBar.Text)}";
            case InputView input:
                return $"{name}text box {Quote(input.Text)}";
            case Picker picker:
                return $"{name}picker {Quote(picker.SelectedItem?.ToString())} of {string.Join(", ", picker.Items)}";
            case CheckBox checkBox:
                return $"{name}check box {(checkBox.IsChecked ? "[x]" : "[ ]")}";
            case Switch toggle:
                return $"{name}switch {(toggle.IsToggled ? "on" : "off")}";
            case ActivityIndicator { IsRunning: true }:
                return $"{name}(working...)";
            case ProgressBar progressBar when !string.IsNullOrEmpty(element.StyleId):
                return $"{name}progress {progressBar.Progress:P0}";
            case WebView webView:
                return $"{name}web view {webView.Source}";
            case RadPdfViewer pdfViewer:
                return $"{name}pdf viewer {pdfViewer.Source}";
            case SfImageEditor imageEditor:
                return $"{name}image editor, {imageEditor.PenStrokes.Count} pen strokes";
            case Map map:
                return $"{name}map, pins: {string.Join(", ", map.Pins.Select(p => $"{p.Label} {p.Location.Latitude:0.#####},{p.Location.Longitude:0.#####}"))}";
            case Image { Source: not null } image:
                return $"{name}image {image.Source}";
            case Syncfusion.Maui.Core.SfBadgeView badge:
                return $"{name}badge {Quote(badge.BadgeText)}";
            default:
                return null;
        }
    }

    private static string Name(Element element)
    {
        return string.IsNullOrEmpty(element.StyleId) ? string.Empty : $"[{element.StyleId}] ";
    }

    private static string Quote(string text)
    {
        return $"\"{text?.Replace("\n", " ")}\"";
    }
}
