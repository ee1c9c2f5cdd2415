// Stand-in for MAUI: DataTemplate, a recipe that creates a fresh view (or cell) each time content is needed.
namespace Microsoft.Maui.Controls;

public class DataTemplate
{
    public DataTemplate()
    {
    }

    public DataTemplate(Func<object> loadTemplate)
    {
        LoadTemplate = loadTemplate ?? throw new ArgumentNullException(nameof(loadTemplate));
    }

    public DataTemplate(Type type)
    {
        if (type == null)
        {
            throw new ArgumentNullException(nameof(type));
        }
        LoadTemplate = () => Activator.CreateInstance(type);
    }

    public Func<object> LoadTemplate { get; set; }

    public object CreateContent()
    {
        if (LoadTemplate == null)
        {
            throw new InvalidOperationException("The DataTemplate has no content to create.");
        }
        return LoadTemplate();
    }
}
