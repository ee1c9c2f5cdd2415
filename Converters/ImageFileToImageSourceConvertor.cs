/*
 * Resolves the image for an ImageCarouselItem. Items without a file name get a placeholder image.
 * For all other items, the storage service from DependencyService builds the path from the current
 * user name, the submission id and the file name.
 */
using System;
using System.Globalization;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Interfaces;
using MitaNex.Mobile.ViewModels;
using Microsoft.Maui.Controls;

namespace MitaNex.Mobile.Converters
{
    public class ImageFileToImageSourceConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ImageCarouselItem item = value as ImageCarouselItem;
            if (item == null || string.IsNullOrEmpty(item.Filename))
            {
                return ImageSource.FromFile("notdownloadedplaceholder.png");
            }
            else if ((string)parameter == "Thumbnail")
            {
                return DependencyService.Get<IStorageService>().GetThumbnailMediaPath(ApplicationVariable.CurrentUserName, item.SubmissionReferenceId, item.Filename);
            }
            else
            {
                return DependencyService.Get<IStorageService>().GetMediaPathTryAlternate(ApplicationVariable.CurrentUserName, item.SubmissionReferenceId, item.Filename);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
