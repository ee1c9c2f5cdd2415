/*
 * Converts option lists to and from an XML string of Options holding Option elements, each with a
 * Ref attribute and text. Serialising writes each option's reference as Ref and its title or value
 * as the element text. Deserialising returns null for null or empty text, and otherwise lists each
 * Option child of the root. The other methods build on that result: they make select options, look
 * up cascading column IDs in a full option list, or join the texts into one display string.
 */
using MitaNex.Mobile.Models.API.ResponseModel;
using MitaNex.Mobile.Models.Domain;
using MitaNex.Mobile.Models.Domain.Forms;
using System;
using System.Xml.Linq;

namespace MitaNex.Mobile.Helpers;

public static class OptionHelper
{
    public static string SerialiseOptions(IEnumerable<SelectOption> options)
    {
        var optionsElements = new XElement("Options", options.Select(o => new XElement("Option", new XAttribute("Ref", o.ReferenceID), o.Title)));
        // DisableFormatting writes the XML on one line with no added indentation or line breaks.
        return optionsElements.ToString(SaveOptions.DisableFormatting);
    }

    public static string SerialiseOptions(IEnumerable<FormResponseOptionModel> options)
    {
        var optionsElements = new XElement("Options", options.Select(o => new XElement("Option", new XAttribute("Ref", o.OptionReferenceId), o.OptionValue)));
        return optionsElements.ToString(SaveOptions.DisableFormatting);
    }

    public static Options DeserialiseOptions(string optionText)
    {
        if (string.IsNullOrEmpty(optionText))
        {
            return null;
        }

        // Malformed XML makes XDocument.Parse throw, and this method does not catch it.
        var xmlValues = XDocument.Parse(optionText);
        return new Options
        {
            OptionList = (from x in xmlValues.Root.Elements("Option")
                          select new Option
                          {
                              // A missing Ref attribute gives null here rather than throwing;
                              // converting that entry to a Guid later will throw.
                              Ref = x.Attribute("Ref")?.Value,
                              Text = x.Value
                          })
                          .ToList()
        };
    }

    public static List<SelectOption> GetSelectOptions(string optionText)
    {
        var options = DeserialiseOptions(optionText);
        if (options != null)
        {
            return options.OptionList.Select(o => new SelectOption
            {
                ReferenceID = new Guid(o.Ref),
                Title = o.Text
            }).ToList();
        }

        return new List<SelectOption>();
    }

    public static List<SelectOption> GetSelectOptionsWithCascadingColumnId(string optionText, List<SelectOption> allOptions)
    {
        var options = DeserialiseOptions(optionText);
        if (options != null)
        {
            // ToDictionary throws if two options share a ReferenceID. A null list leaves the
            // dictionary null, so every result gets a null cascading column ID.
            var allOptionsDict = allOptions?.ToDictionary(o => o.ReferenceID);
            return options.OptionList.Select(o => new SelectOption
            {
                ReferenceID = new Guid(o.Ref),
                Title = o.Text,
                CascadingColumnId = GetCascadingColumnId(o.Ref, allOptionsDict),
            }).ToList();
        }

        return new List<SelectOption>();
    }

    private static int? GetCascadingColumnId(string referenceId, Dictionary<Guid, SelectOption> allOptionsDict)
    {
        // A null dictionary, an unparsable reference or an unknown reference each give null.
        if (allOptionsDict == null || !Guid.TryParse(referenceId, out var parsedRef))
        {
            return null;
        }

        if (allOptionsDict.TryGetValue(parsedRef, out var option))
        {
            return option.CascadingColumnId;
        }

        return null;
    }

    public static string GetSelectedOptionValue(string optionText)
    {
        return GetSelectedOptionValues(DeserialiseOptions(optionText));
    }

    public static string GetSelectedOptionValues(Options options)
    {
        var result = string.Empty;
        if (options != null && options.OptionList != null && options.OptionList.Count > 0)
        {
            // Texts are joined with a comma and a space, so "Red" and "Blue" give "Red, Blue"; no
            // options give the empty string.
            result = string.Join(", ", options.OptionList.Select(x => x.Text).ToArray());
        }
        return result;
    }

    public static string GetSelectedOptionText(string optionXML)
    {
        return GetSelectedOptionValues(DeserialiseOptions(optionXML));
    }
}
