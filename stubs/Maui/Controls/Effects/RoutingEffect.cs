// Stand-in for MAUI: RoutingEffect, the cross-platform name of an effect; the platform effect registered for it does the work.
namespace Microsoft.Maui.Controls;

public class RoutingEffect : Effect
{
    private PlatformEffectBase _platformEffect;

    protected RoutingEffect()
    {
    }

    internal override void Attach(Element element)
    {
        _platformEffect = EffectRegistry.Create(GetType());
        base.Attach(element);
        _platformEffect?.Attach(element);
    }

    internal override void Detach()
    {
        _platformEffect?.Detach();
        _platformEffect = null;
        base.Detach();
    }

    protected override void OnAttached()
    {
    }

    protected override void OnDetached()
    {
    }
}
