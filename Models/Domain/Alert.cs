/*
 * Observable alert model whose text color follows its read and presented states. Setting
 * HasBeenRead or IsBeingPresented also raises a change for PresentationColor, so a bound view
 * picks up the new color without PresentationColor having a setter.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui.Graphics;

namespace MitaNex.Mobile.Models.Domain;

public class Alert : ObservableObject
{
    private bool _hasBeenRead;
    private bool _isBeingPresented;

    public int ID { get; set; }

    public string AlertTitle { get; set; }

    public string AlertText { get; set; }

    public DateTime AlertDateTime { get; set; }

    public string ToolTipDocumentFileName { get; set; }

    public string VideoUrl { get; set; }

    public bool HasToolTipDocument => !string.IsNullOrEmpty(ToolTipDocumentFileName);

    public bool HasVideoUrl => !string.IsNullOrEmpty(VideoUrl);

    public bool HasBeenRead
    {
        get => _hasBeenRead;
        set
        {
            // SetProperty returns false when the value is unchanged, so no extra color
            // notification fires for repeated assignments.
            if (SetProperty(ref _hasBeenRead, value))
            {
                OnPropertyChanged(nameof(PresentationColor));
            }
        }
    }

    public bool IsBeingPresented
    {
        get => _isBeingPresented;
        set
        {
            if (SetProperty(ref _isBeingPresented, value))
            {
                OnPropertyChanged(nameof(PresentationColor));
            }
        }
    }

    public Color PresentationColor
    {
        get
        {
            // Presentation wins over read state: a presented alert gets the first fixed color even
            // when already read; otherwise read alerts get the second fixed color and unread ones
            // black.
            if (IsBeingPresented)
            {
                return Color.FromArgb("#B33C40");
            }

            return HasBeenRead ? Color.FromArgb("#838383") : Colors.Black;
        }
    }
}
