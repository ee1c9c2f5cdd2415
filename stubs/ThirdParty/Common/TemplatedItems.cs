// Stand-in helper for the third-party item controls (SfListView, RadSlideView): one realized element per item of the items
// source (the template's content with the item as binding context), parented to the control and kept in step with
// INotifyCollectionChanged.
using System.Collections;
using System.Collections.Specialized;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace ThirdParty.Common;

/// <summary>
/// Builds one element per item and keeps the item and element lists parallel by index. Each element
/// comes from the template, or from the template a selector picks. A null template falls back to a
/// Label that shows the item's text. Collection events apply Add, Remove and single-item Move in
/// place when their indices fit, and rebuild everything otherwise. While a headless main thread is
/// attached, an event raised off it posts a Rebuild instead. Refresh recreates a clamped range,
/// where a negative end means the last item. Changed fires after each change.
/// </summary>
internal sealed class TemplatedItems
{
    private readonly Element _owner;
    private readonly Func<DataTemplate> _template;
    private readonly List<object> _items = new();
    private readonly List<Element> _elements = new();
    private IEnumerable _source;

    public TemplatedItems(Element owner, Func<DataTemplate> template)
    {
        _owner = owner;
        _template = template;
    }

    public event Action Changed;

    public IEnumerable Source => _source;

    public IReadOnlyList<object> Items => _items;

    public IReadOnlyList<Element> Elements => _elements;

    public static View ViewOf(Element element) => element is ViewCell cell ? cell.View : element as View;

    public void SetSource(IEnumerable source)
    {
        if (_source is INotifyCollectionChanged oldNotifier)
        {
            oldNotifier.CollectionChanged -= OnCollectionChanged;
        }
        _source = source;
        if (_source is INotifyCollectionChanged newNotifier)
        {
            newNotifier.CollectionChanged += OnCollectionChanged;
        }
        Rebuild();
    }

    public void Rebuild()
    {
        foreach (var element in _elements)
        {
            _owner.RemoveLogicalChild(element);
        }
        _elements.Clear();
        _items.Clear();
        if (_source != null)
        {
            foreach (var item in _source)
            {
                Insert(_items.Count, item);
            }
        }
        Changed?.Invoke();
    }

    public void Refresh(int start, int end)
    {
        if (_items.Count == 0)
        {
            return;
        }
        start = start < 0 ? 0 : Math.Min(start, _items.Count - 1);
        end = end < 0 ? _items.Count - 1 : Math.Min(end, _items.Count - 1);
        for (var index = start; index <= end; index++)
        {
            var item = _items[index];
            RemoveAt(index);
            Insert(index, item);
        }
        Changed?.Invoke();
    }

    public void Move(int oldIndex, int newIndex)
    {
        var item = _items[oldIndex];
        var element = _elements[oldIndex];
        _items.RemoveAt(oldIndex);
        _elements.RemoveAt(oldIndex);
        _items.Insert(newIndex, item);
        _elements.Insert(newIndex, element);
        Changed?.Invoke();
    }

    private void Insert(int index, object item)
    {
        var element = Create(item);
        _items.Insert(index, item);
        _elements.Insert(index, element);
        _owner.AddLogicalChild(element);
    }

    private void RemoveAt(int index)
    {
        var element = _elements[index];
        _items.RemoveAt(index);
        _elements.RemoveAt(index);
        _owner.RemoveLogicalChild(element);
    }

    private Element Create(object item)
    {
        var template = _template();
        if (template is DataTemplateSelector selector)
        {
            template = selector.SelectTemplate(item, _owner);
        }
        var content = template?.CreateContent() ?? new Label { Text = item?.ToString() };
        var element = content switch
        {
            View view => (Element)view,
            ViewCell cell => cell,
            _ => throw new InvalidOperationException($"An item template of {_owner.GetType().Name} must create a View or a ViewCell."),
        };
        element.BindingContext = item;
        return element;
    }

    private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        if (HeadlessMainThread.IsAttached && !HeadlessMainThread.IsMainThread)
        {
            HeadlessMainThread.Post(Rebuild);
            return;
        }
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add when e.NewStartingIndex >= 0 && e.NewStartingIndex <= _items.Count:
                for (var i = 0; i < e.NewItems.Count; i++)
                {
                    Insert(e.NewStartingIndex + i, e.NewItems[i]);
                }
                Changed?.Invoke();
                break;
            case NotifyCollectionChangedAction.Remove when e.OldStartingIndex >= 0 && e.OldStartingIndex + e.OldItems.Count <= _items.Count:
                for (var i = e.OldItems.Count - 1; i >= 0; i--)
                {
                    RemoveAt(e.OldStartingIndex + i);
                }
                Changed?.Invoke();
                break;
            case NotifyCollectionChangedAction.Move when e.OldItems.Count == 1 && e.OldStartingIndex >= 0 && e.OldStartingIndex < _items.Count
                && e.NewStartingIndex >= 0 && e.NewStartingIndex < _items.Count:
                Move(e.OldStartingIndex, e.NewStartingIndex);
                break;
            default:
                Rebuild();
                break;
        }
    }
}
