/*
 * Packs the given files into one zip at a fixed path under the storage root and returns that path.
 * Dictionary keys are source paths and values supply entry names. Because the path is fixed, each
 * call overwrites the previous archive.
 */
using MitaNex.Mobile.Interfaces;
using System.IO;
using System.IO.Compression;

namespace MitaNex.Mobile.Helpers;
public class ZipHelper
{
    public static string ZipFiles(Dictionary<string, string> filesToAttach)
    {
        var storageService = DependencyService.Get<IStorageService>();
        var rootPath = storageService.GetStorageRootPath();
        var tempAttachmentFilename = Path.Combine(rootPath, "tempfiles.zip");

        // File.Delete does nothing when the file is absent.
        File.Delete(tempAttachmentFilename);

        using (FileStream archiveFile = new(tempAttachmentFilename, FileMode.Create, FileAccess.ReadWrite))
        {
            using (ZipArchive zarchive = new(archiveFile, ZipArchiveMode.Create, false))
            {
                foreach (var file in filesToAttach)
                {
                    // Only the file-name part of the value is used, so two values ending in the
                    // same name give two entries with the same name.
                    using (var zipEntry = zarchive.CreateEntry(Path.GetFileName(file.Value)).Open())
                    {
                        FileStream existingFile = File.Open(file.Key, FileMode.Open);
                        existingFile.CopyTo(zipEntry);
                        existingFile.Close();
                    }
                }
            }
        }

        return tempAttachmentFilename;

    }
}
