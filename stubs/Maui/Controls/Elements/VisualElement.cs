// Stand-in for MAUI: VisualElement, an element that would be drawn: visibility, size requests, colours, focus, resources,
// triggers, behaviors and its platform handler. Nothing is drawn: Width/Height are the size requests (or 0).
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls;

public class VisualElement : NavigableElement, IView
{
    public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);

    public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);

    /// <summary>
    /// No coercion is attached here, whereas MAUI clamps Opacity to the range 0 to 1.
    /// </summary>
    public static readonly BindableProperty OpacityProperty = BindableProperty.Create(nameof(Opacity), typeof(double), typeof(VisualElement), 1d);

    public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement), null);

    public static readonly BindableProperty BackgroundProperty = BindableProperty.Create(nameof(Background), typeof(Brush), typeof(VisualElement), null);

    public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1d);

    public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1d);

    public static readonly BindableProperty MinimumWidthRequestProperty = BindableProperty.Create(nameof(MinimumWidthRequest), typeof(double), typeof(VisualElement), -1d);

    public static readonly BindableProperty MinimumHeightRequestProperty = BindableProperty.Create(nameof(MinimumHeightRequest), typeof(double), typeof(VisualElement), -1d);

    public static readonly BindableProperty ScaleYProperty = BindableProperty.Create(nameof(ScaleY), typeof(double), typeof(VisualElement), 1d);

    private static readonly BindablePropertyKey IsFocusedPropertyKey = BindableProperty.CreateReadOnly(nameof(IsFocused), typeof(bool), typeof(VisualElement), false);

    public static readonly BindableProperty IsFocusedProperty = IsFocusedPropertyKey.BindableProperty;

    private static VisualElement _focused;

    private readonly ObservableList<Behavior> _behaviors = new();
    private readonly ObservableList<TriggerBase> _triggers = new();
    private ResourceDictionary _resources;
    private IViewHandler _handler;
    private bool _creatingHandler;
    private Android.Views.View _layoutView;
    private bool _commandCanExecute = true;

    public VisualElement()
    {
        _behaviors.Added += (behavior, _) => behavior.AttachTo(this);
        _behaviors.Removed += (behavior, _) => behavior.DetachFrom(this);
        _triggers.Added += (trigger, _) => trigger.AttachTo(this);
        _triggers.Removed += (trigger, _) => trigger.DetachFrom(this);
    }

    public event EventHandler<FocusEventArgs> Focused;

    public event EventHandler<FocusEventArgs> Unfocused;

    public bool IsVisible
    {
        get => (bool)GetValue(IsVisibleProperty);
        set => SetValue(IsVisibleProperty, value);
    }

    public bool IsEnabled
    {
        get => (bool)GetValue(IsEnabledProperty) && _commandCanExecute;
        set => SetValue(IsEnabledProperty, value);
    }

    internal bool CommandCanExecute
    {
        get => _commandCanExecute;
        set
        {
            if (_commandCanExecute != value)
            {
                _commandCanExecute = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }
    }

    public double Opacity
    {
        get => (double)GetValue(OpacityProperty);
        set => SetValue(OpacityProperty, value);
    }

    public Color BackgroundColor
    {
        get => (Color)GetValue(BackgroundColorProperty);
        set => SetValue(BackgroundColorProperty, value);
    }

    public Brush Background
    {
        get => (Brush)GetValue(BackgroundProperty);
        set => SetValue(BackgroundProperty, value);
    }

    public double WidthRequest
    {
        get => (double)GetValue(WidthRequestProperty);
        set => SetValue(WidthRequestProperty, value);
    }

    public double HeightRequest
    {
        get => (double)GetValue(HeightRequestProperty);
        set => SetValue(HeightRequestProperty, value);
    }

    public double MinimumWidthRequest
    {
        get => (double)GetValue(MinimumWidthRequestProperty);
        set => SetValue(MinimumWidthRequestProperty, value);
    }

    public double MinimumHeightRequest
    {
        get => (double)GetValue(MinimumHeightRequestProperty);
        set => SetValue(MinimumHeightRequestProperty, value);
    }

    public double ScaleY
    {
        get => (double)GetValue(ScaleYProperty);
        set => SetValue(ScaleYProperty, value);
    }

    public bool IsFocused => (bool)GetValue(IsFocusedProperty);

    /// <summary>
    /// Width is WidthRequest when that is 0 or more, else 0, so the default request of -1 gives 0;
    /// MAUI gives the laid-out width, which is -1 before layout.
    /// </summary>
    public double Width => WidthRequest >= 0 ? WidthRequest : 0;

    public double Height => HeightRequest >= 0 ? HeightRequest : 0;

    /// <summary>
    /// X and Y are fixed at 0 here, unlike MAUI, where layout sets them.
    /// </summary>
    public double X => 0;

    public double Y => 0;

    public ResourceDictionary Resources
    {
        get
        {
            if (_resources == null)
            {
                Resources = new ResourceDictionary();
            }
            return _resources;
        }
        set
        {
            if (_resources != null)
            {
                _resources.ValuesChanged -= OnResourcesChanged;
            }
            _resources = value;
            if (_resources != null)
            {
                _resources.ValuesChanged += OnResourcesChanged;
            }
            RefreshResources();
        }
    }

    public IList<Behavior> Behaviors => _behaviors;

    public IList<TriggerBase> Triggers => _triggers;

    public IViewHandler Handler
    {
        get
        {
            // Reading Handler creates one from HandlerRegistry when none is set, and the flag
            // stops re-entry during creation; MAUI's getter only returns the handler already
            // assigned.
            if (_handler == null && !_creatingHandler)
            {
                _creatingHandler = true;
                try
                {
                    _handler = HandlerRegistry.CreateHandler(this);
                    _handler?.SetVirtualView(this);
                }
                finally
                {
                    _creatingHandler = false;
                }
            }
            return _handler;
        }
        set
        {
            _handler = value;
            _handler?.SetVirtualView(this);
        }
    }

    internal override ResourceDictionary LocalResources => _resources;

    /// <summary>The Android view this element is shown by: its handler's, else a plain view group as layouts get.</summary>
    internal Android.Views.View PlatformView => Handler?.PlatformView as Android.Views.View ?? (_layoutView ??= new Android.Views.ViewGroup(Android.App.Application.Context));

    /// <summary>The user holds a finger on the element: its platform view gets a long click.</summary>
    public bool SendLongPress() => PlatformView.PerformLongClick();

    /// <summary>
    /// Focus is tracked by one static field, so focusing an element unfocuses the one before it,
    /// and no platform view takes part; MAUI asks the handler to focus the platform view.
    /// </summary>
    public bool Focus()
    {
        if (!IsEnabled || !IsVisible)
        {
            return false;
        }
        if (IsFocused)
        {
            return true;
        }
        if (_focused != null && !ReferenceEquals(_focused, this))
        {
            _focused.Unfocus();
        }
        _focused = this;
        SetValue(IsFocusedPropertyKey, true);
        Focused?.Invoke(this, new FocusEventArgs(this, true));
        return true;
    }

    public void Unfocus()
    {
        if (!IsFocused)
        {
            return;
        }
        if (ReferenceEquals(_focused, this))
        {
            _focused = null;
        }
        SetValue(IsFocusedPropertyKey, false);
        Unfocused?.Invoke(this, new FocusEventArgs(this, false));
    }

    /// <summary>
    /// An empty body here; MAUI raises MeasureInvalidated.
    /// </summary>
    public void InvalidateMeasure()
    {
    }

    private void OnResourcesChanged(object sender, EventArgs e)
    {
        RefreshResources();
    }
}
