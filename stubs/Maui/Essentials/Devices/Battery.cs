// Stand-in for MAUI Essentials: Battery. The headless device is full and on mains power until the host says otherwise.
namespace Microsoft.Maui.Devices;

public static class Battery
{
    public static double ChargeLevel { get; private set; } = 1.0;

    public static BatteryState State { get; private set; } = BatteryState.Full;

    public static BatteryPowerSource PowerSource { get; private set; } = BatteryPowerSource.AC;

    public static event EventHandler<BatteryInfoChangedEventArgs> BatteryInfoChanged;

    /// <summary>Changes the battery as the host describes it and tells the subscribers.</summary>
    public static void SimulateChange(double chargeLevel, BatteryState state, BatteryPowerSource powerSource)
    {
        ChargeLevel = Math.Clamp(chargeLevel, 0, 1);
        State = state;
        PowerSource = powerSource;
        var args = new BatteryInfoChangedEventArgs(ChargeLevel, State, PowerSource);
        HeadlessDevice.Raise(() => BatteryInfoChanged?.Invoke(null, args));
    }
}
