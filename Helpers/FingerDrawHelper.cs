/*
 * Holds the stroke colour and width of a drawn line.
 */
using Microsoft.Maui.Graphics;

namespace MitaNex.Mobile.Helpers
{
    internal class FingerPaintPolyline
    {
        public Color StrokeColor { get; set; }
        public float StrokeWidth { get; set; }

    }
}
