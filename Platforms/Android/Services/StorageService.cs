/*
 * Keeps each user's local files under the app data folder: one SQLite file per user at the root,
 * named from the cleaned user name, plus a per-user folder holding documents/<appId>,
 * documents/tooltips, documents/globaldatafields, media/<submission id>, daily logs, the logo and
 * reports. Every path is built from the same root and CleanUserName, so a file is found again only
 * when the same user name is passed to save and to read it. Media reads fall back to a search of
 * the user's whole media tree by file name when the expected folder has no such file. Diagnostics
 * gather the database files, logs and listings of media and documents into one zip that is
 * encrypted as it is written.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Text;
using Android.App;
using Android.Util;
using Android.Graphics;

using Java.Util.Zip;
using Microsoft.Maui.Controls;
using MitaNex.Mobile.Droid.Services;
using Android.OS;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Interfaces;
using System.Security.Cryptography;
using MitaNex.Mobile.Models;
using System.Security.Authentication;
using Android.Content;
using MitaNex.Mobile.Views;
using MitaNex.Mobile;
using Plugin.CurrentActivity;
using Android.Views;
using Android.Net;
using Android.Provider;
using Com.Syncfusion.Sfimageeditor;
using Path = System.IO.Path;

namespace MitaNex.Mobile.Droid.Services
{
    public class StorageService : IStorageService
    {
        /// <summary>
        /// Base of every path here; databases sit directly in it and each user gets a subfolder
        /// named by CleanUserName.
        /// </summary>
        readonly string root = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);

        /// <summary>
        /// Only checks; unlike GetDatabasePath it does not create the root folder.
        /// </summary>
        public bool HasDatabasePath(string username)
        {
            var fileName = $"MitaNex_{CleanUserName(username)}.db3";

            return File.Exists(Path.Combine(root, fileName));
        }

        /// <summary>
        /// Makes sure the root folder exists so a database can be created at the returned path; the
        /// file itself is not created here.
        /// </summary>
        public string GetDatabasePath(string username)
        {
            var fileName = $"MitaNex_{CleanUserName(username)}.db3";

            EnsurePath(root);

            return Path.Combine(root, fileName);
        }

        public List<string> GetDatabaseUserNames()
        {
            EnsurePath(root);

            // The extension filter keeps only names ending exactly in .db3; the names
            // CleanUserName gives for an empty user and for "timer" are left out, and the rest are
            // sorted ignoring case.
            return Directory.GetFiles(root, "MitaNex_*.db3")
                .Where(f => Path.GetExtension(f) == ".db3")
                .Select(f => Path.GetFileNameWithoutExtension(f).Substring("MitaNex_".Length))
                .Where(n => n != CleanUserName(null) && n != CleanUserName("timer"))
                .Select(n => n.Replace("_at_", "@"))
                .OrderBy(n => n, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        public string GetStorageRootPath()
        {
            EnsurePath(root);

            return root;
        }

        /// <summary>
        /// Creates the root if needed but not the user folder itself.
        /// </summary>
        public string GetStorageRootUserPath(string username)
        {
            EnsurePath(root);
            return Path.Combine(root, CleanUserName(username));
        }

        /// <summary>
        /// Only builds the path, for example &lt;root&gt;/&lt;user&gt;/documents/12/&lt;id&gt;.pdf,
        /// and creates nothing.
        /// </summary>
        public string GetDocumentPath(string username, int appId, string documentReferenceID)
        {
            return Path.Combine(root, CleanUserName(username), "documents", appId.ToString(), $"{documentReferenceID}.pdf");
        }
        public bool HasDocument(string username, int appId, string documentReferenceID)
        {
            return File.Exists(GetDocumentPath(username, appId, documentReferenceID));
        }
        /// <summary>
        /// Returns an empty array rather than null when the file is absent.
        /// </summary>
        public byte[] GetDocument(string username, int appId, string documentReferenceID)
        {
            var filePath = GetDocumentPath(username, appId, documentReferenceID);

            if (File.Exists(filePath))
            {
                return File.ReadAllBytes(filePath);
            }
            else
            {
                // Document isn't available in this location
                return new byte[] { };
            }
        }
        /// <summary>
        /// The file's creation time in local time is used as the moment it was downloaded.
        /// </summary>
        public DateTime? GetDocumentDownloadTimestamp(string username, int appId, string documentReferenceID)
        {
            var filePath = GetDocumentPath(username, appId, documentReferenceID);

            if (File.Exists(filePath))
            {
                return File.GetCreationTime(filePath);
            }
            else
            {
                // Document isn't available in this location
                return null;
            }
        }

        public string GetMediaPath(string username, string appReferenceId, string filename)
        {
            return Path.Combine(root, CleanUserName(username), "media", appReferenceId, filename);
        }
        /// <summary>
        /// Returns the expected path if the file is there, else the first same-named file anywhere
        /// under the user's media folder, else the expected path even though it does not exist.
        /// </summary>
        public string GetMediaPathTryAlternate(string username, string appReferenceId, string filename)
        {
            var filePath = GetMediaPath(username, appReferenceId, filename);

            if (File.Exists(filePath))
            {
                return filePath;
            }

            var existingMediaFile = FindMediaFileByFilename(username, filename);

            return string.IsNullOrEmpty(existingMediaFile) ? filePath : existingMediaFile;
        }
        public string GetThumbnailMediaPath(string username, string submissionReferenceId, string filename)
        {
            // The image is shown scaled down where a thumbnail is wanted, so the media file itself serves
            return GetMediaPathTryAlternate(username, submissionReferenceId, filename);
        }
        /// <summary>
        /// Searches by file name only and returns null when nothing matches, unlike the
        /// three-argument overload, which returns an empty array.
        /// </summary>
        public byte[] GetMedia(string username, string filename)
        {
            var existingMediaFile = FindMediaFileByFilename(username, filename);

            if (!string.IsNullOrEmpty(existingMediaFile))
            {
                return File.ReadAllBytes(existingMediaFile);
            }

            return null;
        }
        public byte[] GetMedia(string username, string submissionReferenceId, string filename)
        {
            var filePath = GetMediaPath(username, submissionReferenceId, filename);

            if (File.Exists(filePath))
            {
                return File.ReadAllBytes(filePath);
            }
            else
            {
                // this shouldn't happen often, but we've had instances where the user is logged in with a different user home

                var keys = new Dictionary<string, string>();
                // The time, time zone and current user go with both outcomes below so either
                // report can be matched to the device state.
                keys.Add("DEVICE_TIME", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture));
                keys.Add("DEVICE_TIMEZONE", DateTimeHelper.GetCurrentTimeZone());
                keys.Add("USER", ApplicationVariable.CurrentUserName);

                // We need to find the file using the filename only

                var existingMediaFile = FindMediaFileByFilename(username, filename);
                if (!string.IsNullOrEmpty(existingMediaFile))
                {
                    // A hit in another folder is still served, but an analytics event records that
                    // the fallback was needed.
                    Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Alternate Media path used", keys);

                    return File.ReadAllBytes(existingMediaFile);
                }
                else
                {
                    // The expected path is added only to the not-found report, which is logged as
                    // an error without being thrown.
                    keys.Add("PATH", filePath);

                    Microsoft.AppCenter.Crashes.Crashes.TrackError(new Exception("Media file not found"), keys);
                }

                // There's nothing to get so return empty bytes
                return new byte[] { };
            }
        }
        /// <summary>
        /// Returns false only when the source file is missing; File.Copy does not overwrite, so an
        /// existing target file makes it throw instead.
        /// </summary>
        public bool CopyMedia(string username, string sourceSubmissionReferenceId, string sourceFilename, string targetSubmissionReferenceId, string targetFilename)
        {
            var copped = false;

            var sourcePath = GetMediaPath(username, sourceSubmissionReferenceId, sourceFilename);

            if (File.Exists(sourcePath))
            {
                var targetFolder = Path.Combine(root, CleanUserName(username), "media", targetSubmissionReferenceId);

                // The target submission folder may not exist yet, so it is created before copying.
                EnsurePath(targetFolder);

                var destinationPath = GetMediaPath(username, targetSubmissionReferenceId, targetFilename);

                File.Copy(sourcePath, destinationPath);

                copped = true;
            }

            return copped;
        }

        /// <summary>
        /// Overwrites any earlier copy and returns only the file name, not the full path.
        /// </summary>
        public string SaveDocument(string username, int appId, string documentReferenceID, byte[] content)
        {
            var path = Path.Combine(root, CleanUserName(username), "documents", appId.ToString());
            var fileName = $"{documentReferenceID}.pdf";

            EnsurePath(path);

            File.WriteAllBytes(Path.Combine(path, fileName), content);

            return fileName;
        }
        public bool HasToolTipDocument(string username, string filename)
        {
            return File.Exists(GetToolTipDocumentPath(username, filename));
        }
        public string GetToolTipDocumentPath(string username, string filename)
        {
            return Path.Combine(Path.Combine(root, CleanUserName(username), "documents", "tooltips"), filename);
        }
        public string GetGlobalDataFieldPdfPath(string username, string filename)
        {
            return Path.Combine(root, CleanUserName(username), "documents", "globaldatafields", filename);
        }
        public string SaveTooltipDocument(string username, string documentReferenceID, byte[] content)
        {
            var path = Path.Combine(root, CleanUserName(username), "documents", "tooltips");
            var fileName = $"{documentReferenceID}.pdf";

            EnsurePath(path);

            File.WriteAllBytes(Path.Combine(path, fileName), content);

            return fileName;
        }
        public string SaveGlobalDataFieldPdf(string username, string filename, byte[] content)
        {
            var path = Path.Combine(root, CleanUserName(username), "documents", "globaldatafields");
            // GetFileName strips any folder part, so "a/b.pdf" is saved as "b.pdf" directly in the
            // globaldatafields folder.
            var fileName = Path.GetFileName(filename);

            EnsurePath(path);

            File.WriteAllBytes(Path.Combine(path, fileName), content);

            return fileName;
        }

        public string SaveMedia(string username, string submissionReferenceId, string formMediaReferenceID, string fileExtenstion, byte[] content)
        {
            var path = Path.Combine(root, CleanUserName(username), "media", submissionReferenceId);

            // The name always ends in .png; the extension argument plays no part in it.
            var fileName = $"{formMediaReferenceID}.png";

            EnsurePath(path);

            File.WriteAllBytes(Path.Combine(path, fileName), content);

            return fileName;
        }

        public async Task<string> SaveVideoMediaAsync(string username, string submissionReferenceId, string formMediaReferenceID, string fileExtension, byte[] content, bool compress = false)
        {
            // No video encoder on the device: the captured video is kept as recorded, whether or not compression is asked for
            var path = Path.Combine(root, CleanUserName(username), "media", submissionReferenceId);

            // The extension is expected without a dot and defaults to mp4, so an id "abc" with an
            // empty extension becomes "abc.mp4" and with "mov" becomes "abc.mov".
            var fileName = $"{formMediaReferenceID}.{(string.IsNullOrEmpty(fileExtension) ? "mp4" : fileExtension)}";

            EnsurePath(path);

            await File.WriteAllBytesAsync(Path.Combine(path, fileName), content);

            return fileName;
        }

        /// <summary>
        /// Decodes any format Android's BitmapFactory can read and re-encodes it as JPEG at the
        /// app-wide quality setting.
        /// </summary>
        public byte[] ConvertMediaToJPG(byte[] sourceData)
        {
            Bitmap image = BitmapFactory.DecodeByteArray(sourceData, 0, sourceData.Length);
            using (var stream = new MemoryStream())
            {
                image.Compress(Bitmap.CompressFormat.Jpeg, ApplicationVariable.ImageCompressionQuality, stream);

                var dataStream = stream.ToArray();

                return dataStream;
            }
        }
        /// <summary>
        /// Moves a submission's media to a new id; if the new folder already exists the files are
        /// merged into it, otherwise the whole folder is renamed.
        /// </summary>
        public void RenameMediaFolder(string username, string oldSubmissionReferenceId, string newSubmissionReferenceId)
        {
            var oldPath = Path.Combine(root, CleanUserName(username), "media", oldSubmissionReferenceId);
            var newPath = Path.Combine(root, CleanUserName(username), "media", newSubmissionReferenceId);

            if(Directory.Exists(oldPath))
            {
                if(Directory.Exists(newPath))
                {
                    // We need to move all the files

                    foreach (var file in Directory.GetFiles(oldPath))
                    {
                        // Each file keeps its name and only the folder part changes, e.g.
                        // media/old/a.png goes to media/new/a.png; File.Move throws if a file of
                        // that name is already there.
                        File.Move(file, file.Replace(oldPath, newPath));
                    }
                }
                else
                {
                    Directory.Move(oldPath, newPath);
                }
            }
        }
        public IEnumerable<string> GetAllDocumentFilenames(string username)
        {
            var documentsPath = Path.Combine(root, CleanUserName(username), "documents");

            return FindAllFilesUnderPath(documentsPath);
        }
        public IEnumerable<string> GetAllMediaFilenames(string username)
        {
            var mediaPath = Path.Combine(root, CleanUserName(username), "media");

            return FindAllFilesUnderPath(mediaPath);
        }
        /// <summary>
        /// After deleting the file, the folder holding it is removed too once it has no files left.
        /// </summary>
        public void DeleteFile(string path)
        {
            File.Delete(path);

            // Cleanup any empty folders
            try
            {
                var parent = Directory.GetParent(path);

                // Only files are counted; a folder that still has subfolders makes Delete throw,
                // and that failure is swallowed.
                if (!parent.GetFiles().Any())
                {
                    parent.Delete();
                }
            }
            catch { }
        }

        /// <summary>
        /// Both the creation time and the last access time must be older than the cut-off. With 30
        /// days, a file made 40 days ago but read 5 days ago is kept.
        /// </summary>
        public bool DeleteFileIfOlderThanXDays(string path, int numberOfDays)
        {
            var createdTimestamp = File.GetCreationTime(path);
            var lastAccessedTimestamp = File.GetLastAccessTime(path);

            var oldestAcceptableTime = DateTime.Now.AddDays(0 - numberOfDays);

            if (createdTimestamp < oldestAcceptableTime && lastAccessedTimestamp < oldestAcceptableTime)
            {
                DeleteFile(path);

                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Removes the user folder with all it contains, then the database and the side files
        /// SQLite may leave next to it.
        /// </summary>
        public void DeleteStorageForUser(string username)
        {
            var userStoragePath = Path.Combine(root, CleanUserName(username));

            if (Directory.Exists(userStoragePath))
            {
                Directory.Delete(userStoragePath, true);
            }

            // GetDatabasePath recreates the root folder if it is missing, so this step never fails
            // for lack of that folder.
            var databasePath = GetDatabasePath(username);

            if (File.Exists(databasePath))
            {
                File.Delete(databasePath);
            }
            // The 3 journalling files created when using WAL mode - should be cleaned up when the connection is closed but we shouldn't take any chances
            if (File.Exists(databasePath + "-shm"))
            {
                File.Delete(databasePath + "-shm");
            }
            if (File.Exists(databasePath + "-wal"))
            {
                File.Delete(databasePath + "-wal");
            }
            if (File.Exists(databasePath + "-journal"))
            {
                File.Delete(databasePath + "-journal");
            }
        }

        /// <summary>
        /// Writes straight into the user folder without creating it, and replaces the previous
        /// report because the name is fixed.
        /// </summary>
        public string SaveReportToFile(string username, Byte[] fileData)
        {
            var filepath = Path.Combine(root, CleanUserName(username), "generated_report.pdf");

            File.WriteAllBytes(filepath, fileData);

            return filepath;
        }

        /// <summary>
        /// The lock makes appends through this instance run one at a time, so lines from different
        /// threads do not interleave in the file.
        /// </summary>
        public void AppendToSyncLog(string userName, string toAppend)
        {
            lock (this)
            {
                var targetPath = Path.Combine(root, CleanUserName(userName));

                EnsurePath(targetPath);

                // One file per local calendar day, named from today's date in yyyyMMdd form, so
                // later appends on the same day go to the same file.
                var filename = "sync_" + DateTime.Today.ToString("yyyyMMdd") + ".log";

                File.AppendAllLines(Path.Combine(targetPath, filename), new[] { toAppend });
            }
        }
        public void AppendToDiagnosticsLog(string userName, string toAppend)
        {
            lock (this)
            {
                var targetPath = Path.Combine(root, CleanUserName(userName));

                EnsurePath(targetPath);

                var filename = "diag_" + DateTime.Today.ToString("yyyyMMdd") + ".log";

                File.AppendAllLines(Path.Combine(targetPath, filename), new[] { toAppend });
            }
        }

        public void AppendToDeletedFilesLog(string userName, string toAppend)
        {
            lock (this)
            {
                var targetPath = Path.Combine(root, CleanUserName(userName));

                EnsurePath(targetPath);

                var filename = "deleted_" + DateTime.Today.ToString("yyyyMMdd") + ".log";

                File.AppendAllLines(Path.Combine(targetPath, filename), new[] { toAppend });
            }
        }

        /// <summary>
        /// Applies to every .log file in the user folder, so diagnostics and deleted-files logs are
        /// pruned along with sync logs.
        /// </summary>
        public void DeleteOldSyncLogs(string userName, int numberOfDaysToKeep)
        {
            var flagFilesPath = Path.Combine(root, CleanUserName(userName));

            if (Directory.Exists(flagFilesPath))
            {
                var ltFiles = Directory.GetFiles(flagFilesPath, "*.log");

                foreach (var strFile in ltFiles)
                {
                    var fInfo = new FileInfo(strFile);
                    // The cut-off is midnight today minus the given days; with 7, a log created
                    // before midnight seven days ago is deleted.
                    if (fInfo.CreationTime < DateTime.Today.AddDays(0 - numberOfDaysToKeep))
                    {
                        fInfo.Delete();
                    }
                }
            }
        }
        /// <summary>
        /// Produces an encrypted zip of the user's diagnostics at a fixed path in the user folder
        /// and returns that path; the result is not readable as a plain zip without decrypting it
        /// first.
        /// </summary>
        public string ZipDiagnostics(string username)
        {
            string destination = Path.Combine(root, CleanUserName(username), "diagnostics.zip");

            // The stream opens with OpenOrCreate, which does not truncate, so an older, longer
            // archive would otherwise leave stale bytes at the end.
            if (File.Exists(destination))
            {
                File.Delete(destination);
            }

            // Layers are zip, then encryption, then file: zipped bytes are encrypted before
            // reaching disk, and closing from the inside out flushes the zip footer and the final
            // cipher block.
            using (RijndaelManaged rijndaelManaged = new RijndaelManaged())
            {
                using (FileStream fileStream = new FileStream(destination, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                {
                    using (CryptoStream cryptoStream = new CryptoStream(fileStream, this.CreateEncryptor(rijndaelManaged), CryptoStreamMode.Write))
                    {
                        using (ZipOutputStream zipStream = new ZipOutputStream(cryptoStream))
                        {
                            // Get the SQLite database and log files

                            var diagnosticsFiles = GetDiagnosticsFiles(username);

                            foreach (var file in diagnosticsFiles)
                            {
                                var entry = new ZipEntry(Path.GetFileName(file));
                                zipStream.PutNextEntry(entry);

                                var bytes = File.ReadAllBytes(file);

                                zipStream.Write(bytes);
                                zipStream.CloseEntry();
                            }

                            var mediaFiles = GetAllMediaFilenames(username);

                            if (mediaFiles.Any())
                            {
                                // Append a text file to show the files in that folder and their sizes

                                var mediaFilenamesEntry = new ZipEntry(Path.GetFileName("media.txt"));
                                zipStream.PutNextEntry(mediaFilenamesEntry);

                                using (var stream = new MemoryStream())
                                {
                                    using (var writer = new StreamWriter(stream))
                                    {
                                        foreach (var f in mediaFiles)
                                        {
                                            var size = GetFileSize(f);

                                            // Each line reads "<path from the user folder down> -
                                            // <size in bytes>", with the size left empty when it
                                            // could not be read.
                                            writer.WriteLine(string.Format("{0} - {1}", TrimPathFromFilename(username, f), size));
                                        }
                                    }

                                    // The writer is disposed first so its buffered text is flushed
                                    // into the memory stream, whose ToArray still works after it
                                    // is closed.
                                    zipStream.Write(stream.ToArray());
                                }
                            }

                            var docFiles = GetAllDocumentFilenames(username);

                            if (docFiles.Any())
                            {
                                // Append a text file to show the files in that folder and their sizes

                                var docFilenamesEntry = new ZipEntry(Path.GetFileName("docs.txt"));
                                zipStream.PutNextEntry(docFilenamesEntry);

                                using (var stream = new MemoryStream())
                                {
                                    using (var writer = new StreamWriter(stream))
                                    {
                                        foreach (var f in docFiles)
                                        {
                                            var size = GetFileSize(f);

                                            writer.WriteLine(string.Format("{0} - {1}", TrimPathFromFilename(username, f), size));
                                        }
                                    }

                                    zipStream.Write(stream.ToArray());
                                }
                            }

                            zipStream.Close();
                        }
                        cryptoStream.Close();
                    }
                    fileStream.Close();
                }
            }

            return destination;
        }

        /// <summary>
        /// Builds an AES-256 CBC encryptor from fixed inputs: a 32-byte key derived with
        /// Rfc2898DeriveBytes from a password and the second string as salt, and the first 16 bytes
        /// of the first string as the IV. Because the inputs are fixed, every archive is encrypted
        /// with the same key and IV.
        /// </summary>
        private System.Security.Cryptography.ICryptoTransform CreateEncryptor(System.Security.Cryptography.RijndaelManaged symmetricKey)
        {
            byte[] saltValueBytes = Encoding.UTF8.GetBytes("<DIAGNOSTICS_IV_PLACEHOLDER_32B>");
            byte[] initVectorBytes = Encoding.UTF8.GetBytes("<DIAGNOSTICS_SALT_PLACEHOLDER_32>");

            System.Security.Cryptography.Rfc2898DeriveBytes derivedPassword = new System.Security.Cryptography.Rfc2898DeriveBytes("<DIAGNOSTICS_PASSWORD>", initVectorBytes);

            byte[] keyBytes = derivedPassword.GetBytes(256 / 8);
            symmetricKey.BlockSize = 128; // .NET's Rijndael supports only the AES block size (Android's took 256)
            symmetricKey.Mode = CipherMode.CBC;
            symmetricKey.Padding = PaddingMode.PKCS7;

            // The IV must match the 128-bit block, so only the first 16 bytes of that string are
            // used.
            return symmetricKey.CreateEncryptor(keyBytes, saltValueBytes[..16]);
        }

        /// <summary>
        /// Deletes png, jpg and jpeg files in the app's external pictures folder and in its temp
        /// subfolder. Each delete has its own try so one locked file does not stop the rest; the
        /// outer try covers a missing folder, and in that case later steps, such as the temp
        /// folder, are skipped.
        /// </summary>
        public void ClearMyDocumentsFolder()
        {
            try
            {
                var pictures = Android.App.Application.Context.GetExternalFilesDir(Android.OS.Environment.DirectoryPictures);

                var rootFolder = pictures.AbsolutePath;

                DirectoryInfo myMediaFolder = new DirectoryInfo(rootFolder);
                foreach (FileInfo file in myMediaFolder.GetFiles("*.png"))
                {
                    try
                    {
                        file.Delete();
                    }
                    catch { }
                }
                foreach (FileInfo file in myMediaFolder.GetFiles("*.jpg"))
                {
                    try
                    {
                        file.Delete();
                    }
                    catch { }
                }
                foreach (FileInfo file in myMediaFolder.GetFiles("*.jpeg"))
                {
                    try
                    {
                        file.Delete();
                    }
                    catch { }
                }

                DirectoryInfo myMediaFolder2 = new DirectoryInfo(rootFolder + "/temp");
                foreach (FileInfo file in myMediaFolder2.GetFiles("*.png"))
                {
                    try
                    {
                        file.Delete();
                    }
                    catch { }
                }
                foreach (FileInfo file in myMediaFolder2.GetFiles("*.jpg"))
                {
                    try
                    {
                        file.Delete();
                    }
                    catch { }
                }
                foreach (FileInfo file in myMediaFolder2.GetFiles("*.jpeg"))
                {
                    try
                    {
                        file.Delete();
                    }
                    catch { }
                }
            }
            catch
            {
            }
        }

        public void DeleteSyncfusionTempFiles()
        {
            // The image editor leaves its saved images in the pictures folders that ClearMyDocumentsFolder empties
            ClearMyDocumentsFolder();
        }

        /// <summary>
        /// Creates the user folder if needed and replaces any earlier logo, returning the full
        /// path.
        /// </summary>
        public string SaveClientLogoImage(string username, byte[] data)
        {
            var path = Path.Combine(root, CleanUserName(username));

            EnsurePath(path);

            var logoPath = Path.Combine(path, "logo.png");

            File.WriteAllBytes(logoPath, data);

            return logoPath;
        }

        /// <summary>
        /// Returns the logo path, or an empty string when there is no logo or the path cannot be
        /// built.
        /// </summary>
        public string GetClientLogoImage(string username)
        {
            try
            {
                var path = Path.Combine(Path.Combine(root, CleanUserName(username)), "logo.png");

                if (File.Exists(path))
                {
                    return path;
                }
            }
            catch
            {

            }

            return string.Empty;
        }

        /// <summary>
        /// The match is a case-insensitive suffix test and the first hit wins, so "a.png" can also
        /// match "data.png" in another folder.
        /// </summary>
        private string FindMediaFileByFilename(string username, string filename)
        {
            // Need to find the filename in a path

            var existingMediaFile = GetAllMediaFilenames(username).Where(f => f.ToLower().EndsWith(filename.ToLower())).FirstOrDefault();

            return existingMediaFile;
        }

        private byte[] CompressMedia(string fileExtension, byte[] fileData)
        {
            try
            {
                if (fileExtension.ToLower() == "png")
                {
                    var image = (Bitmap)Java.Lang.Object.FromArray<byte>(fileData);
                    using (var ms = new MemoryStream())
                    {
                        image.Compress(Bitmap.CompressFormat.Png, 50, ms);

                        return ms.ToArray();
                    }
                }

                if (fileExtension.ToLower() == "jpg" || fileExtension.ToLower() == "jpeg")
                {
                    var image = (Bitmap)Java.Lang.Object.FromArray<byte>(fileData);
                    using (var ms = new MemoryStream())
                    {
                        image.Compress(Bitmap.CompressFormat.Jpeg, 50, ms);

                        return ms.ToArray();
                    }
                }
            }
            catch
            {
                // No force close, fall back onto returning the original data
            }

            return fileData;
        }
        /// <summary>
        /// Walks the folder tree depth-first and returns full paths, or an empty list when the
        /// folder does not exist.
        /// </summary>
        private List<string> FindAllFilesUnderPath(string path)
        {
            var files = new List<string>();

            if (Directory.Exists(path))
            {
                files.AddRange(Directory.GetFiles(path));

                foreach (var childDir in Directory.GetDirectories(path))
                {
                    files.AddRange(FindAllFilesUnderPath(childDir));
                }
            }

            return files;
        }

        private string CleanUserName(string username)
        {
            if (string.IsNullOrEmpty(username))
            {
                return "_____";
            }
            else
            {
                return username.Replace("@", "_at_");
            }
        }
        private void EnsurePath(string targetPath)
        {
            if (!Directory.Exists(targetPath))
            {
                Directory.CreateDirectory(targetPath);
            }
        }
        /// <summary>
        /// Cuts the path at the first place the cleaned name appears, so
        /// &lt;root&gt;/jo_at_x.com/media/7/a.png becomes jo_at_x.com/media/7/a.png.
        /// </summary>
        private string TrimPathFromFilename(string username, string filename)
        {
            var cleanUserName = CleanUserName(username);

            return filename.Substring(filename.IndexOf(cleanUserName));
        }

        /// <summary>
        /// The pattern picks up the database and any files sharing its name with more after a dot,
        /// such as -wal and -shm, and adds the user's .log files.
        /// </summary>
        private string[] GetDiagnosticsFiles(string username)
        {
            var files = Directory.GetFiles(root, string.Format("MitaNex_{0}.*", CleanUserName(username))).ToList();

            var logPath = Path.Combine(root, CleanUserName(username));

            if (Directory.Exists(logPath))
            {
                files.AddRange(Directory.GetFiles(logPath, "*.log"));
            }
            return files.ToArray();
        }
        /// <summary>
        /// Null when the size cannot be read, which shows up as a blank size in the zip listings.
        /// </summary>
        private long? GetFileSize(string pathToFile)
        {
            try
            {
                return new FileInfo(pathToFile).Length;
            }
            catch
            {
            }

            return null;
        }
    }
}
