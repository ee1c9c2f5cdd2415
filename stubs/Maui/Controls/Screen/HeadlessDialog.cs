// Stand-in for MAUI: an alert, action sheet or picker dialog on the headless screen, waiting for the user's answer.
using System.Globalization;
using Microsoft.Maui.ApplicationModel;

namespace Microsoft.Maui.Controls;

public sealed class HeadlessDialog
{
    private readonly Func<string, (bool Valid, object Result)> _interpret;
    private readonly Action<object> _complete;
    private readonly Action _dismiss;
    private bool _answered;

    internal HeadlessDialog(string kind, string title, string message, IReadOnlyList<string> buttons,
        Func<string, (bool Valid, object Result)> interpret, Action<object> complete, Action dismiss = null)
    {
        _dismiss = dismiss;
        Kind = kind;
        Title = title;
        Message = message;
        Buttons = buttons;
        _interpret = interpret;
        _complete = complete;
    }

    public string Kind { get; }

    public string Title { get; }

    public string Message { get; }

    public IReadOnlyList<string> Buttons { get; }

    public bool Answer(string text)
    {
        if (_answered)
        {
            return false;
        }
        var (valid, result) = _interpret(text);
        if (!valid)
        {
            return false;
        }
        Close(() => _complete(result));
        return true;
    }

    /// <summary>The Android back button on the dialog: it closes as its cancel button does (a picker keeps its value).</summary>
    public void Dismiss()
    {
        if (!_answered)
        {
            Close(_dismiss ?? (() => { }));
        }
    }

    private void Close(Action complete)
    {
        _answered = true;
        HeadlessScreen.Remove(this);
        if (!HeadlessMainThread.IsAttached || HeadlessMainThread.IsMainThread)
        {
            complete();
        }
        else
        {
            HeadlessMainThread.Post(complete);
        }
    }

    public override string ToString()
    {
        var buttons = Buttons.Count > 0 ? " [" + string.Join(" | ", Buttons) + "]" : "";
        return $"{Kind}: {Title} {Message}{buttons}".Trim();
    }

    internal static HeadlessDialog Choice(string kind, string title, string message, IReadOnlyList<string> buttons, string cancel, Action<string> complete)
    {
        return new HeadlessDialog(kind, title, message, buttons,
            text =>
            {
                // a long button is tapped by the start of its text, as long as no other button starts so
                var match = buttons.FirstOrDefault(b => string.Equals(b, text?.Trim(), StringComparison.OrdinalIgnoreCase));
                var started = buttons.Where(b => !string.IsNullOrEmpty(text) && b.StartsWith(text.Trim(), StringComparison.OrdinalIgnoreCase)).ToList();
                match ??= started.Count == 1 ? started[0] : null;
                return (match != null, match);
            },
            result => complete((string)result),
            () => complete(cancel));
    }

    internal static HeadlessDialog Date(string title, DateTime current, DateTime minimum, DateTime maximum, Action<DateTime> complete)
    {
        return new HeadlessDialog("Date", title, current.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), Array.Empty<string>(),
            text =>
            {
                var valid = DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)
                    && date.Date >= minimum.Date && date.Date <= maximum.Date;
                return (valid, date.Date);
            },
            result => complete((DateTime)result));
    }

    internal static HeadlessDialog Time(string title, TimeSpan current, Action<TimeSpan> complete)
    {
        return new HeadlessDialog("Time", title, current.ToString(@"hh\:mm", CultureInfo.InvariantCulture), Array.Empty<string>(),
            text =>
            {
                var valid = TimeSpan.TryParse(text, CultureInfo.InvariantCulture, out var time) && time >= TimeSpan.Zero && time < TimeSpan.FromDays(1);
                return (valid, time);
            },
            result => complete((TimeSpan)result));
    }
}
