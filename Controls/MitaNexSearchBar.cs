/*
 * Styles Android search bars. Each constructor call appends a customisation to the shared
 * SearchBarHandler mapper. For MitaNexSearchBar views only, it removes the width limit, puts an
 * underline drawable on the search plate and makes the edit frame transparent.
 */
using Android.Views;
using Android.Widget;
using Microsoft.Maui.Handlers;

namespace MitaNex.Mobile.Controls;
public class MitaNexSearchBar : SearchBar
{
    public MitaNexSearchBar()
    {
        SetupPlatformHandler();
    }

    private static void SetupPlatformHandler()
    {
        // The mapper is static and shared by every SearchBar, which is why the type check below
        // limits the changes to this control.
        SearchBarHandler.Mapper.AppendToMapping("MitaNexSearchBarCustomization", (handler, view) =>
        {
            if (view is MitaNexSearchBar)
            {
                // Setting int.MaxValue lifts the native SearchView's maximum width so the bar can
                // fill its layout.
                handler.PlatformView.MaxWidth = int.MaxValue;

                var searchView = handler.PlatformView.FindViewById<ViewGroup>(Resource.Id.search_plate);
                searchView?.SetBackgroundResource(Resource.Drawable.placeholder_search_bar_underline);

                var searchFrame = handler.PlatformView.FindViewById<ViewGroup>(Resource.Id.search_edit_frame);
                searchFrame?.SetBackgroundColor(Android.Graphics.Color.Transparent);                                
            }

        });

        
    }
}
