// Stand-in for MAUI: Grid, children placed in rows and columns given as attached properties.
namespace Microsoft.Maui.Controls;

/// <summary>
/// Keeps row, column and spans as attached properties, owns its definition collections and passes
/// its binding context on to each definition.
/// </summary>
public class Grid : Layout
{
    public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid), 0, validateValue: (b, v) => (int)v >= 0);

    public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid), 0, validateValue: (b, v) => (int)v >= 0);

    public static readonly BindableProperty RowSpanProperty = BindableProperty.CreateAttached("RowSpan", typeof(int), typeof(Grid), 1, validateValue: (b, v) => (int)v >= 1);

    public static readonly BindableProperty ColumnSpanProperty = BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1, validateValue: (b, v) => (int)v >= 1);

    public static readonly BindableProperty RowSpacingProperty = BindableProperty.Create(nameof(RowSpacing), typeof(double), typeof(Grid), 0d);

    public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Create(nameof(ColumnSpacing), typeof(double), typeof(Grid), 0d);

    public static readonly BindableProperty RowDefinitionsProperty = BindableProperty.Create(nameof(RowDefinitions), typeof(RowDefinitionCollection), typeof(Grid), null,
        propertyChanged: (b, o, n) => ((Grid)b).OnDefinitionsChanged(o, n), defaultValueCreator: b => ((Grid)b).Own(new RowDefinitionCollection()));

    public static readonly BindableProperty ColumnDefinitionsProperty = BindableProperty.Create(nameof(ColumnDefinitions), typeof(ColumnDefinitionCollection), typeof(Grid), null,
        propertyChanged: (b, o, n) => ((Grid)b).OnDefinitionsChanged(o, n), defaultValueCreator: b => ((Grid)b).Own(new ColumnDefinitionCollection()));

    public RowDefinitionCollection RowDefinitions
    {
        get => (RowDefinitionCollection)GetValue(RowDefinitionsProperty);
        set => SetValue(RowDefinitionsProperty, value);
    }

    public ColumnDefinitionCollection ColumnDefinitions
    {
        get => (ColumnDefinitionCollection)GetValue(ColumnDefinitionsProperty);
        set => SetValue(ColumnDefinitionsProperty, value);
    }

    public double RowSpacing
    {
        get => (double)GetValue(RowSpacingProperty);
        set => SetValue(RowSpacingProperty, value);
    }

    public double ColumnSpacing
    {
        get => (double)GetValue(ColumnSpacingProperty);
        set => SetValue(ColumnSpacingProperty, value);
    }

    public static int GetRow(BindableObject bindable) => (int)bindable.GetValue(RowProperty);

    public static void SetRow(BindableObject bindable, int value) => bindable.SetValue(RowProperty, value);

    public static int GetColumn(BindableObject bindable) => (int)bindable.GetValue(ColumnProperty);

    public static void SetColumn(BindableObject bindable, int value) => bindable.SetValue(ColumnProperty, value);

    public static int GetRowSpan(BindableObject bindable) => (int)bindable.GetValue(RowSpanProperty);

    public static void SetRowSpan(BindableObject bindable, int value) => bindable.SetValue(RowSpanProperty, value);

    public static int GetColumnSpan(BindableObject bindable) => (int)bindable.GetValue(ColumnSpanProperty);

    public static void SetColumnSpan(BindableObject bindable, int value) => bindable.SetValue(ColumnSpanProperty, value);

    public void Add(IView view, int column, int row)
    {
        if (view is BindableObject bindable)
        {
            SetColumn(bindable, column);
            SetRow(bindable, row);
        }
        Add(view);
    }

    /// <summary>
    /// A right not beyond left, or a bottom not below top, still gives a span of 1 here, unlike
    /// MAUI, which throws ArgumentOutOfRangeException.
    /// </summary>
    public void Add(IView view, int left, int right, int top, int bottom)
    {
        if (view is BindableObject bindable)
        {
            SetColumn(bindable, left);
            SetColumnSpan(bindable, Math.Max(1, right - left));
            SetRow(bindable, top);
            SetRowSpan(bindable, Math.Max(1, bottom - top));
        }
        Add(view);
    }

    internal override IEnumerable<BindableObject> GetBindingContextDependents()
    {
        return RowDefinitions.Cast<BindableObject>().Concat(ColumnDefinitions);
    }

    private T Own<T>(T collection)
        where T : class
    {
        if (collection is IDefinitionCollection definitions)
        {
            definitions.Owner = this;
        }
        return collection;
    }

    private void OnDefinitionsChanged(object oldValue, object newValue)
    {
        if (oldValue is IDefinitionCollection oldDefinitions && ReferenceEquals(oldDefinitions.Owner, this))
        {
            oldDefinitions.Owner = null;
        }
        Own(newValue);
        if (newValue is System.Collections.IEnumerable definitions)
        {
            foreach (var definition in definitions.OfType<BindableObject>())
            {
                SetInheritedBindingContext(definition, BindingContext);
            }
        }
    }
}
