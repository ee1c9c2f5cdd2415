/*
 * Converts field values to and from the strings stored as submissions. Coordinates become
 * "latitude#longitude" text, and option lists go through OptionHelper's XML form. The coordinate
 * parsers log bad input and return null. The option readers take either the first entry or all
 * entries of the deserialised list.
 */
using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Models.API.ResponseModel;
using MitaNex.Mobile.Models.Domain;
using System.Globalization;

namespace MitaNex.Mobile.Helpers;

public class FieldValueConversion
{
    public static string ToString(decimal? latitude, decimal? longitude)
    {
        if (latitude.HasValue && longitude.HasValue)
        {
            // The format keeps up to fifteen decimal places and drops trailing zeros, so 51.5000
            // and -0.12 give "51.5#-0.12".
            return latitude.Value.ToString("0.###############") + "#" + longitude.Value.ToString("0.###############");
        }
        // A missing latitude or longitude gives "0#0", which parses back as zero rather than null.
        return "0#0";

    }

    public static string ToString(Microsoft.Maui.Devices.Sensors.Location? location)
    {
        if (location != null)
        {
            return location.Latitude.ToString("0.###############") + "#" + location.Longitude.ToString("0.###############");

        }
        return "0#0";

    }

    public static decimal? LatitudeFromString(string value)
    {
        try
        {
            // Any failure is caught, including null text or an unparsable number; for
            // "51.5#-0.12", index 0 gives 51.5.
            return decimal.Parse(value.Split('#')[0], NumberStyles.Float);
        }
        catch (Exception exp)
        {
            Logging.LogException(exp);
            return null;
        }
    }

    public static decimal? LongitudeFromString(string value)
    {
        try
        {
            // Index 1 needs a '#' in the text; "51.5" alone throws IndexOutOfRangeException, which
            // is logged and turned into null.
            return decimal.Parse(value.Split('#')[1], NumberStyles.Float);
        }
        catch (Exception exp)
        {
            Logging.LogException(exp);
            return null;
        }
    }

    public static string ToString(IEnumerable<FormResponseOptionModel> options)
    {
        return OptionHelper.SerialiseOptions(options);
    }

    public static Guid OptionReferenceFromString(string submissionValue)
    {
        var optionValues = OptionHelper.DeserialiseOptions(submissionValue);
        // Only the first option counts; null text or an empty list gives a null reference and so
        // Guid.Empty.
        var refValue = optionValues?.OptionList?.FirstOrDefault()?.Ref;
        if (!String.IsNullOrEmpty(refValue))
        {
            return Guid.Parse(refValue);
        }
        return Guid.Empty;

    }

    public static string OptionValueFromString(string submissionValue)
    {
        var optionValues = OptionHelper.DeserialiseOptions(submissionValue);
        return optionValues?.OptionList?.FirstOrDefault()?.Text;
    }

    public static List<Guid> AllOptionReferencesFromString(string submissionValue)
    {
        var optionValues = OptionHelper.DeserialiseOptions(submissionValue);
        if (optionValues != null)
        {
            // Each Ref must parse as a Guid, so an option without a Ref attribute throws here.
            return optionValues.OptionList.Select(e => Guid.Parse(e.Ref)).ToList();
        }
        return new List<Guid>();

    }

    public static Dictionary<Guid, string> AllOptionsFromString(string submissionValue)
    {
        var optionValues = OptionHelper.DeserialiseOptions(submissionValue);
        if (optionValues != null)
        {
            var dict = new Dictionary<Guid, string>();
            foreach (var value in optionValues.OptionList)
            {
                // Assigning through the indexer keeps the last text when two options share a
                // reference, instead of throwing.
                dict[Guid.Parse(value.Ref)] = value.Text;
            }
            return dict;

        }
        return new Dictionary<Guid, string>();

    }
}
