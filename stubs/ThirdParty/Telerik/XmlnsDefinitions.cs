// Stand-in for Telerik UI for .NET MAUI: the XAML namespace its controls are used from.
using Microsoft.Maui.Controls;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2022/xaml/maui", "Telerik.Maui.Controls")]
