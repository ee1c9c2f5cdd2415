/*
 * Holds a document file name together with an app reference ID and app type.
 */
namespace MitaNex.Mobile.Models.Database.Extensions;

public class ToolTipDocument
{
    public string DocumentFilename { get; set; }

    public string AppReferenceId { get; set; }

    public string AppType { get; set; }
}
