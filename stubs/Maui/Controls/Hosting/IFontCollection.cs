// Stand-in for MAUI: the fonts an app registers.
namespace Microsoft.Maui.Hosting;

public interface IFontCollection
{
    void AddFont(string filename, string alias = null);
}
