// Stand-in for MAUI: DataTemplateSelector, picks the template for each item.
namespace Microsoft.Maui.Controls;

public abstract class DataTemplateSelector : DataTemplate
{
    public DataTemplate SelectTemplate(object item, BindableObject container)
    {
        var template = OnSelectTemplate(item, container);
        if (template is DataTemplateSelector)
        {
            throw new InvalidOperationException("A DataTemplateSelector cannot return another DataTemplateSelector.");
        }
        return template;
    }

    protected abstract DataTemplate OnSelectTemplate(object item, BindableObject container);
}
