// Stand-in for MAUI: EditorHandler, an Editor over an Android AppCompatEditText.
using AndroidX.AppCompat.Widget;

namespace Microsoft.Maui.Handlers;

public interface IEditorHandler : IViewHandler
{
    new IEditor VirtualView { get; }

    new AppCompatEditText PlatformView { get; }
}

public class EditorHandler : ViewHandler<IEditor, AppCompatEditText>, IEditorHandler
{
    /// <summary>
    /// Empty here; MAUI's mapper maps Text, Placeholder and other properties.
    /// </summary>
    public static IPropertyMapper<IEditor, IEditorHandler> Mapper = new PropertyMapper<IEditor, IEditorHandler>();

    public EditorHandler()
        : base(Mapper)
    {
    }

    public EditorHandler(IPropertyMapper mapper)
        : base(mapper ?? Mapper)
    {
    }

    protected override AppCompatEditText CreatePlatformView() => new(Android.App.Application.Context);
}
