/*
 * Form section holding display settings, repeat and linked-app settings, and its fields. There are
 * two copy paths. CloneSection makes a new instance with a fresh InstanceID, whose fields are new
 * records tied to that instance and can optionally carry copyable values. DeepClone keeps the same
 * InstanceID and copies the runtime state and every field with its current value.
 */
namespace MitaNex.Mobile.Models.Domain.Forms;

public class Section
{
    #region Properties

    public Guid ID { get; set; }

    public Guid InstanceID { get; set; }

    public string Title { get; set; }

    public string ToolTipText { get; set; }

    public string ToolTipPDFFilename { get; set; }

    public bool CollapseOnMobile { get; set; }

    public bool IsCollapsed { get; set; }

    public bool IsHiddenByBranching { get; set; }

    public int AllowedSectionInstancesCount { get; set; }

    public int RepeatingSectionIndex { get; set; }

    public string RepeatSectionWhenOptionSelected { get; set; }

    public bool IsOrphanedOneToManySection { get; set; }

    public bool IsLinkedApp { get; set; }

    public int? LinkedAppFormId { get; set; }

    public string LinkedAppResponseFieldValue { get; set; }

    public string LinkedAppLinkedText { get; set; }

    public string LinkedAppSummaryLabelFields { get; set; }

    /// <summary>
    /// Starts empty so callers can add fields without a null check.
    /// </summary>
    public List<Field> Fields { get; set; } = new List<Field>();

    #endregion

    #region Methods

    public Section CloneSectionWithCopyableFieldValues() => CloneSection(true);

    public Section CloneSectionWithoutFieldValues() => CloneSection(false);

    public Section DeepClone()
    {
        // Keeps the same InstanceID, so the copy refers to the same section instance.
        var section = CopyDefinition(InstanceID);
        section.IsCollapsed = IsCollapsed;
        section.IsHiddenByBranching = IsHiddenByBranching;
        section.RepeatingSectionIndex = RepeatingSectionIndex;
        section.IsOrphanedOneToManySection = IsOrphanedOneToManySection;
        section.Fields = Fields.Select(f => f.DeepClone()).ToList();
        return section;
    }

    private Section CloneSection(bool copyValues)
    {
        // A fresh InstanceID makes this a new repeat of the section. Collapse state, branching
        // state, repeat index and the orphaned flag are left at their defaults.
        var section = CopyDefinition(Guid.NewGuid());
        // Each field clone gets this instance ID as its section instance, along with a new
        // submission record.
        section.Fields = Fields.Select(f => f.Clone(section.InstanceID.ToString(), copyValues)).ToList();
        return section;
    }

    /// <summary>
    /// Copies only the definition settings. IsCollapsed, IsHiddenByBranching,
    /// RepeatingSectionIndex, IsOrphanedOneToManySection and Fields are left for the caller to set.
    /// </summary>
    private Section CopyDefinition(Guid instanceID)
    {
        return new Section
        {
            ID = ID,
            InstanceID = instanceID,
            Title = Title,
            ToolTipText = ToolTipText,
            ToolTipPDFFilename = ToolTipPDFFilename,
            CollapseOnMobile = CollapseOnMobile,
            AllowedSectionInstancesCount = AllowedSectionInstancesCount,
            RepeatSectionWhenOptionSelected = RepeatSectionWhenOptionSelected,
            IsLinkedApp = IsLinkedApp,
            LinkedAppFormId = LinkedAppFormId,
            LinkedAppResponseFieldValue = LinkedAppResponseFieldValue,
            LinkedAppLinkedText = LinkedAppLinkedText,
            LinkedAppSummaryLabelFields = LinkedAppSummaryLabelFields
        };
    }

    #endregion
}
