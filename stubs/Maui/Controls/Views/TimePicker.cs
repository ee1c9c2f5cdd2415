// Stand-in for MAUI: TimePicker, a time of day chosen in a picker dialog (opened through its handler's platform view).

namespace Microsoft.Maui.Controls;

public class TimePicker : View, ITimePicker
{
    public static readonly BindableProperty TimeProperty = BindableProperty.Create(nameof(Time), typeof(TimeSpan), typeof(TimePicker), TimeSpan.Zero, BindingMode.TwoWay,
        validateValue: (b, v) => (TimeSpan)v >= TimeSpan.Zero && (TimeSpan)v < TimeSpan.FromDays(1));

    public static readonly BindableProperty FormatProperty = BindableProperty.Create(nameof(Format), typeof(string), typeof(TimePicker), "t");

    public TimeSpan Time
    {
        get => (TimeSpan)GetValue(TimeProperty);
        set => SetValue(TimeProperty, value);
    }

    public string Format
    {
        get => (string)GetValue(FormatProperty);
        set => SetValue(FormatProperty, value);
    }

    TimeSpan ITimePicker.Time
    {
        get => Time;
        set => Time = value;
    }
}
