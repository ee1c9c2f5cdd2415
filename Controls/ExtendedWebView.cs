/*
 * A WebView with an extra bindable string Url property; this class only stores the bound value and
 * never reads it.
 */
namespace MitaNex.Mobile.Controls;

public class ExtendedWebView : WebView
{
    public static readonly BindableProperty UrlProperty =
        BindableProperty.Create("Url", typeof(string), typeof(ExtendedWebView));

    public string Url
    {
        get { return (string)GetValue(UrlProperty); }
        set 
        {   
            SetValue(UrlProperty, value);
        }
    }
}
