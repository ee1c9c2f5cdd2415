// Stand-in for MAUI: Picker, a choice from a list (Items, or ItemsSource shown through ItemDisplayBinding).
using System.Collections;
using System.Collections.Specialized;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls;

public class Picker : View
{
    public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Picker), null);

    public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(Picker), null);

    public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(Picker), 14d);

    public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(Picker), null,
        propertyChanged: (b, o, n) => ((Picker)b).OnItemsSourceChanged((IList)o, (IList)n));

    public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(Picker), -1, BindingMode.TwoWay,
        propertyChanged: (b, o, n) => ((Picker)b).OnSelectedIndexChanged(),
        coerceValue: (b, v) => ((Picker)b).CoerceIndex((int)v));

    public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(Picker), null, BindingMode.TwoWay,
        propertyChanged: (b, o, n) => ((Picker)b).OnSelectedItemChanged(n));

    private readonly ObservableList<string> _items = new();
    private BindingBase _itemDisplayBinding;

    public Picker()
    {
        _items.Changed += () =>
        {
            if (ItemsSource == null)
            {
                SelectedIndex = CoerceIndex(SelectedIndex);
                UpdateSelectedItem();
            }
        };
    }

    public event EventHandler SelectedIndexChanged;

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public Color TextColor
    {
        get => (Color)GetValue(TextColorProperty);
        set => SetValue(TextColorProperty, value);
    }

    public double FontSize
    {
        get => (double)GetValue(FontSizeProperty);
        set => SetValue(FontSizeProperty, value);
    }

    /// <summary>
    /// Items stays editable while ItemsSource is set, and edits made then leave the selection
    /// alone. MAUI locks Items in that case and throws on any change.
    /// </summary>
    public IList<string> Items => _items;

    public IList ItemsSource
    {
        get => (IList)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    public int SelectedIndex
    {
        get => (int)GetValue(SelectedIndexProperty);
        set => SetValue(SelectedIndexProperty, value);
    }

    public object SelectedItem
    {
        get => GetValue(SelectedItemProperty);
        set => SetValue(SelectedItemProperty, value);
    }

    public BindingBase ItemDisplayBinding
    {
        get => _itemDisplayBinding;
        set
        {
            _itemDisplayBinding = value;
            RebuildItems();
        }
    }

    private int Count => ItemsSource?.Count ?? _items.Count;

    private int CoerceIndex(int index) => Math.Clamp(index, -1, Count - 1);

    private object ItemAt(int index)
    {
        if (index < 0 || index >= Count)
        {
            return null;
        }
        return ItemsSource != null ? ItemsSource[index] : _items[index];
    }

    private void OnSelectedIndexChanged()
    {
        UpdateSelectedItem();
        SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
    }

    private void UpdateSelectedItem()
    {
        SelectedItem = ItemAt(SelectedIndex);
    }

    private void OnSelectedItemChanged(object item)
    {
        var index = ItemsSource != null ? ItemsSource.IndexOf(item) : item is string text ? _items.IndexOf(text) : -1;
        SelectedIndex = index;
    }

    private void OnItemsSourceChanged(IList oldValue, IList newValue)
    {
        if (oldValue is INotifyCollectionChanged oldNotifier)
        {
            oldNotifier.CollectionChanged -= OnItemsSourceCollectionChanged;
        }
        if (newValue is INotifyCollectionChanged newNotifier)
        {
            newNotifier.CollectionChanged += OnItemsSourceCollectionChanged;
        }
        RebuildItems();
    }

    private void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => RebuildItems();

    private void RebuildItems()
    {
        if (ItemsSource == null)
        {
            return;
        }
        var selected = SelectedItem;
        _items.Clear();
        foreach (var item in ItemsSource)
        {
            _items.Add(DisplayOf(item));
        }
        SelectedIndex = ItemsSource.IndexOf(selected);
    }

    private string DisplayOf(object item)
    {
        if (_itemDisplayBinding is Binding binding && item != null)
        {
            var probe = new Label { BindingContext = item };
            probe.SetBinding(Label.TextProperty, new Binding(binding.Path, BindingMode.OneWay, binding.Converter, binding.ConverterParameter, binding.StringFormat));
            return probe.Text;
        }
        return item?.ToString();
    }
}
