// Stand-in for MAUI: SearchBarHandler, a SearchBar over an Android SearchView.
using Android.Widget;

namespace Microsoft.Maui.Handlers;

public interface ISearchBarHandler : IViewHandler
{
    new ISearchBar VirtualView { get; }

    new SearchView PlatformView { get; }
}

public class SearchBarHandler : ViewHandler<ISearchBar, SearchView>, ISearchBarHandler
{
    /// <summary>
    /// Empty here; MAUI's mapper maps Text, Placeholder and other properties.
    /// </summary>
    public static IPropertyMapper<ISearchBar, ISearchBarHandler> Mapper = new PropertyMapper<ISearchBar, ISearchBarHandler>();

    public SearchBarHandler()
        : base(Mapper)
    {
    }

    public SearchBarHandler(IPropertyMapper mapper)
        : base(mapper ?? Mapper)
    {
    }

    protected override SearchView CreatePlatformView() => new(Android.App.Application.Context);
}
