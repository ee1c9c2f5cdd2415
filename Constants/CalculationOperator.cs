/*
 * Groups string constants: calculation operator names, date and time format strings, and image
 * file names for icons. Nothing here is computed; each value is used exactly as written.
 */
namespace MitaNex.Mobile.Constants
{
    /// <summary>
    /// Operator names are plain strings, so any comparison with them is exact, including case.
    /// </summary>
    public class CalculationOperator
    {
        public const string Add = "Add";
        public const string Subtract = "Subtract";
        public const string Multiply = "Multiply";
        public const string Divide = "Divide";
        public const string Result = "Result";

    }

    /// <summary>
    /// Format strings meant for DateTime.ToString; the one-letter values are .NET standard formats
    /// and the others are custom patterns.
    /// </summary>
    public class Formats
    {
        /// <summary>
        /// Custom pattern: day without leading zero, full month name, four-digit year, 12-hour
        /// hour, minutes and the AM/PM designator, with month and designator in the current
        /// culture.
        /// </summary>
        public const string LongDateTimeWithAMPM = "d MMMM yyyy h:mm tt";
        public const string ShortTimeWithAMPM = "h:mm tt";
        /// <summary>
        /// 24-hour clock with leading zeros on hour and minute.
        /// </summary>
        public const string ShortTime = "HH:mm";
        /// <summary>
        /// Standard full date with long time; the layout follows the current culture.
        /// </summary>
        public const string FullDateTimeLongTime = "F";
        /// <summary>
        /// Standard general date with short time, in the current culture.
        /// </summary>
        public const string GeneralDateTimeShortTime = "g";
        /// <summary>
        /// Standard short date; its layout follows the current culture.
        /// </summary>
        public const string ShortDate = "d";
        /// <summary>
        /// Standard long date, with the month name and order set by the current culture.
        /// </summary>
        public const string LongDate = "D";
        /// <summary>
        /// Standard sortable pattern, which gives the same year-month-day, 'T', and
        /// hours-minutes-seconds layout in every culture and has no time zone.
        /// </summary>
        public const string DatabaseDateTime = "s";
        public const string DatabaseDate = "s";
    }

    /// <summary>
    /// Image file names used as image sources; VideoFieldControl, for example, uses Video as its
    /// field icon.
    /// </summary>
    public class Icons
    {
        public const string DataCollectorIcon = "datacollectoricon.png";
        public const string DocumentDistributorIcon = "documentdistributoricon.png";
        public const string CloudRed = "cloud_red.png";
        public const string CloudGreen = "cloud_green.png";
        public const string CloudOrange = "cloud_orange.png";
        public const string CloudGrey = "cloud_grey.png";
        public const string Information = "information_icon.png";
        public const string ToolTipInformation = "tooltip_information_icon.png";
        public const string ToolTipInformationEmpty = "tooltip_information_empty.png";
        public const string CheckMarkRed = "checkmark_accessory_red.png";
        public const string CheckMarkWhite = "checkmark_accessory_white.png";
        public const string CheckMarkEmpty = "checkmark_empty.png";
        public const string Download = "download.png";
        public const string Share = "share.png";
        public const string ChevronGrey = "chevron_grey.png";
        public const string ChevronRed = "chevron_red.png";
        public const string ChevronWhite = "chevron_white.png";
        public const string CircularArrowRed = "circular_arrow_red.png";
        public const string CircularArrowWhite = "circular_arrow_white.png";
        public const string CloudRedLeftArrow = "cloud_red_leftarrow.png";
        public const string CloudRedRightArrow = "cloud_red_rightarrow.png";
        public const string CloudGreenLeftArrow = "cloud_green_leftarrow.png";
        public const string CloudGreenRightArrow = "cloud_green_rightarrow.png";
        public const string ImageNotDownloaded = "notdownloadedplaceholder.png";
        public const string Location = "location_icon.png";
        public const string Camera = "camera_icon.png";
        public const string Signature = "signature_icon.png";
        public const string Video = "video_icon.png";
        /// <summary>
        /// Shares the name Add with CalculationOperator.Add, so code using both must qualify the
        /// class.
        /// </summary>
        public const string Add = "add.png";
        public const string AddGreen = "add_green.png";
        public const string Email = "email.png";
        public const string BookmarkRed = "bookmark_red.png";
        public const string BookmarkGreen = "bookmark_green.png";
    }
}
