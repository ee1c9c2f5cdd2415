namespace MitaNex.Mobile.Converters;

/// <summary>
/// The comment button of a photo is green once the photo has a comment, plain while it has none.
/// </summary>
public class ImageCommentToCommentAddColourConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // A null, empty or whitespace comment shows the plain icon; any other text shows the green
        // one.
        return ImageSource.FromFile(string.IsNullOrWhiteSpace(value as string) ? "add.png" : "add_green.png");
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return null;
    }
}
