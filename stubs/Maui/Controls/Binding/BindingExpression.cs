// Stand-in for MAUI: the live side of a Binding. It resolves the source, walks the path while listening to
// INotifyPropertyChanged at every step, converts and pushes values to the target, and writes back for two-way bindings.
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using Microsoft.Maui.ApplicationModel;

namespace Microsoft.Maui.Controls;

/// <summary>
/// Connects one Binding to one target property, or to a sink callback when one is given. Apply
/// resolves the source (the target's binding context, an explicit Source or a relative source,
/// which for context searches puts a BindingContext step in front of the path), subscribes to
/// PropertyChanged on each object along the path, then walks the path, converts the result and
/// pushes it to the target. ApplyToSource walks to the owner of the last step and sets that member,
/// while a flag keeps the change notice it causes from looping back. A step that can't be read
/// makes Apply use FallbackValue or the property's default.
/// </summary>
internal sealed class BindingExpression
{
    private readonly Binding _binding;
    private readonly BindableObject _target;
    private readonly BindableProperty _property;
    private readonly Type _targetType;
    private readonly Action<object> _sink;
    private readonly PathPart[] _parts;
    private readonly List<(INotifyPropertyChanged Source, PropertyChangedEventHandler Handler)> _subscriptions = new();
    private bool _active;
    private bool _writingBack;
    private bool _changedWhileWritingBack;
    private bool _appliedOnce;
    private object _lastSource;

    public BindingExpression(Binding binding, BindableObject target, BindableProperty property)
        : this(binding, target, property, property.ReturnType, null)
    {
    }

    public BindingExpression(Binding binding, BindableObject target, BindableProperty property, Type targetType, Action<object> sink)
    {
        _binding = binding;
        _target = target;
        _property = property;
        _targetType = targetType ?? typeof(object);
        _sink = sink;
        _parts = PathPart.Parse(binding.Path);
        Mode = binding.Mode != BindingMode.Default ? binding.Mode : property?.DefaultBindingMode ?? BindingMode.OneWay;
        if (Mode == BindingMode.Default)
        {
            Mode = BindingMode.OneWay;
        }
    }

    public BindingMode Mode { get; }

    public bool IsBindingContextBinding => _property == BindableObject.BindingContextProperty && _binding.Source == null;

    public bool DependsOnAncestors => _binding.Source is RelativeBindingSource { Mode: not RelativeBindingSourceMode.Self };

    public void Apply()
    {
        if (!_active)
        {
            _active = true;
            if (_binding.Source == null || DependsOnAncestors)
            {
                _target.AddContextExpression(this);
            }
        }
        Unsubscribe();
        var source = ResolveSource(out var prefix);
        var parts = prefix == null ? _parts : new[] { prefix }.Concat(_parts).ToArray();

        if (Mode == BindingMode.OneWayToSource)
        {
            Subscribe(source, parts);
            ApplyToSource(_property != null ? _target.GetValue(_property) : null);
            return;
        }
        if (Mode == BindingMode.OneTime && _appliedOnce && ReferenceEquals(source, _lastSource))
        {
            return;
        }
        _lastSource = source;
        _appliedOnce = true;
        if (Mode != BindingMode.OneTime)
        {
            Subscribe(source, parts);
        }

        object value;
        if (source != null && TryWalk(source, parts, parts.Length, out var raw))
        {
            value = ConvertForTarget(raw);
        }
        else
        {
            value = _binding.FallbackValue ?? (_property != null ? _property.DefaultValue : null);
        }
        if (value == BindableProperty.UnsetValue)
        {
            value = _property?.DefaultValue;
        }
        if (!ValueConversion.TryConvert(value, _targetType, out var converted))
        {
            return;
        }
        if (_sink != null)
        {
            _sink(converted);
        }
        else
        {
            _target.SetValueFromBinding(_property, converted);
        }
    }

    public void ApplyToSource(object targetValue)
    {
        if (!_active || _writingBack || Mode is not (BindingMode.TwoWay or BindingMode.OneWayToSource))
        {
            return;
        }
        var source = ResolveSource(out var prefix);
        var parts = prefix == null ? _parts : new[] { prefix }.Concat(_parts).ToArray();
        if (source == null || parts.Length == 0 || !TryWalk(source, parts, parts.Length - 1, out var owner) || owner == null)
        {
            return;
        }
        var last = parts[^1];
        var memberType = last.GetMemberType(owner);
        if (memberType == null)
        {
            return;
        }
        var value = targetValue;
        if (_binding.Converter != null)
        {
            value = _binding.Converter.ConvertBack(value, memberType, _binding.ConverterParameter, CultureInfo.CurrentUICulture);
        }
        if (value == BindableProperty.UnsetValue || !ValueConversion.TryConvert(value, memberType, out var converted))
        {
            return;
        }
        _writingBack = true;
        _changedWhileWritingBack = false;
        try
        {
            last.TrySet(owner, converted);
        }
        finally
        {
            _writingBack = false;
        }
        // as MAUI does, a source that changed again while it was being written (a setter or a handler it set off) is applied
        if (_changedWhileWritingBack && TryWalk(source, parts, parts.Length, out var now) && !Equals(now, converted))
        {
            OnSourceChanged();
        }
    }

    public void Unapply()
    {
        _active = false;
        Unsubscribe();
        _target.RemoveContextExpression(this);
    }

    private object ResolveSource(out PathPart prefix)
    {
        prefix = null;
        switch (_binding.Source)
        {
            case null:
                return IsBindingContextBinding ? _target.InheritedBindingContext : _target.BindingContext;
            case RelativeBindingSource relative:
                return ResolveRelative(relative, ref prefix);
            default:
                return _binding.Source;
        }
    }

    private object ResolveRelative(RelativeBindingSource relative, ref PathPart prefix)
    {
        if (relative.Mode == RelativeBindingSourceMode.Self)
        {
            return _target;
        }
        var byContext = relative.Mode == RelativeBindingSourceMode.FindAncestorBindingContext
            || (relative.AncestorType != null && !typeof(Element).IsAssignableFrom(relative.AncestorType));
        // For TemplatedParent this walks the parents like FindAncestor, where MAUI resolves the
        // parent whose control template holds the target.
        var level = Math.Max(1, relative.AncestorLevel);
        var current = (_target as Element)?.Parent;
        while (current != null)
        {
            var candidate = byContext ? current.BindingContext : current;
            if (relative.AncestorType == null || relative.AncestorType.IsInstanceOfType(candidate))
            {
                level--;
                if (level == 0)
                {
                    if (byContext)
                    {
                        prefix = PathPart.Property(nameof(BindableObject.BindingContext));
                    }
                    return current;
                }
            }
            current = current.Parent;
        }
        return null;
    }

    private object ConvertForTarget(object value)
    {
        if (_binding.Converter != null)
        {
            value = _binding.Converter.Convert(value, _targetType, _binding.ConverterParameter, CultureInfo.CurrentUICulture);
        }
        if (value == null && _binding.TargetNullValue != null)
        {
            value = _binding.TargetNullValue;
        }
        if (!string.IsNullOrEmpty(_binding.StringFormat) && value != BindableProperty.UnsetValue)
        {
            value = string.Format(CultureInfo.CurrentCulture, _binding.StringFormat, value);
        }
        return value;
    }

    private static bool TryWalk(object source, PathPart[] parts, int count, out object value)
    {
        value = source;
        for (var i = 0; i < count; i++)
        {
            if (value == null || !parts[i].TryGet(value, out value))
            {
                value = null;
                return false;
            }
        }
        return true;
    }

    private void Subscribe(object source, PathPart[] parts)
    {
        var current = source;
        for (var i = 0; i < parts.Length && current != null; i++)
        {
            var part = parts[i];
            if (current is INotifyPropertyChanged notifier)
            {
                PropertyChangedEventHandler handler = (sender, e) =>
                {
                    if (string.IsNullOrEmpty(e.PropertyName) || part.Matches(e.PropertyName))
                    {
                        OnSourceChanged();
                    }
                };
                notifier.PropertyChanged += handler;
                _subscriptions.Add((notifier, handler));
            }
            if (!part.TryGet(current, out current))
            {
                break;
            }
        }
    }

    private void Unsubscribe()
    {
        foreach (var (source, handler) in _subscriptions)
        {
            source.PropertyChanged -= handler;
        }
        _subscriptions.Clear();
    }

    private void OnSourceChanged()
    {
        if (_writingBack)
        {
            _changedWhileWritingBack = true;
        }
        if (!_active || _writingBack)
        {
            return;
        }
        if (HeadlessMainThread.IsAttached && !HeadlessMainThread.IsMainThread)
        {
            HeadlessMainThread.Post(() =>
            {
                if (_active)
                {
                    Apply();
                }
            });
            return;
        }
        Apply();
    }

    private sealed class PathPart
    {
        private string _name;
        private string _index;
        private bool _isIndexer;

        public static PathPart Property(string name) => new() { _name = name };

        public static PathPart[] Parse(string path)
        {
            var parts = new List<PathPart>();
            if (string.IsNullOrWhiteSpace(path))
            {
                return parts.ToArray();
            }
            foreach (var raw in path.Trim().Split('.'))
            {
                var segment = raw.Trim();
                if (segment.Length == 0)
                {
                    continue;
                }
                var bracket = segment.IndexOf('[');
                var name = bracket >= 0 ? segment[..bracket] : segment;
                if (name.Length > 0)
                {
                    parts.Add(new PathPart { _name = name });
                }
                while (bracket >= 0)
                {
                    var close = segment.IndexOf(']', bracket);
                    if (close < 0)
                    {
                        throw new FormatException($"Unclosed indexer in binding path '{path}'.");
                    }
                    parts.Add(new PathPart { _isIndexer = true, _index = segment[(bracket + 1)..close].Trim() });
                    bracket = segment.IndexOf('[', close);
                }
            }
            return parts.ToArray();
        }

        public bool Matches(string propertyName)
        {
            if (_isIndexer)
            {
                return propertyName == "Item" || propertyName.StartsWith("Item[", StringComparison.Ordinal);
            }
            return propertyName == _name;
        }

        public bool TryGet(object owner, out object value)
        {
            value = null;
            try
            {
                if (!_isIndexer)
                {
                    var property = FindProperty(owner.GetType(), _name);
                    if (property == null || !property.CanRead)
                    {
                        return false;
                    }
                    value = property.GetValue(owner);
                    return true;
                }
                if (owner is Array array)
                {
                    value = array.GetValue(int.Parse(_index, CultureInfo.InvariantCulture));
                    return true;
                }
                var indexer = FindIndexer(owner.GetType(), out var key);
                if (indexer != null)
                {
                    value = indexer.GetValue(owner, new[] { key });
                    return true;
                }
                if (owner is IList list && int.TryParse(_index, out var position))
                {
                    value = list[position];
                    return true;
                }
            }
            catch (Exception ex) when (ex is TargetInvocationException or ArgumentException or KeyNotFoundException or IndexOutOfRangeException or FormatException)
            {
            }
            return false;
        }

        public Type GetMemberType(object owner)
        {
            if (!_isIndexer)
            {
                var property = FindProperty(owner.GetType(), _name);
                return property != null && property.CanWrite ? property.PropertyType : null;
            }
            var indexer = FindIndexer(owner.GetType(), out _);
            return indexer != null && indexer.CanWrite ? indexer.PropertyType : owner is IList ? typeof(object) : null;
        }

        public void TrySet(object owner, object value)
        {
            try
            {
                if (!_isIndexer)
                {
                    FindProperty(owner.GetType(), _name)?.SetValue(owner, value);
                    return;
                }
                var indexer = FindIndexer(owner.GetType(), out var key);
                if (indexer != null)
                {
                    indexer.SetValue(owner, value, new[] { key });
                }
                else if (owner is IList list && int.TryParse(_index, out var position))
                {
                    list[position] = value;
                }
            }
            catch (Exception ex) when (ex is TargetInvocationException or ArgumentException)
            {
                Console.Error.WriteLine($"[binding] cannot write {_name ?? _index} on {owner.GetType().Name}: {ex.InnerException?.Message ?? ex.Message}");
            }
        }

        private static PropertyInfo FindProperty(Type type, string name)
        {
            for (var current = type; current != null; current = current.BaseType)
            {
                var property = current.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null && property.GetIndexParameters().Length == 0)
                {
                    return property;
                }
            }
            return null;
        }

        private PropertyInfo FindIndexer(Type type, out object key)
        {
            key = null;
            foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var parameters = property.GetIndexParameters();
                if (parameters.Length != 1)
                {
                    continue;
                }
                if (ValueConversion.TryConvert(_index, parameters[0].ParameterType, out key) && key != null)
                {
                    return property;
                }
            }
            return null;
        }
    }
}
