// Stand-in for MAUI: Map, a map with pins. Nothing is drawn: MoveToRegion sets VisibleRegion, SendMapClicked is a tap at a location.
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Maps;

namespace Microsoft.Maui.Controls.Maps;

public class Map : View
{
    public static readonly BindableProperty MapTypeProperty = BindableProperty.Create(nameof(MapType), typeof(MapType), typeof(Map), MapType.Street);

    public static readonly BindableProperty IsShowingUserProperty = BindableProperty.Create(nameof(IsShowingUser), typeof(bool), typeof(Map), false);

    private readonly ObservableList<Pin> _pins = new();

    public Map()
    {
        _pins.Added += (pin, _) => AddLogicalChild(pin);
        _pins.Removed += (pin, _) => RemoveLogicalChild(pin);
    }

    public Map(MapSpan region)
        : this()
    {
        MoveToRegion(region);
    }

    public event EventHandler<MapClickedEventArgs> MapClicked;

    public MapType MapType
    {
        get => (MapType)GetValue(MapTypeProperty);
        set => SetValue(MapTypeProperty, value);
    }

    public bool IsShowingUser
    {
        get => (bool)GetValue(IsShowingUserProperty);
        set => SetValue(IsShowingUserProperty, value);
    }

    public IList<Pin> Pins => _pins;

    public MapSpan VisibleRegion { get; private set; }

    public void MoveToRegion(MapSpan mapSpan)
    {
        VisibleRegion = mapSpan ?? throw new ArgumentNullException(nameof(mapSpan));
        OnPropertyChanged(nameof(VisibleRegion));
    }

    public void SendMapClicked(Location location)
    {
        MapClicked?.Invoke(this, new MapClickedEventArgs(location));
    }
}
