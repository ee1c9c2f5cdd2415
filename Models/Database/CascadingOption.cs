/*
 * SQLite-net table models for a data field's cascading choices: ordered columns with titles, and
 * options that each carry a column id, a sort order and an optional parent option id.
 */
using SQLite;

namespace MitaNex.Mobile.Models.Database;

public class GlobalDataFieldCascadingColumn
{
	[PrimaryKey]
	public int GlobalDataFieldCascadingColumnId { get; set; }

	[NotNull]
	public int GlobalDataFieldId { get; set; }

	[NotNull]
	public int SortOrder { get; set; }

	[NotNull]
	public string Title { get; set; } = null!;
}

public class GlobalDataFieldCascadingOption
{
	[PrimaryKey]
	public int GlobalDataFieldCascadingOptionId { get; set; }

	[NotNull]
	[Indexed]
	public int GlobalDataFieldId { get; set; }

	[NotNull]
	[Indexed]
	public Guid OptionReferenceId { get; set; }

	[NotNull]
	public int ColumnId { get; set; }

	/// <summary>
	/// Nullable, so an option may have no parent; the index serves lookups of the options under a
	/// given parent.
	/// </summary>
	[Indexed]
    public int? ParentOptionId { get; set; }

	[NotNull]
	public bool IsNotInListOption { get; set; }

	[NotNull]
	public int SortOrder { get; set; }

	public string? PdfUrl { get; set; }
}
