// Stand-in for MAUI: Style, setters and triggers for a target type, optionally based on another style.
namespace Microsoft.Maui.Controls;

[ContentProperty(nameof(Setters))]
public sealed class Style
{
    public Style()
    {
    }

    public Style(Type targetType)
    {
        TargetType = targetType;
    }

    public Type TargetType { get; set; }

    public Style BasedOn { get; set; }

    public string BaseResourceKey { get; set; }

    public bool ApplyToDerivedTypes { get; set; }

    public bool CanCascade { get; set; }

    public string Class { get; set; }

    public IList<Setter> Setters { get; } = new List<Setter>();

    public IList<TriggerBase> Triggers { get; } = new List<TriggerBase>();

    internal void Collect(List<Setter> setters, List<TriggerBase> triggers)
    {
        // BaseResourceKey is not consulted here, unlike MAUI, which looks that key up to find the
        // base style.
        BasedOn?.Collect(setters, triggers);
        foreach (var setter in Setters)
        {
            setters.RemoveAll(s => s.Property == setter.Property);
            setters.Add(setter);
        }
        triggers.AddRange(Triggers);
    }
}
