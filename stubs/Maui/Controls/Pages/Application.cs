// Stand-in for MAUI: Application, the app: its main page and the application-wide modal stack (the "window"),
// global resources, theme, lifecycle (OnStart/OnSleep/OnResume fired by the host through SendStart/SendSleep/SendResume)
// and Quit. Once started it keeps track of which pages are visible and sends them Appearing/Disappearing.
using Microsoft.Maui.ApplicationModel;

namespace Microsoft.Maui.Controls;

/// <summary>
/// Visibility is tracked only after SendStart. UpdateVisiblePages collects the top modal page (or
/// else the main page) together with its visible child pages, then sends Disappearing to pages that
/// dropped out and Appearing to new ones, and loops again if a handler changed the pages meanwhile.
/// </summary>
public class Application : Element
{
    private static Application _current;
    private readonly List<Page> _modalStack = new();
    private List<Page> _visiblePages = new();
    private ResourceDictionary _resources;
    private Page _mainPage;
    private bool _updatingVisibility;
    private bool _visibilityDirty;
    private bool _started;
    private AppTheme _userAppTheme;

    public Application()
    {
        _current = this;
    }

    public static Application Current
    {
        get => _current;
        set => _current = value;
    }

    public event EventHandler QuitRequested;

    public Page MainPage
    {
        get => _mainPage;
        set
        {
            if (ReferenceEquals(_mainPage, value))
            {
                return;
            }
            OnPropertyChanging();
            foreach (var modal in _modalStack.ToArray())
            {
                _modalStack.Remove(modal);
                RemoveLogicalChild(modal);
            }
            RemoveLogicalChild(_mainPage);
            _mainPage = value;
            AddLogicalChild(value);
            OnPropertyChanged();
            UpdateVisiblePages();
        }
    }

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

    public IReadOnlyList<Page> ModalStack => _modalStack.ToArray();

    public AppTheme UserAppTheme
    {
        get => _userAppTheme;
        set
        {
            if (_userAppTheme == value)
            {
                return;
            }
            _userAppTheme = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(RequestedTheme));
        }
    }

    /// <summary>
    /// When no user theme is set, this stub always reports Light, unlike MAUI, which reports the
    /// platform's theme.
    /// </summary>
    public AppTheme RequestedTheme => _userAppTheme == AppTheme.Unspecified ? AppTheme.Light : _userAppTheme;

    public bool IsQuitRequested { get; private set; }

    public IReadOnlyList<Page> VisiblePages => _visiblePages;

    /// <summary>
    /// This stub only records the request and raises QuitRequested, whereas MAUI asks the platform
    /// to close the app.
    /// </summary>
    public void Quit()
    {
        IsQuitRequested = true;
        QuitRequested?.Invoke(this, EventArgs.Empty);
    }

    public void SendStart()
    {
        if (_started)
        {
            return;
        }
        _started = true;
        OnStart();
        UpdateVisiblePages();
    }

    public void SendSleep() => OnSleep();

    public void SendResume() => OnResume();

    public override IReadOnlyList<IVisualTreeElement> GetVisualChildren()
    {
        var top = _modalStack.LastOrDefault() ?? _mainPage;
        return top == null ? Array.Empty<IVisualTreeElement>() : new IVisualTreeElement[] { top };
    }

    protected virtual void OnStart()
    {
    }

    protected virtual void OnSleep()
    {
    }

    protected virtual void OnResume()
    {
    }

    internal override ResourceDictionary LocalResources => _resources;

    internal void PushModal(Page page)
    {
        if (page == null)
        {
            throw new ArgumentNullException(nameof(page));
        }
        if (_modalStack.Contains(page))
        {
            throw new InvalidOperationException("The page is already on the modal stack.");
        }
        _modalStack.Add(page);
        AddLogicalChild(page);
        UpdateVisiblePages();
    }

    internal Page PopModal(Page page)
    {
        page ??= _modalStack.LastOrDefault();
        if (page == null || !_modalStack.Remove(page))
        {
            return null;
        }
        RemoveLogicalChild(page);
        UpdateVisiblePages();
        return page;
    }

    internal void UpdateVisiblePages()
    {
        if (!_started)
        {
            return;
        }
        if (_updatingVisibility)
        {
            _visibilityDirty = true;
            return;
        }
        _updatingVisibility = true;
        try
        {
            do
            {
                _visibilityDirty = false;
                var visible = new List<Page>();
                Collect(_modalStack.LastOrDefault() ?? _mainPage, visible);
                var gone = _visiblePages.Where(p => !visible.Contains(p)).Reverse().ToList();
                var come = visible.Where(p => !_visiblePages.Contains(p)).ToList();
                _visiblePages = visible;
                foreach (var page in gone)
                {
                    page.SendDisappearing();
                }
                foreach (var page in come)
                {
                    page.SendAppearing();
                }
            }
            while (_visibilityDirty);
        }
        finally
        {
            _updatingVisibility = false;
        }
    }

    private static void Collect(Page page, List<Page> visible)
    {
        if (page == null)
        {
            return;
        }
        visible.Add(page);
        foreach (var child in page.VisibleChildPages)
        {
            Collect(child, visible);
        }
    }

    private void OnResourcesChanged(object sender, EventArgs e) => RefreshResources();
}
