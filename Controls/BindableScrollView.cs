/*
 * A scroll view that shows one child view per item of a bindable ItemsSource and stacks them in a
 * StackLayout that follows the scroll orientation. Each child is made from ItemTemplate, whose
 * content must be a ViewCell, and gets its item as BindingContext. Render builds the stack on
 * first use. After that it reconciles the existing children with the source by BindingContext,
 * reusing, moving, inserting or removing views. RemoveAt and AddAt change the stack directly and
 * assume Render has already created it.
 */
namespace MitaNex.Mobile.Controls;

public class BindableScrollView : ScrollView
{
    public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create("ItemsSource", typeof(System.Collections.IEnumerable), typeof(BindableScrollView), null);

    public static readonly BindableProperty ItemTemplateProperty =
        BindableProperty.Create("ItemTemplate", typeof(DataTemplate), typeof(BindableScrollView), null);

    public System.Collections.IEnumerable ItemsSource
    {
        get => (System.Collections.IEnumerable)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    public DataTemplate ItemTemplate
    {
        get => (DataTemplate)GetValue(ItemTemplateProperty);
        set => SetValue(ItemTemplateProperty, value);
    }

    protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);

        // Only an ItemsSource change triggers Render; setting ItemTemplate does not, so a template
        // assigned after the source needs an explicit Render call.
        if (propertyName == "ItemsSource")
        {
            Render();
        }
    }

    public void RemoveAt(int index)
    {
        (Content as StackLayout).Children.RemoveAt(index);
    }

    public void AddAt(int index, object toAdd)
    {
        // The index must lie between 0 and the current child count, and the template content must
        // be a ViewCell, whose View is what gets inserted.
        var viewCell = (ItemTemplate.CreateContent() as ViewCell);
        viewCell.View.BindingContext = toAdd;
        (Content as StackLayout).Children.Insert(index, viewCell.View);
    }

    public void Render()
    {
        // Nothing is built until both the template and the source are set.
        if (ItemTemplate is null || ItemsSource is null) return;
        if (Content is null)
        {
            var stack = new StackLayout { Orientation = Orientation == ScrollOrientation.Vertical ? StackOrientation.Vertical : StackOrientation.Horizontal };
            foreach (var item in ItemsSource)
            {
                var viewCell = (ItemTemplate.CreateContent() as ViewCell);
                viewCell.View.BindingContext = item;
                stack.Children.Add(viewCell.View);
            }
            this.Content = stack;
        }
        else
        {
            var stack = Content as StackLayout;
            // Despite its name, this holds the items to keep; the backward loop below removes any
            // child whose BindingContext is not in the source, and going from the end keeps the
            // remaining indices valid.
            var elementsToRemove = ItemsSource.OfType<object>() as IEnumerable<object>;

            // remove any item that is not supposed to be here
            for (int i = stack.Children.Count - 1; i >= 0; i -= 1)
                if (!elementsToRemove.Contains(((View)stack.Children[i]).BindingContext))
                    stack.Children.RemoveAt(i);

            // After each pass, the child at position ind is bound to the current item, so ind ends
            // as the count of wanted children.
            int ind = 0;
            foreach (var item in ItemsSource)
            {
                //ensure ancestor binds to new item
                if (stack.Children.Count > ind)
                {
                    // find the control that has the same bindingcontext
                    var found = stack.Children.FirstOrDefault(c => ((View)c).BindingContext == item);
                    // Matching uses reference equality (==). Example: children [A,B] and source
                    // [B,A]: at ind 0, B is found at position 1 and moved to 0, giving [B,A], and
                    // at ind 1 the child already matches A.
                    if (found != null)
                    {
                        // if the current item is not the same, move
                        if (((View)stack.Children[ind]).BindingContext != item)
                        {
                            // Remove comes before Insert so the same view is never a child twice.
                            stack.Children.Remove(found);
                            stack.Children.Insert(ind, found);
                        }
                    }
                    else
                    {
                        // if not found add
                        var viewCell = (ItemTemplate.CreateContent() as ViewCell);
                        viewCell.View.BindingContext = item;
                        stack.Children.Insert(ind, viewCell.View);
                    }
                }
                else
                {
                    // if there are no more children to tesT, add it after everything
                    var viewCell = (ItemTemplate.CreateContent() as ViewCell);
                    viewCell.View.BindingContext = item;
                    // Items past the existing children are appended, and any leftover children are
                    // then trimmed from position ind onward.
                    stack.Children.Add(viewCell.View);
                }
                ind++;
            }

            // remove any extra elements
            while (stack.Children.Count > ind)
                stack.Children.RemoveAt(ind);
        }
    }
}
