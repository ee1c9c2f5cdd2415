// Stand-in for MAUI: TimePickerHandler. A click on its platform view opens a headless time dialog whose answer sets the time.
using AndroidX.AppCompat.Widget;
using Microsoft.Maui.Controls;

namespace Microsoft.Maui.Handlers;

public interface ITimePickerHandler : IViewHandler
{
    new ITimePicker VirtualView { get; }

    new AppCompatEditText PlatformView { get; }
}

public class TimePickerHandler : ViewHandler<ITimePicker, AppCompatEditText>, ITimePickerHandler
{
    /// <summary>
    /// Maps no properties in this stub; MAUI's mapper maps Time, Format and more.
    /// </summary>
    public static IPropertyMapper<ITimePicker, ITimePickerHandler> Mapper = new PropertyMapper<ITimePicker, ITimePickerHandler>();

    public TimePickerHandler()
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
        if (picker == null || HeadlessScreen.Dialogs.Any(d => d.Kind == "Time"))
        {
            return;
        }
        HeadlessScreen.Show(HeadlessDialog.Time(null, picker.Time, time => picker.Time = time));
    }
}
