// Stand-in for MAUI: BindableProperty, the identity and metadata of a property that can be bound, styled and inherited.
namespace Microsoft.Maui.Controls;

public sealed class BindableProperty
{
    public delegate bool ValidateValueDelegate(BindableObject bindable, object value);

    public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);

    public delegate void BindingPropertyChangingDelegate(BindableObject bindable, object oldValue, object newValue);

    public delegate object CoerceValueDelegate(BindableObject bindable, object value);

    public delegate object CreateDefaultValueDelegate(BindableObject bindable);

    public static readonly object UnsetValue = new();

    private BindableProperty(string propertyName, Type returnType, Type declaringType, object defaultValue, BindingMode defaultBindingMode,
        ValidateValueDelegate validateValue, BindingPropertyChangedDelegate propertyChanged, BindingPropertyChangingDelegate propertyChanging,
        CoerceValueDelegate coerceValue, CreateDefaultValueDelegate defaultValueCreator, bool isReadOnly)
    {
        if (string.IsNullOrEmpty(propertyName))
        {
            throw new ArgumentNullException(nameof(propertyName));
        }
        PropertyName = propertyName;
        ReturnType = returnType ?? throw new ArgumentNullException(nameof(returnType));
        // A null declaringType is accepted in this stub, while MAUI throws ArgumentNullException
        // for it.
        DeclaringType = declaringType;
        DefaultBindingMode = defaultBindingMode == BindingMode.Default ? BindingMode.OneWay : defaultBindingMode;
        ValidateValue = validateValue;
        PropertyChanged = propertyChanged;
        PropertyChanging = propertyChanging;
        CoerceValue = coerceValue;
        DefaultValueCreator = defaultValueCreator;
        IsReadOnly = isReadOnly;
        DefaultValue = NormalizeDefault(defaultValue);
    }

    public string PropertyName { get; }

    public Type ReturnType { get; }

    public Type DeclaringType { get; }

    public object DefaultValue { get; }

    public BindingMode DefaultBindingMode { get; }

    public bool IsReadOnly { get; }

    internal ValidateValueDelegate ValidateValue { get; }

    internal BindingPropertyChangedDelegate PropertyChanged { get; }

    internal BindingPropertyChangingDelegate PropertyChanging { get; }

    internal CoerceValueDelegate CoerceValue { get; }

    internal CreateDefaultValueDelegate DefaultValueCreator { get; }

    public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
        BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
        BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
        CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
    {
        return new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue,
            propertyChanged, propertyChanging, coerceValue, defaultValueCreator, false);
    }

    public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue,
        BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
        BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
        CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
    {
        return new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue,
            propertyChanged, propertyChanging, coerceValue, defaultValueCreator, false);
    }

    public static BindablePropertyKey CreateReadOnly(string propertyName, Type returnType, Type declaringType, object defaultValue,
        BindingMode defaultBindingMode = BindingMode.OneWayToSource, ValidateValueDelegate validateValue = null,
        BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
        CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
    {
        return new BindablePropertyKey(new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode,
            validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator, true));
    }

    public override string ToString() => $"{DeclaringType?.Name}.{PropertyName}";

    internal object CreateDefault(BindableObject bindable)
    {
        return DefaultValueCreator == null ? DefaultValue : NormalizeDefault(DefaultValueCreator(bindable));
    }

    private object NormalizeDefault(object value)
    {
        if (value == null)
        {
            return ReturnType.IsValueType && Nullable.GetUnderlyingType(ReturnType) == null ? Activator.CreateInstance(ReturnType) : null;
        }
        // A default that is not of ReturnType is converted with ValueConversion, or kept as given
        // if that fails; MAUI instead throws ArgumentException when the default does not match the
        // return type.
        return ValueConversion.TryConvert(value, ReturnType, out var converted) ? converted : value;
    }
}
