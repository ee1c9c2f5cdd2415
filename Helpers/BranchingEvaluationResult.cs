/*
 * Collects the outcome of evaluating branching rules as sets of section and field reference ids to
 * show or hide, plus field ids paired with a section instance id. A show call removes the id from
 * the matching hide set before adding it to the show set, so showing overrides an earlier hide of
 * the same id. Hide calls never touch the show sets, so an id hidden after being shown sits in
 * both sets. The sets collapse duplicate ids.
 */
using System.Collections.Generic;

namespace MitaNex.Mobile.Helpers;

public class BranchingEvaluationResult
{
    public HashSet<string> SectionsToShow { get; set; } = new();

    public HashSet<string> SectionsToHide { get; set; } = new();

    public HashSet<string> FieldsToShow { get; set; } = new();

    public HashSet<string> FieldsToHide { get; set; } = new();

    /// <summary>
    /// Pairs a field reference id with one section instance id, so a field can be shown in one
    /// instance of a repeated section and not in the others. No hide set or hide call exists for
    /// these pairs.
    /// </summary>
    public HashSet<(string FieldReferenceId, string SectionInstanceId)> RepeatedFieldsToShow { get; set; } = new();

    public bool HasClearedTimerField { get; set; }

    public void HideSections(IEnumerable<string> sectionReferenceIds)
    {
        foreach (var sectionId in sectionReferenceIds)
        {
            SectionsToHide.Add(sectionId);
        }
    }

    public void HideFields(IEnumerable<string> fieldReferenceIds)
    {
        foreach (var fieldId in fieldReferenceIds)
        {
            FieldsToHide.Add(fieldId);
        }
    }

    public void ShowSections(IEnumerable<string> sectionReferenceIds)
    {
        foreach (var sectionId in sectionReferenceIds)
        {
            SectionsToHide.Remove(sectionId);
            SectionsToShow.Add(sectionId);
        }
    }

    public void ShowFields(IEnumerable<string> fieldReferenceIds)
    {
        foreach (var fieldId in fieldReferenceIds)
        {
            FieldsToHide.Remove(fieldId);
            FieldsToShow.Add(fieldId);
        }
    }

    public void ShowRepeatedFields(
        IEnumerable<string> fieldReferenceIds,
        string sectionInstanceId)
    {
        foreach (var fieldId in fieldReferenceIds)
        {
            RepeatedFieldsToShow.Add((fieldId, sectionInstanceId));
        }
    }
}
