// Stand-in for Org.Json: the app imports the namespace but names none of its types; JSONObject is here so the using resolves.
namespace Org.Json;

public sealed class JSONObject
{
    private JSONObject()
    {
    }
}
