// Stand-in for MAUI: EntryHandler, an Entry over an Android AppCompatEditText.
using AndroidX.AppCompat.Widget;

namespace Microsoft.Maui.Handlers;

public interface IEntryHandler : IViewHandler
{
    new IEntry VirtualView { get; }

    new AppCompatEditText PlatformView { get; }
}

public class EntryHandler : ViewHandler<IEntry, AppCompatEditText>, IEntryHandler
{
    /// <summary>
    /// Empty here; MAUI's mapper maps Text, Placeholder and other properties.
    /// </summary>
    public static IPropertyMapper<IEntry, IEntryHandler> Mapper = new PropertyMapper<IEntry, IEntryHandler>();

    public EntryHandler()
        : base(Mapper)
    {
    }

    public EntryHandler(IPropertyMapper mapper)
        : base(mapper ?? Mapper)
    {
    }

    protected override AppCompatEditText CreatePlatformView() => new(Android.App.Application.Context);
}
