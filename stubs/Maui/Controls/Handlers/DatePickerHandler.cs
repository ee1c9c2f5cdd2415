// Stand-in for MAUI: DatePickerHandler. A click on its platform view opens a headless date dialog whose answer sets the date.
using AndroidX.AppCompat.Widget;
using Microsoft.Maui.Controls;

namespace Microsoft.Maui.Handlers;

public interface IDatePickerHandler : IViewHandler
{
    new IDatePicker VirtualView { get; }

    new AppCompatEditText PlatformView { get; }
}

public class DatePickerHandler : ViewHandler<IDatePicker, AppCompatEditText>, IDatePickerHandler
{
    /// <summary>
    /// Maps no properties in this stub; MAUI's mapper maps Date, MinimumDate, MaximumDate, Format
    /// and more.
    /// </summary>
    public static IPropertyMapper<IDatePicker, IDatePickerHandler> Mapper = new PropertyMapper<IDatePicker, IDatePickerHandler>();

    public DatePickerHandler()
        : base(Mapper)
    {
    }

    protected override AppCompatEditText CreatePlatformView() => new(Android.App.Application.Context);

    protected override void ConnectHandler(AppCompatEditText platformView)
    {
        platformView.Click += OnClick;
    }

    protected override void DisconnectHandler(AppCompatEditText platformView)
    {
        platformView.Click -= OnClick;
    }

    private void OnClick(object sender, EventArgs e)
    {
        var picker = VirtualView;
        if (picker == null || HeadlessScreen.Dialogs.Any(d => d.Kind == "Date"))
        {
            return;
        }
        HeadlessScreen.Show(HeadlessDialog.Date(null, picker.Date, picker.MinimumDate, picker.MaximumDate, date => picker.Date = date));
    }
}
