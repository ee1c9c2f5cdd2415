/*
 * An SfImageEditor with a white background whose toolbars are trimmed in the constructor. The
 * Browse and Save items are hidden, and the bottom toolbar is rebuilt to hold only Text, Pen,
 * Shape, Crop and Effects, in that order. It relies on the editor's default layout: at least two
 * toolbars, with group items at the first two positions of the first toolbar.
 */
using Syncfusion.Maui.ImageEditor;

namespace MitaNex.Mobile.Controls.DataCollector;
public class MitaNexImageEditor : SfImageEditor
{
    public MitaNexImageEditor()
    {
        this.BackgroundColor = Microsoft.Maui.Graphics.Colors.White;

        CustomiseImageEditorToolbar();
    }

    void CustomiseImageEditorToolbar()
    {
        var edit = this.Toolbars[0];
        var bottom = this.Toolbars[1];

        // The copy is taken before Clear so the original tools are still there to pick from.
        List<IImageEditorToolbarItem> tools = new(bottom.ToolbarItems);

        //hide browse and save buttons
        var browse = (edit.ToolbarItems[0] as ImageEditorToolbarGroupItem).Items.FirstOrDefault(i => i.Name == "Browse");
        if (browse != null) { browse.IsVisible = false; }

        var save = (edit.ToolbarItems[1] as ImageEditorToolbarGroupItem).Items.FirstOrDefault(i => i.Name == "Save");
        if (save != null) { save.IsVisible = false; }

        //add/remove menu items
        bottom.ToolbarItems.Clear();
                
        // FirstOrDefault gives null when no tool has that name, and that null is added as is.
        bottom.ToolbarItems.Add(tools.FirstOrDefault( i => i.Name == "Text"));
        bottom.ToolbarItems.Add(tools.FirstOrDefault( i => i.Name == "Pen"));
        bottom.ToolbarItems.Add(tools.FirstOrDefault( i => i.Name == "Shape"));
        bottom.ToolbarItems.Add(tools.FirstOrDefault( i => i.Name == "Crop"));
        bottom.ToolbarItems.Add(tools.FirstOrDefault( i => i.Name == "Effects"));
        
        this.ToolbarSettings.Background = Microsoft.Maui.Graphics.Colors.White;
    }
}
