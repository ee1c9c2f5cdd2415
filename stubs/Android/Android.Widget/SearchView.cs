// Stand-in for Android.Widget.SearchView: the view MAUI's SearchBar is drawn with, holding its edit frame and search plate.
using Android.Content;
using Android.Views;
using _Microsoft.Android.Resource.Designer;

namespace Android.Widget;

public class SearchView : ViewGroup
{
    public SearchView(Context context)
        : base(context)
    {
        // Android's SearchView holds more views, such as its text box, under these; only the frame
        // and plate are built.
        var plate = new ViewGroup(context) { Id = ResourceConstant.Id.search_plate };
        var editFrame = new ViewGroup(context) { Id = ResourceConstant.Id.search_edit_frame };

        editFrame.AddView(plate);
        AddView(editFrame);
    }

    public int MaxWidth { get; set; }
}
