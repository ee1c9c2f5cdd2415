// Stand-in for the Android host: the device the app runs on. It gives the app its storage, starts it through the
// project's MainApplication, runs its main thread and turns the user's commands into taps, typing and answers.
using System.Globalization;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Devices.Sensors;
using MitaNex.Mobile;
using MitaNex.Mobile.Helpers;
using Mopups.Services;
using Syncfusion.Maui.ImageEditor;
using Syncfusion.Maui.ListView;

namespace MitaNex.Host;

public sealed class DeviceHost
{
    private static readonly string[] _commandsWhileDialogWaits = { "answer", "show", "wait", "back", "quit" };
    private int _reportedExceptions;
    private int _reportedEmails;
    private int _reportedShares;
    private int _reportedLinks;

    private DeviceHost()
    {
    }

    public bool HasQuit => Application.Current?.IsQuitRequested ?? true;

    /// <summary>
    /// Starts the app as Android would. The app's storage lives under MITANEX_HOME (else ~/.mitanex) and the API it
    /// uses is pointed at <paramref name="apiUrl"/> (the setting MITANEX_API_URL), never at the addresses the app names.
    /// </summary>
    public static DeviceHost Start(string apiUrl)
    {
        var home = Environment.GetEnvironmentVariable("MITANEX_HOME");
        if (string.IsNullOrEmpty(home))
        {
            home = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".mitanex");
            Environment.SetEnvironmentVariable("MITANEX_HOME", home);
        }
        // Android gives the app its own folder as ApplicationData: here it is under the device's storage too
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(home, "files"));
        Directory.CreateDirectory(Path.Combine(home, "files"));

        if (!string.IsNullOrEmpty(apiUrl))
        {
            foreach (var api in ApplicationVariable.AvailableAPIs.Keys.ToList())
            {
                ApplicationVariable.AvailableAPIs[api] = apiUrl.TrimEnd('/');
            }
        }

        // a new device: nothing left on the screen or in the main thread from an earlier run in this process
        HeadlessMainThread.Reset();
        HeadlessScreen.Reset();
        HeadlessDevice.Reset();
        foreach (var popup in MopupService.Instance.PopupStack)
        {
            MopupService.Instance.RemovePageAsync(popup);
        }

        HeadlessMainThread.Attach();
        // Android builds the application object around its Java peer before it calls OnCreate;
        // here there is no Java side, so a zero handle is passed and ownership is not transferred.
        new MainApplication(IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer).OnCreate();

        var device = new DeviceHost();
        HeadlessMainThread.RunUntilIdle();
        return device;
    }

    /// <summary>Runs one command and returns the screen after it (or what went wrong).</summary>
    public string Execute(string commandLine)
    {
        string error = null;
        try
        {
            Run(commandLine.Trim());
        }
        catch (HostCommandException ex)
        {
            error = ex.Message;
        }
        catch (Exception ex)
        {
            error = $"{ex.GetType().Name}: {ex.Message}";
        }
        HeadlessMainThread.RunUntilIdle();
        return (error == null ? string.Empty : $"! {error}\n") + Render();
    }

    public string Render()
    {
        var text = ScreenPrinter.Print(Application.Current);
        var exceptions = HeadlessMainThread.UnhandledExceptions.Skip(_reportedExceptions).ToList();
        _reportedExceptions += exceptions.Count;
        foreach (var exception in exceptions)
        {
            text += $"crash: {exception.GetType().Name}: {exception.Message}\n";
        }
        // what the app handed to other apps, shown once as the other app opens
        foreach (var email in HeadlessDevice.SentEmails.Skip(_reportedEmails))
        {
            var parts = new[]
            {
                email.To.Count > 0 ? $"to {string.Join(", ", email.To)}" : null,
                $"subject \"{email.Subject}\"",
                email.Body?.Split('\n').FirstOrDefault(l => !string.IsNullOrWhiteSpace(l)) is { } body ? $"body \"{body.Trim()}\"" : null,
                email.Attachments.Count > 0 ? $"attachments {string.Join(", ", email.Attachments.Select(a => Path.GetFileName(a.FullPath)))}" : null,
            };
            text += $"email: {string.Join(", ", parts.Where(p => p != null))}\n";
            _reportedEmails++;
        }
        foreach (var share in HeadlessDevice.SharedItems.Skip(_reportedShares))
        {
            text += $"share: \"{share.Title}\" {(share is Microsoft.Maui.ApplicationModel.DataTransfer.ShareFileRequest { File: { } file } ? Path.GetFileName(file.FullPath) : string.Empty)}\n";
            _reportedShares++;
        }
        foreach (var link in HeadlessDevice.OpenedUris.Skip(_reportedLinks))
        {
            text += $"link: {link}\n";
            _reportedLinks++;
        }
        return text;
    }

    private void Run(string commandLine)
    {
        var parts = commandLine.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        var command = parts[0].ToLowerInvariant();
        var rest = parts.Length > 1 ? parts[1].Trim() : string.Empty;
        // a dialog on a phone takes every touch until it is answered or dismissed
        var dialog = HeadlessScreen.Dialogs.FirstOrDefault();
        if (dialog != null && !_commandsWhileDialogWaits.Contains(command))
        {
            throw new HostCommandException($"the {dialog.Kind.ToLowerInvariant()} \"{dialog.Title?.Trim()}\" is waiting: answer it or go back");
        }

        switch (command)
        {
            case "show":
                break;
            case "tap":
                var (mapName, position) = SplitFirst(rest);
                if (position.Contains(',') && Matches(mapName).FirstOrDefault() is Microsoft.Maui.Controls.Maps.Map map)
                {
                    TapMap(map, position);
                    break;
                }
                Tap(Find(rest));
                break;
            case "longpress":
                LongPress(Find(rest));
                break;
            case "type":
                var (field, value) = FindWithText(rest);
                Type(field, value);
                break;
            case "complete":
                Complete(Find(rest));
                break;
            case "item":
                var (list, index) = SplitFirst(rest);
                SelectItem(Find(list), ParseIndex(index));
                break;
            case "toolbar":
                Toolbar(rest);
                break;
            case "swipe":
                var (swipeList, swipeRest) = SplitFirst(rest);
                var (row, text) = SplitFirst(swipeRest);
                Swipe(Find(swipeList), ParseIndex(row), text);
                break;
            case "answer":
                Answer(rest);
                break;
            case "back":
                Back(dialog);
                break;
            case "refresh":
                Refresh(Find(rest));
                break;
            case "drag":
                var (dragList, dragRest) = SplitFirst(rest);
                var (from, to) = SplitFirst(dragRest);
                Drag(Find(dragList), ParseIndex(from), ParseIndex(to));
                break;
            case "sleep":
                Application.Current.SendSleep();
                break;
            case "resume":
                Application.Current.SendResume();
                break;
            case "pick":
                HeadlessDevice.QueuePickedFile(Path.GetFullPath(rest));
                break;
            case "location":
                var (latitude, longitude) = SplitFirst(rest);
                HeadlessDevice.CurrentLocation = new Location(ParseNumber(latitude), ParseNumber(longitude));
                break;
            case "draw":
                var (surface, points) = SplitFirst(rest);
                Draw(Find(surface), points);
                break;
            case "wait":
                HeadlessMainThread.RunFor((int)ParseNumber(rest));
                break;
            case "quit":
                Application.Current.Quit();
                break;
            default:
                throw new HostCommandException($"unknown command '{command}' (show, tap, longpress, type, complete, item, toolbar, swipe, drag, refresh, answer, back, pick, location, draw, sleep, resume, wait, quit)");
        }
    }

    /// <summary>The element with that x:Name, text, automation id or image file; "NAME N" takes the Nth of equal matches (from 0).</summary>
    private static Element Find(string nameOrText)
    {
        if (string.IsNullOrEmpty(nameOrText))
        {
            throw new HostCommandException("which element? give its name or its text");
        }
        var matches = Matches(nameOrText);
        if (matches.Count > 0)
        {
            return matches[0];
        }
        var (name, number) = (nameOrText[..Math.Max(nameOrText.LastIndexOf(' '), 0)], nameOrText[(nameOrText.LastIndexOf(' ') + 1)..]);
        if (name.Length > 0 && int.TryParse(number, out var index))
        {
            matches = Matches(name);
            return index >= 0 && index < matches.Count ? matches[index]
                : throw new HostCommandException($"'{name}' shows {matches.Count} time{(matches.Count == 1 ? string.Empty : "s")} on the screen, not {index + 1}");
        }
        throw new HostCommandException($"nothing named or showing '{nameOrText}' on the screen");
    }

    /// <summary>"NAME TEXT" where NAME may hold spaces (a form field's name): the longest NAME on the screen wins.</summary>
    private static (Element element, string text) FindWithText(string nameAndText)
    {
        var words = nameAndText.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        for (var count = words.Length - 1; count > 1; count--)
        {
            var matches = Matches(string.Join(' ', words.Take(count)));
            if (matches.Count > 0)
            {
                return (matches[0], string.Join(' ', words.Skip(count)));
            }
        }
        var (name, text) = SplitFirst(nameAndText);
        return (Find(name), text);
    }

    private static List<Element> Matches(string nameOrText)
    {
        var elements = ScreenPrinter.VisibleElements(Application.Current).ToList();
        Func<Element, bool>[] tests =
        {
            e => e.StyleId == nameOrText,
            e => string.Equals(ScreenPrinter.TextOf(e), nameOrText, StringComparison.OrdinalIgnoreCase),
            e => e.AutomationId == nameOrText,
            e => string.Equals(ScreenPrinter.ImageFileOf(e), nameOrText, StringComparison.OrdinalIgnoreCase),
        };
        return tests.Select(test => elements.Where(test).ToList()).FirstOrDefault(found => found.Count > 0) ?? new List<Element>();
    }

    private static void Tap(Element element)
    {
        switch (element)
        {
            case Button button:
                // Only Clicked and the button's command are raised here, where a real touch on the
                // device also raises Pressed and Released before Clicked.
                button.SendClicked();
                return;
            case ImageButton imageButton:
                imageButton.SendClicked();
                return;
            case CheckBox checkBox:
                checkBox.IsChecked = !checkBox.IsChecked;
                return;
            case Switch toggle:
                toggle.IsToggled = !toggle.IsToggled;
                return;
        }

        for (var current = element; current != null && current is not Page; current = current.Parent)
        {
            if (current is View view && TakesTaps(view))
            {
                foreach (var recognizer in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                {
                    // Every tap recognizer on the view fires, whatever its NumberOfTapsRequired,
                    // where on the device one touch fires only those that ask for a single tap.
                    recognizer.SendTapped(view);
                }
                return;
            }
            if (current.Parent is ListView or CollectionView or SfListView)
            {
                SelectItem(current.Parent, RowIndex(current.Parent, current));
                return;
            }
        }
        // a form field (found by its name) is tapped where it takes taps: on its value
        if (ScreenPrinter.VisibleDescendants(element).OfType<View>().FirstOrDefault(TakesTaps) is { } inner)
        {
            Tap(inner);
            return;
        }
        throw new HostCommandException($"'{ScreenPrinter.Describe(element)}' does not respond to a tap");
    }

    private static bool TakesTaps(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

    private static void LongPress(Element element)
    {
        for (var current = element; current != null && current is not Page; current = current.Parent)
        {
            if (current is VisualElement view && view.SendLongPress())
            {
                return;
            }
        }
        throw new HostCommandException($"'{ScreenPrinter.Describe(element)}' does not respond to a long press");
    }

    private static void Refresh(Element element)
    {
        var pulled = element is CollectionView ? element.Parent as RefreshView ?? element : element;
        switch (pulled)
        {
            case ListView { IsPullToRefreshEnabled: true, IsEnabled: true } listView:
                listView.BeginRefresh();
                break;
            case RefreshView { IsEnabled: true } refreshView:
                refreshView.IsRefreshing = false;
                refreshView.IsRefreshing = true;
                break;
            default:
                throw new HostCommandException($"'{ScreenPrinter.Describe(element)}' cannot be pulled to refresh");
        }
    }

    private static void Drag(Element element, int from, int to)
    {
        if (element is not SfListView list)
        {
            throw new HostCommandException($"'{ScreenPrinter.Describe(element)}' has no items to drag");
        }
        if (!list.SimulateDrag(ItemIndex(list, from), ItemIndex(list, to)))
        {
            throw new HostCommandException($"item {from} cannot be moved to {to}");
        }
    }

    private static void Type(Element element, string text)
    {
        // a form field's name stands for the box the user types into, which shows once the field is tapped
        if (element is not (InputView or Picker) && !ScreenPrinter.VisibleDescendants(element).Any(e => e is InputView or Picker))
        {
            Tap(element);
            HeadlessMainThread.RunUntilIdle();
        }
        element = element is InputView or Picker ? element : ScreenPrinter.VisibleDescendants(element).FirstOrDefault(e => e is InputView or Picker) ?? element;
        switch (element)
        {
            case InputView input:
                input.Focus();
                // The whole text arrives in one assignment, so TextChanged fires once with the old
                // and new text, where a keyboard on the device changes the text one key at a time
                // and raises TextChanged for each change.
                input.Text = text;
                input.Unfocus();
                break;
            case Picker picker:
                var index = picker.Items.IndexOf(picker.Items.FirstOrDefault(i => string.Equals(i, text, StringComparison.OrdinalIgnoreCase)));
                // The item is chosen at once, where on the device the picker first opens a dialog
                // listing its items and the user picks from that.
                picker.SelectedIndex = index >= 0 ? index : throw new HostCommandException($"'{text}' is not one of {string.Join(", ", picker.Items)}");
                break;
            default:
                throw new HostCommandException($"'{ScreenPrinter.Describe(element)}' does not take typing");
        }
    }

    private static void Complete(Element element)
    {
        switch (element)
        {
            case Entry entry:
                entry.SendCompleted();
                break;
            case Editor editor:
                editor.SendCompleted();
                break;
            case SearchBar searchBar:
                searchBar.OnSearchButtonPressed();
                break;
            default:
                throw new HostCommandException($"'{ScreenPrinter.Describe(element)}' cannot be completed");
        }
    }

    private static void SelectItem(Element list, int index)
    {
        index = ItemIndex(list, index);
        switch (list)
        {
            case ListView listView:
                listView.NotifyRowTapped(index);
                break;
            case CollectionView collectionView:
                // the finger lands on the row's content: a row that takes taps gets them, else the row is selected
                var row = ScreenPrinter.AllRows(list).ElementAt(index);
                if (ScreenPrinter.Descendants(row).Prepend(row).OfType<View>().FirstOrDefault(TakesTaps) is { } tappable)
                {
                    Tap(tappable);
                    break;
                }
                collectionView.SelectedItem = collectionView.ItemsSource.Cast<object>().ElementAt(index);
                break;
            case SfListView sfListView:
                sfListView.SimulateTap(index);
                break;
            case Picker picker:
                picker.SelectedIndex = index;
                break;
            default:
                throw new HostCommandException($"'{ScreenPrinter.Describe(list)}' is not a list");
        }
    }

    /// <summary>The item behind the Nth row the user sees (hidden rows take no place on the screen).</summary>
    private static int ItemIndex(Element list, int row)
    {
        var rows = ScreenPrinter.Rows(list);
        if (row < 0 || row >= rows.Count)
        {
            throw new HostCommandException($"'{ScreenPrinter.Describe(list)}' has no item {row} ({rows.Count} items)");
        }
        return list is Picker ? row : ScreenPrinter.AllRows(list).ToList().IndexOf(rows[row]);
    }

    private static int RowIndex(Element list, Element row)
    {
        // a list view's row is shown by its cell's view
        row = row is ViewCell { View: { } view } ? view : row;
        var rows = ScreenPrinter.Rows(list);
        for (var i = 0; i < rows.Count; i++)
        {
            if (ReferenceEquals(rows[i], row) || ScreenPrinter.Descendants(rows[i]).Contains(row))
            {
                return i;
            }
        }
        throw new HostCommandException("that row is not in its list");
    }

    private static void Swipe(Element list, int index, string text)
    {
        var rows = ScreenPrinter.Rows(list);
        if (index < 0 || index >= rows.Count)
        {
            throw new HostCommandException($"'{ScreenPrinter.Describe(list)}' has no item {index}");
        }
        var swipeView = ScreenPrinter.Descendants(rows[index]).Prepend(rows[index]).OfType<SwipeView>().FirstOrDefault()
            ?? throw new HostCommandException($"item {index} cannot be swiped");
        var items = new[] { swipeView.LeftItems, swipeView.RightItems, swipeView.TopItems, swipeView.BottomItems }
            .Where(i => i != null).SelectMany(i => i)
            .Where(i => i is not SwipeItem { IsVisible: false } and not VisualElement { IsVisible: false });
        foreach (var item in items)
        {
            switch (item)
            {
                case SwipeItem swipeItem when string.Equals(swipeItem.Text, text, StringComparison.OrdinalIgnoreCase):
                    swipeItem.OnInvoked();
                    return;
                case SwipeItemView itemView when ScreenPrinter.Descendants(itemView).FirstOrDefault(e => string.Equals(ScreenPrinter.TextOf(e), text, StringComparison.OrdinalIgnoreCase)) is { } shown:
                    // the finger lands on what the action shows: its tap gestures fire, then the item view's Invoked
                    for (var current = shown; current != null && !ReferenceEquals(current, itemView.Parent); current = current.Parent)
                    {
                        foreach (var recognizer in (current as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList() ?? new())
                        {
                            recognizer.SendTapped((View)current);
                        }
                    }
                    itemView.OnInvoked();
                    return;
            }
        }
        throw new HostCommandException($"item {index} has no swipe action '{text}'");
    }

    private static void Toolbar(string text)
    {
        var item = ScreenPrinter.VisibleContentPages(Application.Current).SelectMany(p => p.ToolbarItems)
            .FirstOrDefault(t => string.Equals(t.Text, text, StringComparison.OrdinalIgnoreCase))
            ?? throw new HostCommandException($"no toolbar item '{text}'");
        item.SendClicked();
    }

    private static void Answer(string text)
    {
        var dialog = HeadlessScreen.Dialogs.FirstOrDefault() ?? throw new HostCommandException("no alert is waiting for an answer");
        if (!dialog.Answer(text))
        {
            throw new HostCommandException($"'{text}' does not answer {dialog}");
        }
    }

    private static void Back(HeadlessDialog dialog)
    {
        if (dialog != null)
        {
            dialog.Dismiss();
            return;
        }
        if (ScreenPrinter.VisibleElements(Application.Current).OfType<Syncfusion.Maui.Popup.SfPopup>().FirstOrDefault(p => p.IsOpen) is { } menu)
        {
            menu.IsOpen = false;
            return;
        }
        var popup = MopupService.Instance.PopupStack.LastOrDefault();
        if (popup != null)
        {
            popup.SendBackButtonPressed();
            return;
        }
        Application.Current.VisiblePages.FirstOrDefault()?.SendBackButtonPressed();
    }

    private static void Draw(Element element, string points)
    {
        if (element is not SfImageEditor editor)
        {
            throw new HostCommandException($"'{ScreenPrinter.Describe(element)}' is not a drawing surface");
        }
        if (!editor.IsPenSelected && editor.ShowToolbar)
        {
            editor.SelectToolbarItem("Pen");
        }
        editor.AddPenStroke(points.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(p =>
        {
            var xy = p.Split(',');
            return new Point(ParseNumber(xy[0]), ParseNumber(xy[1]));
        }).ToList());
    }

    /// <summary>A finger on the map at "LAT,LON", which a map takes only while it is enabled.</summary>
    private static void TapMap(Microsoft.Maui.Controls.Maps.Map map, string position)
    {
        if (!map.IsEnabled)
        {
            throw new HostCommandException($"'{ScreenPrinter.Describe(map)}' does not respond to a tap");
        }
        var latLon = position.Split(',');
        map.SendMapClicked(new Location(ParseNumber(latLon[0]), ParseNumber(latLon[1])));
    }

    private static (string first, string rest) SplitFirst(string text)
    {
        var parts = text.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        return (parts.Length > 0 ? parts[0] : string.Empty, parts.Length > 1 ? parts[1].Trim() : string.Empty);
    }

    private static int ParseIndex(string text)
    {
        return int.TryParse(text, out var index) ? index : throw new HostCommandException($"'{text}' is not an item number");
    }

    private static double ParseNumber(string text)
    {
        return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : throw new HostCommandException($"'{text}' is not a number");
    }
}

public sealed class HostCommandException : Exception
{
    public HostCommandException(string message) : base(message)
    {
    }
}
