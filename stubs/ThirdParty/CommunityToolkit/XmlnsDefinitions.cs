// Stand-in for CommunityToolkit.Maui: the XAML namespace of the toolkit (declared by a page, none of its elements used).
using Microsoft.Maui.Controls;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]
