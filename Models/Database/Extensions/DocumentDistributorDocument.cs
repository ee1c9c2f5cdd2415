/*
 * Adds app ID and name, folder name, read time, a favourite flag and whether the FileFromSite
 * submission is downloaded to the stored document columns.
 */
namespace MitaNex.Mobile.Models.Database.Extensions;

public class DocumentDistributorDocument : Models.Database.DocumentDistributorDocument
{
    public int AppID { get; set; }

    public string AppName { get; set; }

    public string FolderName { get; set; }

    public DateTime? ClientReadTimeStamp { get; set; }

    public bool IsFavourite { get; set; }

    public bool FileFromSiteSubmissionIsDownloaded { get; set; }
}
