// Stand-in for MAUI: which platform effect a routing effect gets (from ConfigureEffects).
namespace Microsoft.Maui.Controls;

internal static class EffectRegistry
{
    private static readonly Dictionary<Type, Type> _effects = new();

    public static void Register(Type routingEffect, Type platformEffect)
    {
        lock (_effects)
        {
            _effects[routingEffect] = platformEffect;
        }
    }

    public static PlatformEffectBase Create(Type routingEffect)
    {
        lock (_effects)
        {
            return _effects.TryGetValue(routingEffect, out var platform) ? (PlatformEffectBase)Activator.CreateInstance(platform) : null;
        }
    }
}
