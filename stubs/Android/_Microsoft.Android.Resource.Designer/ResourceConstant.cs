// Stand-in for the Android resource designer: the resource ids the app names, as its generated Resource class inherits them.
namespace _Microsoft.Android.Resource.Designer;

public class ResourceConstant
{
    public class Drawable
    {
        public const int placeholder_search_bar_underline = 0x7F070000;
    }

    public class Id
    {
        public const int search_edit_frame = 0x7F080000;

        public const int search_plate = 0x7F080001;
    }
}
