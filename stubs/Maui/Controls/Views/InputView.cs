// Stand-in for MAUI: InputView, editable text (two-way Text, MaxLength, keyboard, read-only) with TextChanged.
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls;

public class InputView : View
{
    public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(InputView), null, BindingMode.TwoWay,
        propertyChanged: (b, o, n) => ((InputView)b).OnTextChanged((string)o, (string)n),
        coerceValue: (b, v) => ((InputView)b).Truncate((string)v));

    public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(InputView), null);
    public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(InputView), null);

    public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(InputView), 14d);

    public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(InputView), null);

    public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create(nameof(FontAttributes), typeof(FontAttributes), typeof(InputView), FontAttributes.None);

    public static readonly BindableProperty KeyboardProperty = BindableProperty.Create(nameof(Keyboard), typeof(Keyboard), typeof(InputView), Keyboard.Default);

    public static readonly BindableProperty MaxLengthProperty = BindableProperty.Create(nameof(MaxLength), typeof(int), typeof(InputView), int.MaxValue,
        propertyChanged: (b, o, n) => ((InputView)b).ReapplyMaxLength());

    public static readonly BindableProperty IsReadOnlyProperty = BindableProperty.Create(nameof(IsReadOnly), typeof(bool), typeof(InputView), false);
    public static readonly BindableProperty IsTextPredictionEnabledProperty = BindableProperty.Create(nameof(IsTextPredictionEnabled), typeof(bool), typeof(InputView), true);

    public InputView()
    {
        // The soft keyboard is only a recorded flag here: focus marks it as showing unless the
        // view is read-only. MAUI reports the platform keyboard's real state.
        Focused += (s, e) => IsSoftInputShowing = !IsReadOnly;
    }

    public event EventHandler<TextChangedEventArgs> TextChanged;

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public string Placeholder
    {
        get => (string)GetValue(PlaceholderProperty);
        set => SetValue(PlaceholderProperty, value);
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

    public string FontFamily
    {
        get => (string)GetValue(FontFamilyProperty);
        set => SetValue(FontFamilyProperty, value);
    }

    public FontAttributes FontAttributes
    {
        get => (FontAttributes)GetValue(FontAttributesProperty);
        set => SetValue(FontAttributesProperty, value);
    }

    public Keyboard Keyboard
    {
        get => (Keyboard)GetValue(KeyboardProperty);
        set => SetValue(KeyboardProperty, value);
    }

    public int MaxLength
    {
        get => (int)GetValue(MaxLengthProperty);
        set => SetValue(MaxLengthProperty, value);
    }

    public bool IsReadOnly
    {
        get => (bool)GetValue(IsReadOnlyProperty);
        set => SetValue(IsReadOnlyProperty, value);
    }

    public bool IsTextPredictionEnabled
    {
        get => (bool)GetValue(IsTextPredictionEnabledProperty);
        set => SetValue(IsTextPredictionEnabledProperty, value);
    }

    public bool IsSoftInputShowing { get; private set; }

    /// <summary>
    /// Only clears the recorded flag, ignores the token and returns whether the flag was set.
    /// MAUI's HideSoftInputAsync hides the platform keyboard.
    /// </summary>
    public Task<bool> HideSoftInputAsync(CancellationToken token)
    {
        var wasShowing = IsSoftInputShowing;
        IsSoftInputShowing = false;
        return Task.FromResult(wasShowing);
    }

    private string Truncate(string text)
    {
        var max = MaxLength;
        return text != null && max >= 0 && text.Length > max ? text[..max] : text;
    }

    private void ReapplyMaxLength()
    {
        var text = Text;
        var truncated = Truncate(text);
        if (!ReferenceEquals(text, truncated))
        {
            Text = truncated;
        }
    }

    private void OnTextChanged(string oldValue, string newValue)
    {
        TextChanged?.Invoke(this, new TextChangedEventArgs(oldValue, newValue));
    }
}
