// Stand-in for MAUI: an image downloaded from a URI (nothing is downloaded headlessly).
namespace Microsoft.Maui.Controls;

/// <summary>
/// Unlike MAUI's UriImageSource, this stub never downloads or caches anything; its cache settings
/// are only stored.
/// </summary>
public sealed class UriImageSource : ImageSource
{
    public static readonly BindableProperty UriProperty = BindableProperty.Create(nameof(Uri), typeof(Uri), typeof(UriImageSource), null);

    public static readonly BindableProperty CacheValidityProperty = BindableProperty.Create(nameof(CacheValidity), typeof(TimeSpan), typeof(UriImageSource), TimeSpan.FromDays(1));

    public static readonly BindableProperty CachingEnabledProperty = BindableProperty.Create(nameof(CachingEnabled), typeof(bool), typeof(UriImageSource), true);

    public Uri Uri
    {
        get => (Uri)GetValue(UriProperty);
        set => SetValue(UriProperty, value);
    }

    public TimeSpan CacheValidity
    {
        get => (TimeSpan)GetValue(CacheValidityProperty);
        set => SetValue(CacheValidityProperty, value);
    }

    public bool CachingEnabled
    {
        get => (bool)GetValue(CachingEnabledProperty);
        set => SetValue(CachingEnabledProperty, value);
    }

    public override bool IsEmpty => Uri == null;

    public override string ToString() => $"Uri: {Uri}";
}
