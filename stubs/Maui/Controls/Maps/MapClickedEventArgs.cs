// Stand-in for MAUI: where on the map a tap landed.
using Microsoft.Maui.Devices.Sensors;

namespace Microsoft.Maui.Controls.Maps;

public class MapClickedEventArgs : EventArgs
{
    public MapClickedEventArgs(Location location)
    {
        Location = location;
    }

    public Location Location { get; }
}
