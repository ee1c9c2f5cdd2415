// Stand-in for MAUI: a reference to a resource key resolved when a setter is applied.
namespace Microsoft.Maui.Controls.Internals;

public class DynamicResource
{
    public DynamicResource(string key)
    {
        Key = key;
    }

    public string Key { get; }
}
