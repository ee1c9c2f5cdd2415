// Stand-in for MAUI Essentials: the battery's state, with the event args telling of a change.
namespace Microsoft.Maui.Devices;

public class BatteryInfoChangedEventArgs : EventArgs
{
    public BatteryInfoChangedEventArgs(double level, BatteryState state, BatteryPowerSource source)
    {
        ChargeLevel = level;
        State = state;
        PowerSource = source;
    }

    public double ChargeLevel { get; }

    public BatteryState State { get; }

    public BatteryPowerSource PowerSource { get; }

    public override string ToString() => $"ChargeLevel: {ChargeLevel}, State: {State}, PowerSource: {PowerSource}";
}

public enum BatteryState
{
    Unknown,
    Charging,
    Discharging,
    Full,
    NotCharging,
    NotPresent,
}

public enum BatteryPowerSource
{
    Unknown,
    Battery,
    AC,
    Usb,
    Wireless,
}
