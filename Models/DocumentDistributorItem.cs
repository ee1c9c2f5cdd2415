/*
 * Base for entries in a document distributor list, shared by documents and folders, with value
 * equality over reference, title, display name and the runtime type.
 */
namespace MitaNex.Mobile.Models;

public abstract class DocumentDistributorItem : IEquatable<DocumentDistributorItem>
{
    public string Reference { get; set; }

    public string Title { get; set; }

    public string DisplayNameInList { get; set; }

    public bool Equals(DocumentDistributorItem other)
    {
        // Comparing GetType keeps a document and a folder with identical values from ever being
        // equal.
        return other is not null
            && other.GetType() == GetType()
            && Reference == other.Reference
            && Title == other.Title
            && DisplayNameInList == other.DisplayNameInList;
    }

    public override bool Equals(object obj)
    {
        return Equals(obj as DocumentDistributorItem);
    }

    public override int GetHashCode()
    {
        // Hashes only the type and Reference, both compared by Equals, so equal items always share
        // a hash even when titles differ between unequal ones.
        return HashCode.Combine(GetType(), Reference);
    }
}
