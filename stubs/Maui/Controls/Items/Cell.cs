// Stand-in for MAUI: Cell, one row of a ListView.
namespace Microsoft.Maui.Controls;

public abstract class Cell : Element
{
    public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(Cell), true);

    public event EventHandler Tapped;

    public bool IsEnabled
    {
        get => (bool)GetValue(IsEnabledProperty);
        set => SetValue(IsEnabledProperty, value);
    }

    /// <summary>
    /// MAUI raises Tapped through a virtual OnTapped, which this stub skips.
    /// </summary>
    internal void SendTapped() => Tapped?.Invoke(this, EventArgs.Empty);
}
