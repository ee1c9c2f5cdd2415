// Stand-in for MAUI: the effect registrations of an app (which platform effect a routing effect gets).
namespace Microsoft.Maui.Controls.Hosting;

public interface IEffectsBuilder
{
    IEffectsBuilder Add<TEffect, TPlatformEffect>()
        where TEffect : RoutingEffect
        where TPlatformEffect : PlatformEffectBase, new();
}
