// Stand-in for MAUI: DatePicker, a date chosen in a picker dialog (opened through its handler's platform view).

namespace Microsoft.Maui.Controls;

public class DatePicker : View, IDatePicker
{
    public static readonly BindableProperty DateProperty = BindableProperty.Create(nameof(Date), typeof(DateTime), typeof(DatePicker), default(DateTime), BindingMode.TwoWay,
        propertyChanged: (b, o, n) => ((DatePicker)b).DateSelected?.Invoke(b, new DateChangedEventArgs((DateTime)o, (DateTime)n)),
        coerceValue: (b, v) => ((DatePicker)b).CoerceDate((DateTime)v),
        defaultValueCreator: b => DateTime.Today);

    /// <summary>
    /// This stub never checks that MinimumDate stays at or below MaximumDate, unlike MAUI, whose
    /// validateValue rejects a minimum above the maximum.
    /// </summary>
    public static readonly BindableProperty MinimumDateProperty = BindableProperty.Create(nameof(MinimumDate), typeof(DateTime), typeof(DatePicker), new DateTime(1900, 1, 1),
        propertyChanged: (b, o, n) => ((DatePicker)b).RecoerceDate());

    public static readonly BindableProperty MaximumDateProperty = BindableProperty.Create(nameof(MaximumDate), typeof(DateTime), typeof(DatePicker), new DateTime(2100, 12, 31),
        propertyChanged: (b, o, n) => ((DatePicker)b).RecoerceDate());

    public static readonly BindableProperty FormatProperty = BindableProperty.Create(nameof(Format), typeof(string), typeof(DatePicker), "d");

    public event EventHandler<DateChangedEventArgs> DateSelected;

    public DateTime Date
    {
        get => (DateTime)GetValue(DateProperty);
        set => SetValue(DateProperty, value);
    }

    public DateTime MinimumDate
    {
        get => (DateTime)GetValue(MinimumDateProperty);
        set => SetValue(MinimumDateProperty, value);
    }

    public DateTime MaximumDate
    {
        get => (DateTime)GetValue(MaximumDateProperty);
        set => SetValue(MaximumDateProperty, value);
    }

    public string Format
    {
        get => (string)GetValue(FormatProperty);
        set => SetValue(FormatProperty, value);
    }

    DateTime IDatePicker.Date
    {
        get => Date;
        set => Date = value;
    }

    private DateTime CoerceDate(DateTime value)
    {
        var date = value.Date;
        if (date < MinimumDate.Date)
        {
            return MinimumDate.Date;
        }
        return date > MaximumDate.Date ? MaximumDate.Date : date;
    }

    private void RecoerceDate()
    {
        var coerced = CoerceDate(Date);
        if (coerced != Date)
        {
            Date = coerced;
        }
    }
}

public class DateChangedEventArgs : EventArgs
{
    public DateChangedEventArgs(DateTime oldDate, DateTime newDate)
    {
        OldDate = oldDate;
        NewDate = newDate;
    }

    public DateTime OldDate { get; }

    public DateTime NewDate { get; }
}
