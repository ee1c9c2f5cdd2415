/*
 * Event data carrying the ImageCarouselItem that a carousel event is about.
 */
using System;
using MitaNex.Mobile.ViewModels;

namespace MitaNex.Mobile.CustomEventArgs
{
    public class CarouselImageEventArgs : EventArgs
    {
        public ImageCarouselItem Image { get; set; }
    }
}
