/*
 * Builds an HTML e-mail body from a data collector submission. It writes the title, then one table
 * per visible section, with a row for each visible field and the names of any photo and sketch
 * files found on the device. It also returns those files' paths so they can be attached.
 */
using System.Net;
using System.Text;
using MitaNex.Mobile.Interfaces;
using MitaNex.Mobile.Models.Domain.Forms;
using MitaNex.Mobile.ViewModels;

namespace MitaNex.Mobile.Helpers;

public static class EmailHelper
{
    /// <summary>
    /// Keys of the out map are full paths and its values are filenames; each path appears once.
    /// </summary>
    public static string ToHTML(DataCollectorSubmissionViewModel viewModel, out Dictionary<string, string> imageFilenamesToPaths)
    {
        imageFilenamesToPaths = new Dictionary<string, string>();

        // A null branching result hides nothing in the checks below.
        var branching = viewModel.EvaluateBranching(false);
        var storageService = DependencyService.Get<IStorageService>();
        var html = new StringBuilder();

        html.Append("<html><body>");
        html.Append($"<h2>{Encode(viewModel.Title)}</h2>");

        // Orphaned one-to-many sections are always left out.
        foreach (var section in viewModel.Sections.Where(s => !s.IsOrphanedOneToManySection))
        {
            if (branching?.SectionsToHide.Contains(section.ID.ToString()) == true)
            {
                continue;
            }

            // The index is zero-based, so index 2 shows as "Title (3)" and index 0 gets no number.
            var title = section.RepeatingSectionIndex > 0 ? $"{section.Title} ({section.RepeatingSectionIndex + 1})" : section.Title;

            html.Append($"<h3>{Encode(title)}</h3>");
            html.Append("<table border=\"1\" cellpadding=\"4\" cellspacing=\"0\">");

            foreach (var field in section.Fields.Where(f => !f.DataCollectorField.IsHidden && !IsHidden(branching, f)))
            {
                html.Append($"<tr><td><b>{Encode(field.FieldName)}</b></td><td>{Encode(field.TextValueForEmail)}");

                // Photos follow SortOrder, with those lacking one placed last; empty filenames are
                // skipped.
                foreach (var filename in MediaFilenames(field).Where(f => !string.IsNullOrEmpty(f)))
                {
                    var path = storageService.GetMediaPathTryAlternate(ApplicationVariable.CurrentUserName, field.DataCollectorSubmissionField.DataCollectorSubmissionLocalReferenceID, filename);

                    // Files missing on the device are left out of both the HTML and the map.
                    if (File.Exists(path) && !imageFilenamesToPaths.ContainsKey(path))
                    {
                        imageFilenamesToPaths.Add(path, filename);
                        html.Append($"<br/>{Encode(filename)}");
                    }
                }

                html.Append("</td></tr>");
            }

            html.Append("</table>");
        }

        html.Append("</body></html>");

        return html.ToString();
    }

    /// <summary>
    /// A field that branching hides still shows when its reference ID and section instance ID are
    /// listed together in RepeatedFieldsToShow.
    /// </summary>
    private static bool IsHidden(BranchingEvaluationResult branching, Field field)
    {
        var fieldReferenceId = field.DataCollectorField.DataCollectorFieldReferenceID;

        return branching != null
            && branching.FieldsToHide.Contains(fieldReferenceId)
            && !branching.RepeatedFieldsToShow.Contains((fieldReferenceId, field.SectionInstanceID?.ToString()));
    }

    private static IEnumerable<string> MediaFilenames(Field field)
    {
        return field switch
        {
            PhotoField photoField => photoField.Value?.OrderBy(m => m.SortOrder ?? int.MaxValue).Select(m => m.Filename) ?? Enumerable.Empty<string>(),
            SketchField sketchField when sketchField.HasValue => new[] { sketchField.Value.Filename },
            _ => Enumerable.Empty<string>()
        };
    }

    /// <summary>
    /// Null becomes empty text, and markup characters are escaped.
    /// </summary>
    private static string Encode(string text)
    {
        return WebUtility.HtmlEncode(text ?? string.Empty);
    }
}
