// Stand-in for MAUI: the x: (XAML 2009) namespace holds the loader's markup extensions (x:Reference, x:Type, x:Static, x:Null, x:StaticResource).
using Microsoft.Maui.Controls;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/winfx/2009/xaml", "Microsoft.Maui.Controls.Xaml")]
