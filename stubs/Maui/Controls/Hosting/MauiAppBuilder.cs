// Stand-in for MAUI: MauiAppBuilder, collects the app's registrations and builds the MauiApp.
using Microsoft.Maui.Controls;

namespace Microsoft.Maui.Hosting;

public sealed class MauiAppBuilder
{
    private readonly FontRegistrations _fonts = new();
    private readonly MauiHandlersCollection _handlers = new();
    private readonly EffectsBuilder _effects = new();

    internal MauiAppBuilder()
    {
    }

    internal Type ApplicationType { get; set; }

    internal IFontCollection Fonts => _fonts;

    internal IMauiHandlersCollection HandlersCollection => _handlers;

    internal Microsoft.Maui.Controls.Hosting.IEffectsBuilder Effects => _effects;

    public MauiApp Build()
    {
        // Handlers and effects are copied into static registries here, whereas MAUI keeps them in
        // the built app's service collection.
        foreach (var (view, handler) in _handlers.Registrations)
        {
            HandlerRegistry.Register(view, handler);
        }
        foreach (var (routing, platform) in _effects.Registrations)
        {
            EffectRegistry.Register(routing, platform);
        }
        return new MauiApp(ApplicationType, _fonts.Fonts);
    }

    private sealed class FontRegistrations : IFontCollection
    {
        public Dictionary<string, string> Fonts { get; } = new();

        public void AddFont(string filename, string alias = null) => Fonts[alias ?? Path.GetFileNameWithoutExtension(filename)] = filename;
    }

    private sealed class MauiHandlersCollection : IMauiHandlersCollection
    {
        public List<(Type View, Type Handler)> Registrations { get; } = new();

        public IMauiHandlersCollection AddHandler(Type viewType, Type handlerType)
        {
            Registrations.Add((viewType, handlerType));
            return this;
        }

        public IMauiHandlersCollection AddHandler<TType, TTypeRender>()
            where TType : IElement
            where TTypeRender : IElementHandler
        {
            return AddHandler(typeof(TType), typeof(TTypeRender));
        }
    }

    private sealed class EffectsBuilder : Microsoft.Maui.Controls.Hosting.IEffectsBuilder
    {
        public List<(Type Routing, Type Platform)> Registrations { get; } = new();

        public Microsoft.Maui.Controls.Hosting.IEffectsBuilder Add<TEffect, TPlatformEffect>()
            where TEffect : RoutingEffect
            where TPlatformEffect : PlatformEffectBase, new()
        {
            Registrations.Add((typeof(TEffect), typeof(TPlatformEffect)));
            return this;
        }
    }
}
